/*
 * Draws a fixed mesh from bolMpData, distorted by a GLSL shader pair. Init builds the shader and
 * records the mesh once in an OpenGL display list, so it must run before Draw. Each Draw evaluates
 * the x, y and z expressions with the timer and passes the results to the vertex shader as
 * uniforms. The vertex shader rotates each vertex by angles that depend on its distance from the
 * origin. The fragment shader multiplies the base texture by an environment map sampled with the
 * rotated normal.
 */
using Tao.OpenGl;

using Talnetec.Glue;

namespace Talnetec.Effects {
	public class bolmp : Effect {

		private Shader shader;

		private int DisplayList;

		[ Parameter ] public Texture baseMap;
		[ Parameter ] public Texture environmentMap;			

		[ Parameter ] public float timer = 0;

		/// <summary>
		/// Before each evaluation, variable 0 of each parser is set to timer, and the result goes
		/// to the shader uniform of the same name.
		/// </summary>
		[ Parameter ] public Parser x = new Parser("0");
		[ Parameter ] public Parser y = new Parser("0");
		[ Parameter ] public Parser z = new Parser("0");

		public override void Init() {
			shader = new Shader("bolmp");
			shader.SetFragmentByString( fragmentShader );
			shader.SetVertexByString( vertexShader );
			shader.Build();
		
			DisplayList = Gl.glGenLists( 1 );
			Gl.glNewList( DisplayList, Gl.GL_COMPILE );
				buildDisplayList();
			Gl.glEndList();
		}

		private void buildDisplayList() {
			Gl.glColor4d( 1,1,0, 0.5f );
			Gl.glBegin(Gl.GL_TRIANGLES);
				Gl.glColor4d( 0,1,0, 0.5f );
				// facesv has three columns, so Length / 3 is its row count, one triangle per row;
				// its indices are 1-based, so an entry of 1 means row 0.
				for(int i=0;i<bolMpData.facesv.Length / 3;i++) {

					int vx1 = bolMpData.facesv[i,0]-1;
					int vx2 = bolMpData.facesv[i,1]-1;
					int vx3 = bolMpData.facesv[i,2]-1;
				
					int tx1 = bolMpData.facest[i,0]-1;
					int tx2 = bolMpData.facest[i,1]-1;
					int tx3 = bolMpData.facest[i,2]-1;

					// OpenGL attaches the current normal and texture coordinate to the next
					// vertex, so they are set first; normals use the vertex index and texcoords
					// their own index.
					Gl.glNormal3d( bolMpData.normals[vx1,0],  bolMpData.normals[vx1,1], bolMpData.normals[vx1,2] );
					Gl.glTexCoord2d(    bolMpData.texcoords[tx1,0], bolMpData.texcoords[tx1,1] );
					Gl.glVertex3d(  bolMpData.vertices[vx1,0], bolMpData.vertices[vx1,1], bolMpData.vertices[vx1,2] );
			
					Gl.glNormal3d( bolMpData.normals[vx2,0],  bolMpData.normals[vx2,1], bolMpData.normals[vx2,2] );
					Gl.glTexCoord2d(    bolMpData.texcoords[tx2,0], bolMpData.texcoords[tx2,1] );
					Gl.glVertex3d(  bolMpData.vertices[vx2,0], bolMpData.vertices[vx2,1], bolMpData.vertices[vx2,2] );
		
					Gl.glNormal3d( bolMpData.normals[vx3,0],  bolMpData.normals[vx3,1], bolMpData.normals[vx3,2] );
					Gl.glTexCoord2d(    bolMpData.texcoords[tx3,0], bolMpData.texcoords[tx3,1] );
					Gl.glVertex3d(  bolMpData.vertices[vx3,0], bolMpData.vertices[vx3,1], bolMpData.vertices[vx3,2] );
				}
			Gl.glEnd();
		}

		public override object Draw() {
			x.SetVar( 0, timer );
			y.SetVar( 0, timer );
			z.SetVar( 0, timer );

			shader.Bind();

			shader.SetUniform( "x", x.Calculate() );
			shader.SetUniform( "y", y.Calculate() );
			shader.SetUniform( "z", z.Calculate() );
			// Sampler uniforms hold texture unit numbers, matching the Bind(0) and Bind(1) calls
			// below.
			shader.SetUniform( "environmentMap", 0 );
			shader.SetUniform( "baseMap", 1 );

			Gl.glEnable(	Gl.GL_DEPTH_TEST );
			// Pushing saves the current matrix, which the pop after the draw restores.
			Gl.glPushMatrix();
			Gl.glLoadIdentity();
			Glu.gluPerspective( 260.0f, 1.0f, 0.01f, 666.0f );
	
			environmentMap.Bind( 0 );
			baseMap.Bind( 1 );
			
			Gl.glTranslated( 0,0,-85  );
			
			Gl.glCallList( DisplayList );
			
			Gl.glPopMatrix();
			
			Shader.UnBind();
			
			return 0;
		}
		
		#region Shader Sources
		/// <summary>
		/// The environment map is sampled at the xy of the normalized normal, and that colour
		/// scales the base texture.
		/// </summary>
		static string fragmentShader = 
			@"
			uniform sampler2D baseMap;
			uniform sampler2D environmentMap;

			varying vec2 Texcoord;
			varying vec3 fvNormal;

			void main( void ) {
			   gl_FragColor =  (texture2D( baseMap, Texcoord ) * texture2D( environmentMap, normalize( (fvNormal   )*0.5 ).xy));
			}";
		/// <summary>
		/// With z = 40 and a vertex at distance 20, lengte is 1, so x = 0.75 gives xAngle 0.25
		/// radians; x or y at 0.5 gives no rotation on that axis.
		/// </summary>
		static string vertexShader = 
			@"
			uniform float x;
			uniform float y;
			uniform float z;

			varying vec2 Texcoord;
			varying vec3 fvNormal;
			   
			void main( void )
			{
			   float lengte = ((z-length(gl_Vertex)) / 20.0);
			   float xAngle = lengte * (x-0.5);
			   float yAngle = lengte * (y-0.5);

			   mat3 rotxMat = mat3(
					 1,0,0,
					 0,cos(xAngle),sin(xAngle),
					 0,-sin(xAngle),cos(xAngle));
			         
			   mat3 rotyMat = mat3(
					 cos(yAngle), 0, -sin(yAngle),
					 0, 1, 0,
					 sin(yAngle), 0, cos(yAngle));
			   
			   mat3 rotMat3 = rotxMat * rotyMat;
			   mat3 r = rotMat3;
			   mat4 rotMat4 = mat4(
					 r[0][0],r[0][1],r[0][2],0,
					 r[1][0],r[1][1],r[1][2],0,
					 r[2][0],r[2][1],r[2][2],0,
					 0,0,0,1);
			   Texcoord    = gl_MultiTexCoord0.xy;
			   gl_Position = (gl_ModelViewProjectionMatrix * rotMat4 * gl_Vertex);     
			   fvNormal         = gl_NormalMatrix * rotMat3 * gl_Normal;   
			}";
		#endregion
	}
}
