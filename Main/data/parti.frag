uniform sampler2D tex;
uniform sampler2D gradient;
uniform float time;
varying vec2 uv;

void main() {
	gl_FragColor = texture2D(tex, uv) * texture2D(gradient, vec2(time, 0.5)) * gl_Color;
}
