/*
 * Draws the texture over the whole viewport through a shader that snaps texture coordinates to a
 * grid, giving a blocky image. Init must run before Draw, which feeds timer into the size
 * expression, uses its result as block density, draws one quad and unbinds the shader.
 */
using Talnetec.Glue;
using Tao.OpenGl;

namespace Talnetec.Effects
{
    /// <summary>
    /// Pixelater with timer
    /// </summary>
    public class Pixelater : Effect
    {
        private Shader shader;

        [Parameter]
        public float timer;

        [Parameter]
        public Texture texture;
        
        [Parameter]
        public Parser size = new Parser("0.4");

        public override void Init()
        {
            shader = new Shader("Pixelater");
            shader.SetVertexByString(this.vertexShaderString);
            shader.SetFragmentByString(this.fragmentShaderString);
            shader.Build();
        }

        /// <summary>
        /// Snaps around centre 0.5 with int() truncation: u = 0.75 at 0.4 gives 25.5 → 25, then 25
        /// / 0.4 / 255 + 0.5 ≈ 0.745.
        /// </summary>
        private string fragmentShaderString = @"uniform sampler2D Texture0;
		uniform float blockyNess;
		varying vec2 texCoord;
		void main(void) {
			float u = texCoord.x;
			float v = texCoord.y;
			u = float(float(int((u - 0.5) * blockyNess * 255.0)) / blockyNess) / 255.0 + 0.5;
			v = float(float(int((v - 0.5) * blockyNess * 255.0)) / blockyNess) / 255.0 + 0.5;
			gl_FragColor = texture2D( Texture0, vec2(u,v) );
		}";

        /// <summary>
        /// sign() forces vertices to ±1 and texCoord comes from that position, so (-1,-1) maps to
        /// (0,0) and (1,1) to (1,1).
        /// </summary>
        private string vertexShaderString = @"varying vec2  texCoord;
		void main(void) {
			gl_Position = vec4( gl_Vertex.xy, 0.0, 1.0 );
			gl_Position = sign( gl_Position );
			texCoord = (vec2( gl_Position.x, gl_Position.y ) + vec2( 1.0 ) ) / vec2( 2.0 );
		}";

        public override object Draw()
        {
            // Set first so Calculate sees this frame's timer.
            size.SetVar(0, timer);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            shader.Bind();
            shader.SetUniform("blockyNess", size.Calculate());
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            shader.SetUniform("Texture0", 0);
            texture.Bind();

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glTexCoord2d(0.0d, 1.0d);
            Gl.glVertex2d(-1.0d, -1.0d);
            Gl.glTexCoord2d(1.0d, 1.0d);
            Gl.glVertex2d(1.0d, -1.0d);
            Gl.glTexCoord2d(1.0d, 0.0d);
            Gl.glVertex2d(1.0d, 1.0d);
            Gl.glTexCoord2d(0.0d, 0.0d);
            Gl.glVertex2d(-1.0d, 1.0d);         
            Gl.glEnd();
            Gl.glPopMatrix();
            Shader.UnBind();
            return 0;
        }
    }
}
