/*
 * An effect that clears the frame and draws one quad over the square from -1 to 1, sampling a
 * color texture on unit 0 and a normal texture on unit 1 through a shader. Init builds the shader,
 * so it must run before Draw, which binds it. Each Draw evaluates three Parser expressions with
 * timer as variable 0 and uses the results to scroll the texture coordinates.
 */
using Tao.OpenGl;
using Talnetec.Glue;

namespace Talnetec.Effects
{
	/// <summary>
	/// Expirement with bump mapping
	/// </summary>
	public class Bump : Effect
	{
		/// <summary>
		/// Reads a timer from the first matrix element and scales each vertex by r, which lies
		/// between 0.6 and 1.0 because the cos·sin product stays within -1 and 1.
		/// </summary>
		static string vertexShader = @"
			varying vec3 normalEyeSpace ;
			varying vec2 texCoord0;
			varying vec2 texCoord1;

			 
			void main() {
			   vec4 Position = gl_Vertex;
			   vec3 normal = gl_Normal.xyz;
				float timer = gl_ModelViewProjectionMatrix[0].x;
				float r = cos (timer*10.0+gl_Normal.x*5.0)*sin(timer*10.0+gl_Normal.y*5.0)*0.2+0.8;
			normal.x = r;

			   Position.x *= r;
			   Position.y *= r;
			   Position.z *= r;

			   gl_Position = gl_ModelViewProjectionMatrix * Position;
			   gl_Position.z -= 1.0;

			   normalEyeSpace = vec3(gl_ModelViewMatrix * vec4(gl_Normal,0.0));
			   texCoord0 = gl_MultiTexCoord0.st;
			   texCoord1 = gl_MultiTexCoord1.st;
			}
			";
		
		/// <summary>
		/// Samples Texture1 0.002 to each side on each axis and adds the differences to texCoord1,
		/// giving the coordinates where Texture0 is sampled.
		/// </summary>
		static string fragmentShader = @"uniform sampler2D Texture0; 
			uniform sampler2D Texture1; 
			varying vec3 normalEyeSpace; 
			varying vec2 texCoord0; 
			varying vec2 texCoord1; 
			varying vec3 normal;


			 
			void main() {
			    
			   vec3 BumpNorm;
			   float scale = 1.0;
			   vec4 scale4 = vec4(scale,scale,scale,scale);
			   
			   BumpNorm.x = texCoord1.x + ((texture2D(Texture1, texCoord0.xy + vec2(-0.002,0)) - texture2D(Texture1, texCoord0.xy + vec2(0.002,0)))*scale4).x;
			   BumpNorm.y = texCoord1.y + ((texture2D(Texture1, texCoord0.xy + vec2(0,-0.002)) - texture2D(Texture1, texCoord0.xy + vec2(0,0.002)))*scale4).y;
			    
			   gl_FragColor = texture2D(Texture0, BumpNorm.xy);
			}";
		
		/// <summary>
		/// The sources are loaded from the two files under data/pixelshaders.
		/// </summary>
		public override void Init()
		{
			shader = new Shader("blender");
			shader.SetVertex ("data/pixelshaders/bump.vertex");
			shader.SetFragment("data/pixelshaders/bump.fragment");
			shader.Build();
		}
		
		Shader shader;
		
		[Parameter(Description="normal texture")]
		public Texture textureNormal;
		
		[Parameter(Description="environment texture")]
		public Texture textureEnvironment;
		
		[Parameter(Description="texture")]
		public Texture texture;
		
		[Parameter]
		public Parser x = new Parser("0");
		[Parameter]
		public Parser y = new Parser("0");
		
		[Parameter]
		public Parser par_yofs = new Parser("0");
		
		[Parameter]
		public float timer;
		
		Texture t1;
		Texture t2;
		
		float lXofs;
		float lYofs;
		float yofs;
			
	    public override object Draw()
	    {
			// Variable 0 of each expression is set to timer so the offsets can change over time.
			x.SetVar(0, timer);
			y.SetVar(0, timer);
			par_yofs.SetVar(0, timer);
			lXofs = x.Calculate();
			lYofs = y.Calculate();
			yofs = par_yofs.Calculate();
			
			Gl.glPushMatrix();
				Gl.glLoadIdentity();
				Gl.glTranslated(x.Calculate(), y.Calculate(), 0.0);
			
				// Clears the accumulation, color and depth buffers before drawing.
				Gl.glClear(Gl.GL_ACCUM_BUFFER_BIT | Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
				Gl.glBindTexture(Gl.GL_TEXTURE_2D, texture.Id);
			
				shader.Bind();
				// Sampler Texture0 reads unit 0, which holds the color texture, and Texture1 reads
				// unit 1, which holds the normal texture.
				shader.SetUniform ("Texture0", 0);
				texture.Bind(0);
				shader.SetUniform ("Texture1", 1);
				textureNormal.Bind(1);
				Gl.glMatrixMode(Gl.GL_MODELVIEW);
				Gl.glLoadIdentity();
			
				Gl.glBegin(Gl.GL_QUADS);
					// Unit 0's v runs from yofs+1 at the bottom edge to yofs at the top, so yofs
					// 0.25 gives 1.25 and 0.25. Unit 1 uses the same layout shifted by lXofs and
					// lYofs.
					Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE0_ARB,0,yofs+ 1); 
					Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE1_ARB,lXofs,lYofs+ 1); 
					Gl.glVertex2d(-1.0, -1.0);
				
					Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE0_ARB,1,yofs+1); 
					Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE1_ARB,lXofs+1,lYofs+ 1); 
					Gl.glVertex2d(1.0, -1.0);
				
					Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE0_ARB,1,yofs); 
					Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE1_ARB,lXofs+ 1,lYofs); 
					Gl.glVertex2d(1.0, 1.0);
				
					Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE0_ARB,0,yofs); 
					Gl.glMultiTexCoord2dARB(Gl.GL_TEXTURE1_ARB,lXofs,lYofs); 
					Gl.glVertex2d(-1.0, 1.0);
				Gl.glEnd();
			Gl.glPopMatrix();
				
			Shader.UnBind();
			
	        return 0;
	    }
	}
}
