// Pulls the picture into a hole at (positionX, positionY) and twists it by fAngle; fDistance is
// the hole's radius in screen widths (fDistanceInv its inverse, fDistanceSq its square), and
// screenRatio (width / height) keeps the hole round.
uniform float fAngle;
uniform float fDistance;
uniform float fDistanceInv;
uniform float fDistanceSq;
uniform float positionX;
uniform float positionY;
uniform float screenRatio;
uniform float screenRatioInv;
uniform sampler2D s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    vec2 centre = vec2(positionX, positionY);
    vec2 d = (vTexCoord0.xy - centre) * vec2(1.0, screenRatioInv);
    float r2 = dot(d, d);
    float inside = clamp(1.0 - r2 / fDistanceSq, 0.0, 1.0);
    float pull = mix(1.0, clamp(sqrt(r2) * fDistanceInv, 0.0, 1.0), inside);
    float angle = fAngle * inside * inside;
    float s = sin(angle);
    float co = cos(angle);
    d = vec2(d.x * co - d.y * s, d.x * s + d.y * co) * pull;
    vec4 c = texture2D(s0, centre + d * vec2(1.0, screenRatio));
    c.rgb *= 1.0 - inside * step(sqrt(r2), fDistance * 0.25);
    gl_FragColor = c * vFrontColor;
}
