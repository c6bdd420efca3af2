/*
 * Draws a textured, pulsing sphere-like mesh with OpenGL. The constructor builds a unit
 * tetrahedron and subdivides it three times, pushing every new midpoint out onto the unit sphere.
 * Each Draw scales every vertex by a value from the amplitude parser, which is fed the timer and
 * that vertex's x and y. The vertex and face lists are built once and only read while drawing. The
 * field s advances by 0.1 on each Draw call and drives the rotation.
 */
using System;
using System.Collections;
using Tao.OpenGl;
using Talnetec.Glue;

namespace Talnetec.Effects
{
	public class Blob : Effect
	{
		/// <summary>
		/// One mesh point: a unit-length direction (x, y, z) plus texture coordinates (u, v).
		/// </summary>
		public struct Vertex
		{
			public float x;
			public float y;
			public float z;
			public float u;
			public float v;
		}
		
		/// <summary>
		/// Copied into parser variable 0 at the start of every Draw, so the amplitude expression
		/// can follow it.
		/// </summary>
		[Parameter(Description="interne tijdseenheid")]
		public float timer;
		/// <summary>
		/// Expression that gives each vertex's radius; variables 1 and 2 receive the vertex's x and
		/// y.
		/// </summary>
		[Parameter(Description="iets met de amplitude")]
		public Parser amplitude;
		[Parameter(Description="texture object")]
		public Texture texture;
		
		/// <summary>
		/// Boxed Vertex structs, so every read needs a cast and a copy.
		/// </summary>
		ArrayList vertices;
		/// <summary>
		/// Flat list of vertex indices, three per triangle.
		/// </summary>
		ArrayList facelist;
		/// <summary>
		/// Animation phase, increased by 0.1 per Draw call; the rotation angles are multiples of
		/// it.
		/// </summary>
		float s = 0;
		
		/// <summary>
		/// Starts from four unit vectors, because each is divided by its own length: (10,-10,-10)
		/// has length sqrt(300). Three subdivisions give 4 → 16 → 64 → 256 triangles and 4 → 16 →
		/// 64 → 256 vertices.
		/// </summary>
		public Blob()
		{
			vertices = new ArrayList();
			facelist = new ArrayList();
			
			float len = 0;
			
			len = (float)Math.Sqrt(300);
			Vertex ver;
			ver.x =   10.0f / len;
			ver.y =  -10.0f / len;
			ver.z =  -10.0f / len;
			ver.u =    0.0f;
			ver.v =    0.0f;
			vertices.Add(ver);
			
			len = (float)Math.Sqrt(100);
			ver.x =    0.0f;
			ver.y =    0.0f;
			ver.z =   10.0f / len;
			ver.u =    1.0f;
			ver.v =    1.0f;
			vertices.Add(ver);
			
			len = (float)Math.Sqrt(300);
			ver.x =   10.0f / len;
			ver.y =   10.0f / len;
			ver.z =  -10.0f / len;
			ver.u =    0.0f;
			ver.v =    1.0f;
			vertices.Add(ver);
			
			len = (float)Math.Sqrt(200);
			ver.x =  -10.0f / len;
			ver.y =    0.0f;
			ver.z =  -10.0f / len;
			ver.u =    1.0f;
			ver.v =    0.0f;
			vertices.Add(ver);
			
			// Four triangles that together close the tetrahedron.
			facelist.Add(1);
			facelist.Add(0);
			facelist.Add(2);
			facelist.Add(0);
			facelist.Add(1);
			facelist.Add(3);
			facelist.Add(2);
			facelist.Add(0);
			facelist.Add(3);
			facelist.Add(1);
			facelist.Add(2);
			facelist.Add(3);
			
			subdiv();
			subdiv();
			subdiv();
		}
		
		public void Initialize()
		{
		}
		
		public void Deinitialize()
		{
		}
		
		/// <summary>
		/// Splits each triangle into four through its edge midpoints. Midpoints are not shared
		/// between neighbouring triangles, so every face adds three new vertices, including
		/// duplicates.
		/// </summary>
		void subdiv()
		{
			ArrayList newfacelist = new ArrayList();
			
			int count = vertices.Count;
			Vertex ver;
			
			
			// count starts at the old vertex total, so i1, i2 and i3 are the indices the three
			// Adds below will receive.
			for (int j = 0; j < facelist.Count / 3; j++)
			{
				int a = (int)facelist[j * 3 + 0];
				int b = (int)facelist[j * 3 + 1];
				int c = (int)facelist[j * 3 + 2];
				
				float d;
				int i1;
				int i2;
				int i3;
				
				ver.x = ((Vertex)vertices[a]).x + ((Vertex)vertices[b]).x;
				ver.y = ((Vertex)vertices[a]).y + ((Vertex)vertices[b]).y;
				ver.z = ((Vertex)vertices[a]).z + ((Vertex)vertices[b]).z;
				ver.u = (((Vertex)vertices[a]).u + ((Vertex)vertices[b]).u) / 2;
				ver.v = (((Vertex)vertices[a]).v + ((Vertex)vertices[b]).v) / 2;
				ver.x /= 2;
				ver.y /= 2;
				ver.z /= 2;
				// Dividing by the midpoint's length pushes it out onto the unit sphere; u and v
				// are only averaged.
				d = (float)Math.Sqrt(ver.x * ver.x + ver.y * ver.y + ver.z * ver.z);
				i1 = count++;
				ver.x /= d;
				ver.y /= d;
				ver.z /= d;
				
				vertices.Add(ver);
				
				ver.x = ((Vertex)vertices[b]).x + ((Vertex)vertices[c]).x;
				ver.y = ((Vertex)vertices[b]).y + ((Vertex)vertices[c]).y;
				ver.z = ((Vertex)vertices[b]).z + ((Vertex)vertices[c]).z;
				ver.u = (((Vertex)vertices[b]).u + ((Vertex)vertices[c]).u) / 2;
				ver.v = (((Vertex)vertices[b]).v + ((Vertex)vertices[c]).v) / 2;
				ver.x /= 2;
				ver.y /= 2;
				ver.z /= 2;
				d = (float)Math.Sqrt(ver.x * ver.x + ver.y * ver.y + ver.z * ver.z);
				i2 = count++;
				ver.x /= d;
				ver.y /= d;
				ver.z /= d;
				
				vertices.Add(ver);
				
				ver.x = ((Vertex)vertices[a]).x + ((Vertex)vertices[c]).x;
				ver.y = ((Vertex)vertices[a]).y + ((Vertex)vertices[c]).y;
				ver.z = ((Vertex)vertices[a]).z + ((Vertex)vertices[c]).z;
				ver.u = (((Vertex)vertices[c]).u + ((Vertex)vertices[a]).u) / 2;
				ver.v = (((Vertex)vertices[c]).v + ((Vertex)vertices[a]).v) / 2;
				ver.x /= 2;
				ver.y /= 2;
				ver.z /= 2;
				d = (float)Math.Sqrt(ver.x * ver.x + ver.y * ver.y + ver.z * ver.z);
				i3 = count++;
				ver.x /= d;
				ver.y /= d;
				ver.z /= d;
				
				vertices.Add(ver);
				
				// Three corner triangles plus the middle one built from the three midpoints.
				newfacelist.Add(a);
				newfacelist.Add(i1);
				newfacelist.Add(i3);
				
				newfacelist.Add(i1);
				newfacelist.Add(b);
				newfacelist.Add(i2);
				
				newfacelist.Add(i3);
				newfacelist.Add(i2);
				newfacelist.Add(c);
				
				newfacelist.Add(i2);
				newfacelist.Add(i3);
				newfacelist.Add(i1);
			}
			
			// The new list replaces facelist in place, so the field keeps referring to the same
			// object.
			facelist.Clear();
			
			for (int j = 0; j < newfacelist.Count; j++)
				facelist.Add(newfacelist[j]);
		}
		
		/// <summary>
		/// Only x and y are passed to the parser; z is not used.
		/// </summary>
		public float radius(float x, float y, float z)
		{
			amplitude.SetVar(1, x);
			amplitude.SetVar(2, y);
			return amplitude.Calculate();
		}
		
		/// <summary>
		/// Probes the radius one eps step back along each axis. The absolute differences are added
		/// to the position and the result is normalised. x and y are negated when it is sent as the
		/// normal.
		/// </summary>
		public void radiusNormal(float x, float y, float z)
		{
			float eps = 0.001f;
			float rad = radius(x, y, z);
			float nx = (x + Math.Abs(radius(x - eps, y, z) - rad));
			float ny = (y + Math.Abs(radius(x, y - eps, z) - rad));
			float nz = (z + Math.Abs(radius(x, y, z - eps) - rad));
			rad = (float)Math.Sqrt(nx * nx + ny * ny + nz * nz);
			Gl.glNormal3d(-nx / rad, -ny / rad, nz / rad);
		}
		
		/// <summary>
		/// Resets the modelview to identity and animates it from s. It draws all faces with each
		/// vertex scaled by radius(), then pops the matrix it pushed and returns null.
		/// </summary>
		public override object Draw()
		{
			Gl.glPushMatrix();
            s += 0.1f;			
			
			amplitude.SetVar(0, timer);
			
			// Clearing only depth lets this mesh draw over any colour already on screen without
			// depth conflicts from earlier effects.
			Gl.glClear(Gl.GL_DEPTH_BUFFER_BIT);
			Gl.glFrontFace(Gl.GL_CW);
			Gl.glDisable(Gl.GL_CULL_FACE);
			Gl.glDisable(Gl.GL_LIGHTING);
			Gl.glLoadIdentity();
			// The sine term is multiplied by zero, so the mesh always sits one unit down the z
			// axis.
			Gl.glTranslated(0, 0, Math.Sin(s) * 0.0 - 1);
			Gl.glRotated(s * 30, 0, 0, 1);
			Gl.glRotated(s * 13, 0, 1, 0);
			Gl.glRotated(s * 26, 1, 0, 0);
			
			Gl.glEnable(Gl.GL_TEXTURE_2D);
			texture.Bind();
			Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);
			Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
			Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_REPEAT);
			Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_T, Gl.GL_REPEAT);

			// Sets sphere-map generation modes; GEN_S and GEN_T are disabled again before
			// returning.
			Gl.glTexGeni(Gl.GL_S, Gl.GL_TEXTURE_GEN_MODE, Gl.GL_SPHERE_MAP);
			Gl.glTexGeni(Gl.GL_T, Gl.GL_TEXTURE_GEN_MODE, Gl.GL_SPHERE_MAP);
			
			Gl.glEnable(Gl.GL_BLEND);
			Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
			Gl.glPushMatrix();
			
			Gl.glColor4f(1, 1, 1, 1);
			
			Gl.glBegin(Gl.GL_TRIANGLES);
			// Each vertex is its unit direction times the parser result. For example, a result of
			// 0.5 halves that vertex's distance from the centre.
			for(int i=0; i<facelist.Count/3; i++)
			{
				int i1 = (int)facelist[i*3+0];
				int i2 = (int)facelist[i*3+1];
				int i3 = (int)facelist[i*3+2];
				
				float rad;
				
				
				
				rad = radius(((Vertex)vertices[i1]).x, ((Vertex)vertices[i1]).y, s);

				
				Gl.glTexCoord2d(((Vertex)vertices[i1]).u, ((Vertex)vertices[i1]).v);
				Gl.glVertex3d(
					((Vertex)vertices[i1]).x * rad,
					((Vertex)vertices[i1]).y * rad,
					((Vertex)vertices[i1]).z * rad);
				
				rad = radius(((Vertex)vertices[i2]).x, ((Vertex)vertices[i2]).y, s);
				
				Gl.glTexCoord2d(((Vertex)vertices[i2]).u, ((Vertex)vertices[i2]).v);
				Gl.glVertex3d(
					((Vertex)vertices[i2]).x * rad,
					((Vertex)vertices[i2]).y * rad,
					((Vertex)vertices[i2]).z * rad);
				
				rad = radius(((Vertex)vertices[i3]).x, ((Vertex)vertices[i3]).y, s);
				
				Gl.glTexCoord2d(((Vertex)vertices[i3]).u, ((Vertex)vertices[i3]).v);
				Gl.glVertex3d(
					((Vertex)vertices[i3]).x * rad,
					((Vertex)vertices[i3]).y * rad,
					((Vertex)vertices[i3]).z * rad);
				
			}
			Gl.glEnd();
			Gl.glPopMatrix();
			
			Gl.glDisable(Gl.GL_TEXTURE_GEN_S);
			Gl.glDisable(Gl.GL_TEXTURE_GEN_T);
			
			// Balances the push at the top of Draw, restoring the caller's modelview matrix.
			Gl.glPopMatrix();
			
			return null;
		}
	}
}
