// The rewind look: the picture shifted by (xOffset, yOffset), blurred and faded to sepia by bCoeff.
uniform float bCoeff;
uniform float xOffset;
uniform float yOffset;
uniform sampler2D s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    vec2 uv = vTexCoord0.xy + vec2(xOffset, yOffset);
    float b = 0.004 * bCoeff;
    vec4 c = texture2D(s0, uv);
    vec4 blur = (texture2D(s0, uv + vec2(b, 0.0)) + texture2D(s0, uv - vec2(b, 0.0))
        + texture2D(s0, uv + vec2(0.0, b)) + texture2D(s0, uv - vec2(0.0, b))) * 0.25;
    c = mix(c, blur, bCoeff);
    float grey = dot(c.rgb, vec3(0.299, 0.587, 0.114));
    c.rgb = mix(c.rgb, grey * vec3(1.07, 0.95, 0.8), 0.5 * bCoeff);
    gl_FragColor = c * vFrontColor;
}
