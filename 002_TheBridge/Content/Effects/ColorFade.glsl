// Fades the colour in by fCoeff: 0 is grey, 1 full colour.
uniform float fCoeff;
uniform sampler2D s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    vec4 c = texture2D(s0, vTexCoord0.xy) * vFrontColor;
    float grey = dot(c.rgb, vec3(0.299, 0.587, 0.114));
    c.rgb = mix(vec3(grey), c.rgb, fCoeff);
    gl_FragColor = c;
}
