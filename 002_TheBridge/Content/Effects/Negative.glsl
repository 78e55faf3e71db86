// Inverts the picture by factor (0 none, 1 full negative); colours are premultiplied.
uniform float factor;
uniform sampler2D s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    vec4 c = texture2D(s0, vTexCoord0.xy) * vFrontColor;
    c.rgb = mix(c.rgb, c.aaa - c.rgb, factor);
    gl_FragColor = c;
}
