/*
 * Draws a texture cut into a grid of quads, each moved, turned and shifted by expressions.
 * Variable 0 of every expression gets the timer. Variables 1 and 2 of the angle, spacing and
 * offset expressions get each block's x and y in the 0–1 grid. The projection and modelview
 * matrices are pushed and reset before drawing, then popped afterwards.
 */
using Tao.OpenGl;
using Talnetec.Glue;
using System.Diagnostics;


namespace Talnetec.Effects
{
	public class Blokjes : Effect
	{
		[Parameter (Description="# of horizontal blocks")]
		public  Parser width;
		[Parameter (Description="# of vertical blocks")]
		public  Parser height;
		[Parameter (Description="x ofs per block")]
		public  Parser center_x;
		[Parameter (Description="y ofs per block")]
		public  Parser center_y;
		[Parameter (Description="angle of the blocks")]
		public  Parser angle;
		[Parameter (Description="spacing between thte blocks")]
		public  Parser spacing;
		[Parameter (Description="texture object")]
		public  Texture texture;
		[Parameter (Description="the timer")]
		public float timer;

		public Blokjes()
		{
			Debug.WriteLine("Layer constructor called");
		}
		~Blokjes()
		{
			Debug.WriteLine("deinit called");
		}
		public override object Draw()
		{		
			
			// Slot 0 holds the timer; slots 1 and 2 are filled per block inside the loops.
			width.SetVar(0, timer);
			height.SetVar(0, timer);
			angle.SetVar(0, timer);
			spacing.SetVar(0, timer);
			center_x.SetVar(0, timer);
			center_y.SetVar(0, timer);
			
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glPushMatrix();
			Gl.glLoadIdentity();
					
			
			float blocksx = width.Calculate();
			float blocksy = height.Calculate();
			float space = spacing.Calculate();
			
			
			// calculate a 'block'
			float bx = 1.0f/blocksx;
			// Block size in texture units; for example, width 4 gives bx 0.25, so x steps through
			// 0, 0.25, 0.5 and 0.75.
			float by = 1.0f/blocksy;
			
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glPushMatrix();
			Gl.glLoadIdentity();		
			
			// Applied to the modelview matrix; bottom .5 and top -.5+by flip the y axis.
			Gl.glOrtho(-.5,.5-bx,.5,-.5+by,100, -100);
			
			
			
			texture.Bind();
			
			Gl.glDisable(Gl.GL_BLEND);
			Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
			
			Gl.glEnable(Gl.GL_TEXTURE_2D);
			
			Gl.glColor4f(1f, 1f, 1f, 1f);
			
			for(float y=1.0f; y>0; y-=by)
			{
				angle.SetVar(2, y);
				spacing.SetVar(2, y);
				center_x.SetVar(2, y);
				center_y.SetVar(2, y); 
				for(float x=0f; x<1f; x+=bx)
				{
	
					angle.SetVar(1, x);
					spacing.SetVar(1, x);
					center_x.SetVar(1, x);
					center_y.SetVar(1, x); 
					
					Gl.glPushMatrix();
					
					Gl.glTranslated( (x-.5)*space, (y-.5)*space,0);
					
					// The angle is in whole turns, so 0.25 adds 90 degrees to the base 180.
					Gl.glRotated( 180 + 360  * angle.Calculate(), 0,0,1);
					
					// The -half-block shift makes offset 0 turn the quad about its centre; offsets
					// are in block units.
					Gl.glTranslated( -bx/2.0f + center_x.Calculate() * bx,  
							  -by/2.0f + center_y.Calculate() * by, 0);
					
					Gl.glBegin(Gl.GL_QUADS);						
							
					// Each quad samples its own bx by by cell of the texture.
					Gl.glTexCoord2d(x     ,  y);   Gl.glVertex2d(bx    ,by  );    					
					Gl.glTexCoord2d(x+bx  ,  y);   Gl.glVertex2d(0     ,by  );  						
					Gl.glTexCoord2d(x+bx  ,  y+by);   Gl.glVertex2d(0     ,0   );    					
					Gl.glTexCoord2d(x     ,  y+by);   Gl.glVertex2d(bx    ,0   ); 
					
					Gl.glEnd();
					
					
					Gl.glPopMatrix();
				}
			}
			
			
					
			
			// Pops modelview first, then projection, matching the pushes.
			Gl.glPopMatrix();
			
			Gl.glMatrixMode(Gl.GL_PROJECTION);			
			Gl.glPopMatrix();
			
			
			return 0;
		}
	}
}
