/*
 * Draws a texture as a stack of additively blended quads that each cover the unit square. Each
 * quad's texture offset and alpha come from expressions evaluated per layer. Timer feeds slot 0
 * and the layer position i feeds slot 1.
 */
using System;
using Tao.OpenGl;
using Talnetec.Glue;

using Gl = Tao.OpenGl.Gl;

namespace Talnetec.Effects
{
	public class MultiLayer : Effect
	{
		[Parameter] public Texture texture;
		[Parameter] public float timer ;
		[Parameter] public Parser u = new Parser("0.1");
		[Parameter] public Parser v = new Parser("0.1");
		[Parameter] public Parser su = new Parser("0.1");
		[Parameter] public Parser sv = new Parser("0.1");
		[Parameter] public Parser alpha =new Parser("1-x");
		[Parameter] public Parser steps =new Parser("5");
		
		public MultiLayer()
		{
			Console.WriteLine("multi layer constructor called");
		}
	
		
		public override object Draw()
		{
			u.SetVar(0, timer);
			v.SetVar(0, timer);
			steps.SetVar(0, timer);
			
			Gl.glPushMatrix();
			// Maps the unit square onto the viewport; the pop after the loop restores the matrix.
			Gl.glOrtho(0, 1, 0, 1, 100, -100);
			
			texture.Bind();
			
			Gl.glEnable(Gl.GL_BLEND);
			// Destination weight one makes layers add up, so alpha only scales each layer's
			// contribution.
			Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE);
			
			// With the default count of 5, step is 0.2, so layers are drawn at i = 0, 0.2, 0.4,
			// and so on.
			float step = 1/ steps.Calculate() ;
			
			Gl.glEnable(Gl.GL_TEXTURE_2D);
			Gl.glBegin(Gl.GL_QUADS);
			for (float i = 0; i < 1; i += step )
			{
				u.SetVar(1, i);
				v.SetVar(1, i);
				alpha.SetVar(1, i);
				
				float newu = u.Calculate();
				float newv = v.Calculate();
				float newalpha = alpha.Calculate();
					
				Gl.glColor4d(1, 1, 1, newalpha);
				
				// Offsets past 0..1 sample according to the texture's wrap mode.
				Gl.glTexCoord2d(0 + newu, 0 + newv); Gl.glVertex2d(0, 0);
				Gl.glTexCoord2d(1 + newu, 0 + newv); Gl.glVertex2d(1, 0);
				Gl.glTexCoord2d(1 + newu, 1 + newv); Gl.glVertex2d(1, 1);
				Gl.glTexCoord2d(0 + newu, 1 + newv); Gl.glVertex2d(0, 1);
			}
			
			Gl.glEnd();
			
			Gl.glPopMatrix();
			return 0;
		}
	}
}
