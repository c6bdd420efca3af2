/*
 * Builds a sphere mesh by subdividing a tetrahedron three times, then draws it each frame with
 * every vertex scaled by a radius taken from the amplitude expression, so the shape changes with
 * the timer and the phase s. The constructor fills vertices and facelist, runs subdiv on them and
 * compiles the shader. Draw then walks facelist three indices at a time, calling radius and
 * radiusNormal for each vertex. The amplitude expression gets the timer in slot 0 and the vertex x
 * and y in slots 1 and 2, and Draw sets slot 0 before any radius call in the frame.
 */
namespace Talnetec.Effects
{
	using System;
	using Talnetec.Glue;
	using Tao.OpenGl;
	using System.Collections;
	
	public class Blob_pixelshaded : Effect
	{
		[Parameter ( Description="interne tijdseenheid" )]
		public float timer;
		[Parameter ( Description="iets met de amplitude" )]
		public Parser amplitude;
		[Parameter ( Description="texture object" )]
		public Texture texture;

		private Shader shader;
		/// <summary>
		/// Unit-length Vertex entries; subdiv appends to this list, and facelist holds indices into
		/// it.
		/// </summary>
		private ArrayList vertices = new ArrayList();
		/// <summary>
		/// Boxed int indices into vertices, three per triangle.
		/// </summary>
		private ArrayList facelist = new ArrayList();

		/// <summary>
		/// Animation phase that grows by 0.1 per Draw; it sets the rotation angles and is passed to
		/// radius as z.
		/// </summary>
		private float s;

		private int p;

		public struct Vertex
		{
			public float x, y, z;     // vertex coords
			public float u, v;      // texture coords
		}
		
		public Blob_pixelshaded() : base()
		{

		Console.WriteLine("blob leet haxor ding");

			// 4 Verteces

			Vertex vertex;
			float l;

			// Each l is the length of the raw direction, so every seed vertex lies on the unit
			// sphere; here (10,-10,-10) has length sqrt(300).
			l = (float)Math.Sqrt(300);
			vertex.x =  10f/l; vertex.y = -10f/l; vertex.z = -10f/l; vertex.u=0f; vertex.v=0f;
			vertices.Add(vertex);
			
			l = (float)Math.Sqrt(100);
			vertex.x =  0f; vertex.y =  0f; vertex.z = 10f/l; vertex.u=1f; vertex.v=1f;
			vertices.Add(vertex);
		
			
			l = (float)Math.Sqrt(300);
			vertex.x =  10f/l; vertex.y =  10f/l; vertex.z = -10f/l; vertex.u=0f; vertex.v=1f;
			vertices.Add(vertex);
			
					
			l = (float)Math.Sqrt(200);
			vertex.x = -10f/l; vertex.y =  0f; vertex.z = -10f/l; vertex.u=1f; vertex.v=0f;
			vertices.Add(vertex);
			
		
			// 4 omhoog/naar buiten kijkende driehoekjes
			facelist.Add( 1 );
			facelist.Add( 0 );
			facelist.Add( 2 );

			facelist.Add( 0 );
			facelist.Add( 1 );
			facelist.Add( 3 );

			facelist.Add( 2 );
			facelist.Add( 0 );
			facelist.Add( 3 );

			facelist.Add( 1 );
			facelist.Add( 2 );
			facelist.Add( 3 );


			// subdivide model
			subdiv();
			subdiv();
			subdiv();

		Console.WriteLine("blob leet haxor ding");

			shader = new Shader( "blob pixelshaded" );

			// The vertex stage sets z to zero before projecting, and the fragment stage writes one
			// constant color.
			shader.SetVertexByString(
				"\n\t\tvoid main()\n" +
				"\t\t{\n" +
				"\t\tvec4 v = vec4(gl_Vertex);\n" +
				"\t\tv.z = 0.0;\n" +
				"\t\tgl_Position = gl_ModelViewProjectionMatrix * v;\n" +
				"\t\t}" );

			shader.SetFragmentByString(
				"\n\t\tvoid main() {\n" +
				"\t\tgl_FragColor = vec4(1.2,0.1,0.1,1.0);\n" +
				"\t\t}" );

			shader.Build();
		}


		void subdiv()
		{
			ArrayList newfacelist = new ArrayList();
			// vcount is the index the next appended vertex will get, so a, b and c match the
			// positions of the three midpoints added below.
			int vcount = vertices.Count;

			int i, v1, v2, v3;
			Vertex vertex;

			for(i=0; i<facelist.Count/3; i++)
			{
				v1 = (int)facelist[i*3]; v2 = (int)facelist[i*3+1]; v3 = (int)facelist[i*3+2];

				vertex.x = (((Vertex)vertices[v1]).x+((Vertex)vertices[v2]).x)/2.0f;
				vertex.y = (((Vertex)vertices[v1]).y+((Vertex)vertices[v2]).y)/2.0f;
				vertex.z = (((Vertex)vertices[v1]).z+((Vertex)vertices[v2]).z)/2.0f;
				// Dividing by the length pushes the midpoint back onto the unit sphere; for seed
				// vertices 0 and 2 the midpoint (0.577, 0, -0.577) has length 0.816 and becomes
				// (0.707, 0, -0.707).
				float leng = (float)Math.Sqrt(vertex.x*vertex.x+vertex.y*vertex.y+vertex.z*vertex.z);
				int a = vcount; vcount++;
				vertex.x /= leng; vertex.y /= leng; vertex.z /= leng;
				// Texture coordinates are averaged but not normalized.
				vertex.u = (((Vertex)vertices[v1]).u+((Vertex)vertices[v2]).u)/2;
				vertex.v = (((Vertex)vertices[v1]).v+((Vertex)vertices[v2]).v)/2;
				vertices.Add(vertex);
	
				vertex.x = (((Vertex)vertices[v2]).x+((Vertex)vertices[v3]).x)/2.0f;
				vertex.y = (((Vertex)vertices[v2]).y+((Vertex)vertices[v3]).y)/2.0f;
				vertex.z = (((Vertex)vertices[v2]).z+((Vertex)vertices[v3]).z)/2.0f;
				leng = (float)Math.Sqrt(vertex.x*vertex.x+vertex.y*vertex.y+vertex.z*vertex.z);
				int b = vcount; vcount++;
				vertex.x /= leng; vertex.y /= leng; vertex.z /= leng;
				vertex.u = (((Vertex)vertices[v2]).u+((Vertex)vertices[v3]).u)/2;
				vertex.v = (((Vertex)vertices[v2]).v+((Vertex)vertices[v3]).v)/2;
				vertices.Add(vertex);
	
				vertex.x = (((Vertex)vertices[v1]).x+((Vertex)vertices[v3]).x)/2.0f;
				vertex.y = (((Vertex)vertices[v1]).y+((Vertex)vertices[v3]).y)/2.0f;
				vertex.z = (((Vertex)vertices[v1]).z+((Vertex)vertices[v3]).z)/2.0f;
				leng = (float)Math.Sqrt(vertex.x*vertex.x+vertex.y*vertex.y+vertex.z*vertex.z);
				int c = vcount; vcount++;
				vertex.x /= leng; vertex.y /= leng; vertex.z /= leng;
				vertex.u = (((Vertex)vertices[v3]).u+((Vertex)vertices[v1]).u)/2;
				vertex.v = (((Vertex)vertices[v3]).v+((Vertex)vertices[v1]).v)/2;
				vertices.Add(vertex);


				// Three corner triangles each keep one original vertex, and the fourth joins the
				// three midpoints.
				newfacelist.Add( v1 ); newfacelist.Add( a ); newfacelist.Add( c );
				
				newfacelist.Add( a ); newfacelist.Add( v2 ); newfacelist.Add( b );
				
				newfacelist.Add( c ); newfacelist.Add( b ); newfacelist.Add( v3 );
				
				newfacelist.Add( b ); newfacelist.Add( c ); newfacelist.Add( a );
			}
			
			// facelist is replaced only after the loop, so the loop reads the old triangles the
			// whole time.
			facelist.Clear();

			for(i=0; i<newfacelist.Count; i++)
			{
				facelist.Add(newfacelist[i]);
			}
		}
		
		
		
		/// <summary>
		/// Writes x and y into amplitude slots 1 and 2 and returns the result; slot 0 must already
		/// hold the timer, which Draw sets.
		/// </summary>
		public float radius(float x, float y, float z)
		{
			// bereken straal

			amplitude.SetVar( 1, x );
			amplitude.SetVar( 2, y );
			return amplitude.Calculate();
		}
		
		public void radiusNormal(float x, float y, float z)
		{
			// Samples the radius a step d back along each axis and adds the absolute change to
			// that coordinate. It then normalizes the sum and sends it as the current normal, with
			// x and y negated.
			float d=0.001f;
			float dr=radius(x, y, z);
	
			float nx=(x+Math.Abs(radius(x-d, y, z)-dr));
			float ny=(y+Math.Abs(radius(x, y-d, z)-dr));
			float nz=(z+Math.Abs(radius(x, y, z-d)-dr));

			float a=(float)Math.Sqrt(nx*nx+ny*ny+nz*nz);

			Gl.glNormal3f(-(nx/a), -(ny/a), (nz/a));
		}
		
		public override object Draw()
		{
			Gl.glPushMatrix(); 
			// With s at 1, ten frames after starting from zero, the rotations below are 30, 13 and
			// 26 degrees.
			s += 0.1f;
			amplitude.SetVar(0, timer);

			Gl.glClear(Gl.GL_DEPTH_BUFFER_BIT);
	
			Gl.glFrontFace(Gl.GL_CCW);
            Gl.glDisable(Gl.GL_CULL_FACE);
			Gl.glDisable(Gl.GL_LIGHTING);
	
			// Loading identity inside the push discards the incoming modelview until the matching
			// pop at the end.
			Gl.glLoadIdentity();

			// The sine term is multiplied by zero, so the object always sits one unit along
			// negative z.
			Gl.glTranslated(0.0, 0.0, Math.Sin(s)*0.0 - 1.0);
			Gl.glRotated(s*30, 0.0, 0.0, 1.0);
			Gl.glRotated(s*13, 0.0, 1.0, 0.0);
			Gl.glRotated(s*26, 1.0, 0.0, 0.0);

			Gl.glEnable(Gl.GL_TEXTURE_2D);
				
			texture.Bind();
				
			Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);
			Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
			Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_REPEAT);
			Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_T, Gl.GL_REPEAT);
				
			Gl.glTexGeni(Gl.GL_S, Gl.GL_TEXTURE_GEN_MODE, Gl.GL_SPHERE_MAP);
			Gl.glTexGeni(Gl.GL_T, Gl.GL_TEXTURE_GEN_MODE, Gl.GL_SPHERE_MAP);
			Gl.glEnable(Gl.GL_TEXTURE_GEN_S);
			Gl.glEnable(Gl.GL_TEXTURE_GEN_T);		

			Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
		
			Gl.glPushMatrix();
			Gl.glColor4f(0f, 1f, 1f, 1f);

			shader.Bind();
				
			Gl.glBegin(Gl.GL_TRIANGLES);

			// loop door arrayelementen (3 per driehoek)
			for (int i=0; i < (facelist.Count / 3); i++)
			{
				int v1 = (int)facelist[i*3];
				int v2 = (int)facelist[i*3+1];
				int v3 = (int)facelist[i*3+2];

				float l;
				
				// Each vertex is its unit direction scaled by the radius; the normal and texture
				// coordinate are set before glVertex3d because GL attaches the current values. At
				// 256 triangles that is 768 vertices and five amplitude evaluations each, 3840 per
				// frame.
				l = radius(((Vertex)vertices[v1]).x, ((Vertex)vertices[v1]).y, s);
				radiusNormal(((Vertex)vertices[v1]).x, ((Vertex)vertices[v1]).y, ((Vertex)vertices[v1]).z);
				Gl.glTexCoord2d(((Vertex)vertices[v1]).u, ((Vertex)vertices[v1]).v);
				Gl.glVertex3d(((Vertex)vertices[v1]).x*l, ((Vertex)vertices[v1]).y*l, ((Vertex)vertices[v1]).z*l);
				
				l = radius(((Vertex)vertices[v2]).x, ((Vertex)vertices[v2]).y, s);
				radiusNormal(((Vertex)vertices[v2]).x, ((Vertex)vertices[v2]).y, ((Vertex)vertices[v2]).z);
				Gl.glTexCoord2d(((Vertex)vertices[v2]).u, ((Vertex)vertices[v2]).v);
				Gl.glVertex3d(((Vertex)vertices[v2]).x*l, ((Vertex)vertices[v2]).y*l, ((Vertex)vertices[v2]).z*l);
				
				l = radius(((Vertex)vertices[v3]).x, ((Vertex)vertices[v3]).y, s);
				radiusNormal(((Vertex)vertices[v3]).x, ((Vertex)vertices[v3]).y, ((Vertex)vertices[v3]).z);
				Gl.glTexCoord2d(((Vertex)vertices[v3]).u, ((Vertex)vertices[v3]).v);
				Gl.glVertex3d(((Vertex)vertices[v3]).x*l, ((Vertex)vertices[v3]).y*l, ((Vertex)vertices[v3]).z*l);
				
			}
			Gl.glEnd();
				
			Gl.glPopMatrix();

			Gl.glDisable(Gl.GL_TEXTURE_GEN_S);
			Gl.glDisable(Gl.GL_TEXTURE_GEN_T);
	
			// Matches the push at the top of Draw, so the two pushes are balanced before the
			// shader is unbound.
			Gl.glPopMatrix(); 
			Shader.UnBind();

			return null;
		}
		
	}
}
