/*
 * Blurs a texture with a 16-tap fragment shader in two passes between two 512x512 render targets,
 * then draws the result to the screen. When highlightOn is set, it first keeps only the bright
 * part of the texture, (texel - sub) * mul. It then blurs that part and adds it twice over the
 * original with additive blending. The render targets are static, so all instances share them, and
 * the first Init creates them. Each Init builds its own three shaders, and Init must run before
 * Draw.
 */
using Talnetec.Glue;
using Tao.OpenGl;

namespace Talnetec.Effects {
    public class BlurPixelshaded : Effect {
		static Texture renderBuffer    = null;
		static Texture renderBuffer2 = null;
        /// <summary>
        /// Averages 16 samples around uv, each offset by a kernel pair times bf*scale in texture
        /// space. All kernel components lie within ±1, so bf 0.01 and scale 2 give offsets of at
        /// most about 0.02.
        /// </summary>
        static string fragmentShader = @"
			uniform sampler2D T0;
			uniform float bf;
			uniform float scale;
			void main(void) {
				vec2 kernel[16];
				kernel[0] = vec2( -0.627955, -0.192227 );
				kernel[1] = vec2( -0.102321, -0.052551 );
				kernel[2] = vec2( 0.031971, -0.833506 );
				kernel[3] = vec2( 0.964006, 0.939178 );
				kernel[4] = vec2( -0.532050, 0.780129 );
				kernel[5] = vec2( 0.752531, -0.377451 );
				kernel[6] = vec2( 0.694767, 0.337059 );
				kernel[7] = vec2( 0.244456, 0.581036 );
				kernel[8] = vec2( 0.615339, -0.863584 );
				kernel[9] = vec2( -0.950707, -0.674839 );
				kernel[10] = vec2( -0.935346, 0.447946 );
				kernel[11] = vec2( -0.444211, -0.732845 );
				kernel[12] = vec2( 0.401385, -0.044408 );
				kernel[13] = vec2( -0.997905, 0.940210 );
				kernel[14] = vec2( -0.042914, 0.994714 );
				kernel[15] = vec2( -0.462629, 0.301998 );
				vec2 uv = gl_TexCoord[0].xy;
				vec4 color = vec4(0.0);

				for (int i = 0; i < 16; i++) {
				  color += texture2D(T0, uv+(kernel[i]*vec2(bf*scale)));
				}

				color /= vec4(16);

				gl_FragColor = color;
			} ";
        /// <summary>
        /// sign() snaps the quad corners to ±1, and tc maps them from -1..1 to 0..1. For example,
        /// corner (-1,-1) gets texture coordinate (0,0) and corner (1,1) gets (1,1).
        /// </summary>
        static string vertexShader = @"
			void main(void) {
				gl_Position = vec4( gl_Vertex.xy, 0.0, 1.0 );
				gl_Position = sign( gl_Position );

				vec2 tc;
				tc = (vec2( gl_Position.x, gl_Position.y ) + vec2( 1.0 ) ) / vec2( 2.0 );
				gl_TexCoord[0].xy = tc.xy;
			}";
		/// <summary>
		/// With the defaults, a texel of 0.5 gives (0.5-0.2)*4.1 = 1.23, and texels below 0.2 come
		/// out negative.
		/// </summary>
		static string highlightsFrag = @"
			uniform sampler2D Texture0;
			uniform vec4 color;
			uniform vec4 mul;

			void main(void)
			{
				gl_FragColor = (texture2D(Texture0, gl_TexCoord[0].xy)-color) * mul;
			}";
		static string simpleFrag = @"
			uniform sampler2D Texture0;
			void main(void)
			{
				gl_FragColor = texture2D(Texture0, gl_TexCoord[0].xy);
			}";

      /// <summary>
      /// Slot 0 receives timer, and the result becomes the bf uniform, the blur spread.
      /// </summary>
      [Parameter]        public Parser radius;
      [Parameter]        public Texture texture;
		
		[Parameter]						public float timer;

		[Parameter]		public Parser mulR = new Parser("4.1");
		[Parameter]		public Parser mulG = new Parser("4.1");
		[Parameter]		public Parser mulB = new Parser("4.1");
		[Parameter]		public Parser mulA = new Parser("4.1");

		[Parameter]		public Parser subR = new Parser("0.2");
		[Parameter]		public Parser subG = new Parser("0.2");
		[Parameter]		public Parser subB = new Parser("0.2");
		[Parameter]		public Parser subA = new Parser("0.2");
		[Parameter]						public int highlightOn;

		Shader shader;
		Shader hlShader;
		Shader addShader;

		public override void Init() {
			// Created only when still null, so later instances reuse the targets the first Init
			// made.
			if( renderBuffer == null ) renderBuffer = TextureManager.NewUntitled( 512, 512, true );
			if( renderBuffer2 == null ) renderBuffer2 = TextureManager.NewUntitled( 512, 512, true );

            shader = new Shader("BlurPixelshaded");
            shader.SetFragmentByString(fragmentShader);
            shader.SetVertexByString(vertexShader);
            shader.Build();

            hlShader = new Shader("BlurPixelshaded_highlight");
            hlShader.SetFragmentByString(highlightsFrag);
            hlShader.SetVertexByString(vertexShader);
            hlShader.Build();
            
            addShader = new Shader("BlurPixelshaded_add");
            addShader.SetFragmentByString(simpleFrag);
            addShader.SetVertexByString(vertexShader);
            addShader.Build();
		}

		void DrawQuad() {
			Gl.glBegin(Gl.GL_QUADS);
				Gl.glVertex2d(-1.0, -1.0);
				Gl.glVertex2d(1.0, -1.0);
				Gl.glVertex2d(1.0, 1.0);
				Gl.glVertex2d(-1.0, 1.0);
			Gl.glEnd();
		}

        public override object Draw() {
			// While drawing into the render targets, the viewport has to match their 512x512 size.
			Gl.glViewport(0, 0, renderBuffer.Width, renderBuffer.Height);

			radius.SetVar(0, timer);
			radius.Calculate();
			
			Gl.glPushMatrix();
			Gl.glLoadIdentity();
			
			Texture	blTex;
			
			// Any nonzero highlightOn selects the highlight path.
			if (highlightOn != 0 ) {
				texture.Bind(0);
				hlShader.Bind();
					float[] mulcolor	= new float[4];
					float[] subcolor	= new float[4];
					mulcolor[0]			= mulR.Calculate();
					mulcolor[1]			= mulG.Calculate();
					mulcolor[2]			= mulB.Calculate();
					mulcolor[3]			= mulA.Calculate();

					subcolor[0]			= subR.Calculate();
					subcolor[1]			= subG.Calculate();
					subcolor[2]			= subB.Calculate();
					subcolor[3]			= subA.Calculate();
					
					hlShader.SetUniform( "mul", mulcolor );
					hlShader.SetUniform( "color", subcolor );
					hlShader.SetUniform( "texture0", 0 );
					
					renderBuffer2.BindFBO();
					DrawQuad();
					Texture.UnBindFBO();

				// The blur source becomes the highlight image in renderBuffer2. Otherwise it is
				// the input texture.
				blTex = renderBuffer2;
			} else {
				blTex = texture;
			}
			
			shader.Bind();

            float rad = radius.Calculate() ;
            shader.SetUniform("bf", rad);
            shader.SetUniform("T0", 0);


            shader.SetUniform( "scale", 2f );
            // The first pass goes from the source into renderBuffer at scale 2, which gives the
            // wider spread. The second pass goes from renderBuffer into renderBuffer2 at scale 1.
            // renderBuffer2 can be overwritten because the first pass has already read the
            // highlight image.
            renderBuffer.BindFBO();
            blTex.Bind( 0 );
            DrawQuad();
            Texture.UnBindFBO();

            renderBuffer2.BindFBO();
            renderBuffer.Bind(0);
            shader.SetUniform( "scale", 1f );
            DrawQuad();
            Texture.UnBindFBO();

			// drawing it
			Gl.glViewport(0, 0, Configuration.Width, Configuration.Height);

            // Draws the final blur, which is in renderBuffer2, as a full-screen quad at window
            // size.
            addShader.Bind();
			addShader.SetUniform("texture0", 0);
			// With highlights on, the original goes down first, then blending switches to ONE,ONE.
			// The blur is then drawn twice, which doubles its added brightness. Blending stays
			// enabled with that function after Draw returns.
			if( highlightOn != 0 ) {
				texture.Bind(0);
				DrawQuad();
				Gl.glBlendFunc(Gl.GL_ONE, Gl.GL_ONE);
				Gl.glEnable(Gl.GL_BLEND);
			}
				renderBuffer2.Bind( 0 );
				DrawQuad();
				if( highlightOn != 0 ) DrawQuad();

			Gl.glPopMatrix();
			Shader.UnBind();

            return 0;
        }
    }
}
