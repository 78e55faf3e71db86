// The veil: a drifting pattern (offset moves it, xTime and yTime scroll it) in which the picture
// is inverted by factor; allFactor inverts the whole picture.
uniform float factor;
uniform float allFactor;
uniform vec2 offset;
uniform float xTime;
uniform float yTime;
uniform sampler2D s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    vec2 p = (vTexCoord0.xy + offset) * 6.2831853;
    float wave = sin(p.x * 3.0 + xTime * 6.2831853) + sin(p.y * 2.0 + yTime * 6.2831853) + sin((p.x + p.y) * 1.5);
    float veil = smoothstep(-0.2, 0.2, wave);
    float amount = max(veil * factor, allFactor);
    vec4 c = texture2D(s0, vTexCoord0.xy) * vFrontColor;
    c.rgb = mix(c.rgb, c.aaa - c.rgb, amount);
    gl_FragColor = c;
}
