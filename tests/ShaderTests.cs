/*
 * Builds a Shader from inline GLSL, sets one uniform of each kind after Bind, and checks the
 * centre of a full-screen quad. It then draws again after UnBind.
 */
using Talnetec.Glue;
using Tao.OpenGl;
using Xunit;

namespace Talnetec.Tests {
	[Collection("gl")]
	public class ShaderTests {
		private readonly GlContext gl;

		public ShaderTests(GlContext gl) {
			this.gl = gl;
		}

		[Fact]
		public void BoundShaderDrawsWithItsUniformsAndUnBindReturnsToFixedFunction() {
			gl.Run(() => {
				Shader shader = new Shader("uniforms");
				shader.SetVertexByString("void main() { gl_Position = gl_Vertex; }");
				// (1, 0, 1) × 0.5 × 2 gives (255, 0, 255); a uniform left at its default of zero
				// would turn the pixel black.
				shader.SetFragmentByString("uniform vec4 colour; uniform float scale; uniform int count;" +
					"void main() { gl_FragColor = vec4(colour.rgb, 1.0) * scale * float(count); }");
				shader.Build();
				shader.Bind();
				shader.SetUniform("colour", new float[] { 1, 0, 1, 1 });
				shader.SetUniform("scale", 0.5f);
				shader.SetUniform("count", 2);
				quad();
				Assert.Equal(new byte[] { 255, 0, 255 }, rgb(GlContext.Pixel(320, 240)));

				Shader.UnBind();
				Gl.glColor3f(0, 1, 0);
				quad();
				// Puts the shared GL colour back to white for later tests.
				Gl.glColor3f(1, 1, 1);
				Assert.Equal(new byte[] { 0, 255, 0 }, rgb(GlContext.Pixel(320, 240)));
			});
		}

		private static void quad() {
			Gl.glClear(Gl.GL_COLOR_BUFFER_BIT);
			Gl.glBegin(Gl.GL_QUADS);
			// The vertex shader passes positions through, so ±1 covers the whole viewport.
			Gl.glVertex2d(-1, -1);
			Gl.glVertex2d(1, -1);
			Gl.glVertex2d(1, 1);
			Gl.glVertex2d(-1, 1);
			Gl.glEnd();
		}

		private static byte[] rgb(byte[] rgba) {
			return new byte[] { rgba[0], rgba[1], rgba[2] };
		}
	}
}
