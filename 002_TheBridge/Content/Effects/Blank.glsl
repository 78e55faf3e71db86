// Passes the picture through unchanged.
uniform sampler2D s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
    gl_FragColor = texture2D(s0, vTexCoord0.xy) * vFrontColor;
}
