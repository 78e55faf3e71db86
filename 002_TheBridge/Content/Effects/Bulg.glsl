// Bulges the picture out around position (texture space) by fCoeff, within radiusFactor pixels
// of the 1920x1080 frame; screenRatio (width / height) keeps the bulge round.
uniform float fCoeff;
uniform vec2 position;
uniform float radiusFactor;
uniform float screenRatio;
uniform sampler2D s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    vec2 d = (vTexCoord0.xy - position) * vec2(screenRatio, 1.0);
    float r = length(d) * 1080.0 / max(radiusFactor, 1.0);
    float magnify = 1.0 - fCoeff * 0.5 * max(0.0, 1.0 - r * r);
    vec2 uv = position + d * magnify / vec2(screenRatio, 1.0);
    gl_FragColor = texture2D(s0, uv) * vFrontColor;
}
