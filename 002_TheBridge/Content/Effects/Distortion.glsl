// Swirls the picture about position by up to fAngle radians, fading out half a screen away.
uniform float fAngle;
uniform vec2 position;
uniform sampler2D s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    vec2 d = vTexCoord0.xy - position;
    float angle = fAngle * max(0.0, 1.0 - 2.0 * length(d));
    float s = sin(angle);
    float co = cos(angle);
    vec2 uv = position + vec2(d.x * co - d.y * s, d.x * s + d.y * co);
    gl_FragColor = texture2D(s0, uv) * vFrontColor;
}
