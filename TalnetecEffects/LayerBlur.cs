/*
 * Draws a texture with a radial blur: it adds many copies of a quad over the 0..1 view, each
 * shifted around a circle whose radius comes from an expression and each at alpha 1/steps. Before
 * evaluating, both expressions get the timer as variable 0.
 */
using System;
using Tao.OpenGl;
using System.Diagnostics;

using Talnetec.Glue;

namespace Talnetec.Effects {
  public class LayerBlur : Effect
  {
    [Parameter]
    public Texture texture;

    [Parameter]
    public float timer;

    [Parameter]
    public Parser radius = new Parser("s(t*0.0002)*0.03");

    [Parameter]
    public Parser steps = new Parser("34");

    public LayerBlur()
    {
      Debug.WriteLine("Layer constructor called");
    }

    public override object Draw() {
      radius.SetVar( 0, timer );
      steps.SetVar( 0, timer );

      Gl.glPushMatrix();
      Gl.glOrtho(0, 1, 0, 1, 100, -100);

      texture.Bind();
      Gl.glEnable(Gl.GL_BLEND);
      Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE);

      // With steps "34", stepSize is about 0.0294, so about 34 quads are drawn and their alphas
      // add up to roughly 1.
      float stepSize = 1f/steps.Calculate();
      float step_radius = radius.Calculate();

      Gl.glColor4d(1, 1, 1, stepSize);

      Gl.glEnable(Gl.GL_TEXTURE_2D);
      Gl.glBegin(Gl.GL_QUADS);

      // i runs over a full turn, and the timer term slowly rotates the ring of offsets.
      for(float i=0;i<1f;i+=stepSize)
      {
	// divide/multiply by 1000 to reduce jittering
	float x = (float)Math.Sin(i*2*Math.PI+0.001f*timer)*step_radius;
	float y = (float)Math.Cos(i*2*Math.PI+0.001f*timer)*step_radius;
	// Each quad grows by |radius| on every side so the shifted copies still cover the view.
	float r = Math.Abs(step_radius);

	Gl.glTexCoord2d(0, 0);
	Gl.glVertex2d(-r+x, -r+y);
	Gl.glTexCoord2d(1, 0);
	Gl.glVertex2d(1+r+x, -r+y);
	Gl.glTexCoord2d(1, 1);
	Gl.glVertex2d(1+r+x, 1+r+y);
	Gl.glTexCoord2d(0, 1);
	Gl.glVertex2d(-r+x, 1+r+y);
      }

      Gl.glEnd();
      Gl.glPopMatrix();
      return 0;
    }
  }
} // namespace Talnetec.Effects
