/*
 * Renders a textured, alpha-blended 24 by 16 vertex mesh whose texture coordinates and alpha at
 * each vertex come from three expressions. Draw feeds each expression the timer and the vertex's
 * column and row fractions, stores the results in three arrays, then draws the mesh as quad
 * strips.
 */
using System.Diagnostics;
using Talnetec.Glue;
using Tao.OpenGl;

namespace Talnetec.Effects
{
	public class Grid : Effect
	{
		/// <summary>
		/// Per-vertex results are stored row by row at index i * width + j and sized in the
		/// constructor, so changing width or height needs new arrays.
		/// </summary>
		private float[] coord_u, coord_v, coord_alpha;
		private int width, height;
		
		private float counter;
		
		[Parameter(Description="texture u coordinate")]
		public Parser u;
		[Parameter(Description="texture v coordinate")]
		public Parser v;
		[Parameter(Description="alpha")]
		public Parser alpha;
		[Parameter(Description="texture object")]
		public Texture texture;
		[Parameter(Description="tijd dingetje")]
		public float timer;
		
		public void Deinitialize()
		{
			Debug.WriteLine("deinitialize called");
		}
		
		public string Name = "Grid";
		public Grid()
		{
			Debug.WriteLine("init of grid called");
			width = 24;
			height = 16;
			coord_u = new float [width * height];
			coord_v = new float [width * height];
			coord_alpha = new float [width * height];
		}
		
		public void Initialize()
		{
			Debug.WriteLine("initialize called");
		}
		
		~Grid()
		{
			Debug.WriteLine("deinit called");
		}

		public override object Draw()
		{
			counter = timer;
			// Slot 0 of each expression gets the timer, while slots 1 and 2 get the column and row
			// fractions in the loop below.
			u.SetVar(0, counter);
			v.SetVar(0, counter);
			alpha.SetVar(0,counter);
			counter += 0.1f;
			
			Gl.glEnable(Gl.GL_BLEND);
			Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
			
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glPushMatrix();
			Gl.glLoadIdentity();
			// Puts column 0 at the left and row 0 at the top, one unit per vertex.
			Gl.glOrtho(0,width-1,height-1,0,-10.0,10);
			texture.Bind();
			Gl.glEnable(Gl.GL_TEXTURE_2D);
			
			int i = 0, j = 0;
			
			for(i = 0; i < height; ++i)
			{
				this.u.SetVar(2, (float)i / height);
				this.v.SetVar(2, (float)i / height);
				this.alpha.SetVar(2, (float)i / height);
				for(j = 0; j < width; ++j)
				{
					// Column fractions run from 0 to 23/24 and never reach 1. For example, j=12
					// gives 0.5.
					this.u.SetVar(1, (float)j / width);
					this.v.SetVar(1, (float)j / width);
					this.alpha.SetVar(1, (float)j / width);
					
					coord_u[i * width + j] = this.u.Calculate();
					coord_v[i * width + j] = this.v.Calculate();
					coord_alpha[i * width + j] = this.alpha.Calculate();
				}
			}
			
			// Each strip joins row i to row i+1, which gives 15 strips of 23 quads.
			for(i = 0; i < height - 1; ++i)
			{
				Gl.glBegin(Gl.GL_QUAD_STRIP);
				for(j = 0; j < width; ++j)
				{
					Gl.glColor4d(1.0f, 1.0f, 1.0f, coord_alpha[i * width + j]);
					Gl.glTexCoord2f(coord_u[i * width + j], coord_v[i * width + j]);
					Gl.glVertex2d(j, i);
					Gl.glColor4d(1.0f, 1.0f, 1.0f, coord_alpha[(i + 1) * width + j]);
					Gl.glTexCoord2f(coord_u[(i + 1) * width + j], coord_v[(i + 1) * width + j]);
					Gl.glVertex2d(j, i + 1.0f);
				}
				Gl.glEnd();
			}	
			Gl.glPopMatrix();
			return null;
		}
	}
}
