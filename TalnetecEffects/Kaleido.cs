/*
 * Draws a kaleidoscope: each Draw passes the timer into the Rotation and alpha expressions, binds
 * the texture with alpha blending, and emits a ring of triangles around the origin. The texture
 * coordinates flip direction on alternate wedges, so neighbouring wedges appear mirrored.
 */
using System;
using Talnetec.Glue;


namespace Talnetec.Effects
{
    public class Kaleido : Talnetec.Glue.Effect 
    {
        [Parameter]
        public Texture texture;
        [Parameter]
        public float timer       = 0;
        /// <summary>
        /// Number of wedges in the ring; each spans 2π divided by this value.
        /// </summary>
        [Parameter(Min = 0, Max = 50)]
        public int Facetten;
        [Parameter]
        public Parser Rotation = new Parser("t");
        [Parameter]
        public Parser alpha = new Parser("1");
        [Parameter]
        public Parser Zoom = new Parser("1");

        public Kaleido()
        {
            System.Diagnostics.Debug.WriteLine("kaleido constructor called");
        }

        ~Kaleido()
        {
            System.Diagnostics.Debug.WriteLine("deinit called");
        }

        public override object Draw()
        {
            // Variable 0 is set before Calculate so both expressions see the current timer.
            Rotation.SetVar(0, timer);
            alpha.SetVar(0, timer);
            
            Tao.OpenGl.Gl.glPushMatrix();
            Tao.OpenGl.Gl.glOrtho(1, -1, 1, -1, 100, -100);
            Tao.OpenGl.Gl.glLoadIdentity();

            texture.Bind();
            Tao.OpenGl.Gl.glActiveTextureARB(Tao.OpenGl.Gl.GL_TEXTURE0_ARB);
            Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_TEXTURE_2D);
            Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_BLEND);
            Tao.OpenGl.Gl.glBlendFunc(Tao.OpenGl.Gl.GL_SRC_ALPHA, Tao.OpenGl.Gl.GL_ONE_MINUS_SRC_ALPHA);

            float rot = Rotation.Calculate();
            Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_TRIANGLES);
            if (alpha != null)
            {
                Tao.OpenGl.Gl.glColor4d(1, 1, 1, alpha.Calculate());
            }
            else
                Tao.OpenGl.Gl.glColor4d(1, 1, 1, 0.9);
            // For example, Facetten = 6 gives an angle of about 1.047 radians, or six 60° wedges.
            float angle = (float)(2*Math.PI / (Facetten)); 
            float mirror = 1;
            // This local alpha is the wedge's start angle; inside the loop it hides the alpha
            // field.
            for (float alpha = 0; alpha < 2 * Math.PI; alpha += angle)
            {
                // The texture centre moves around the unit circle as rot changes and is the same
                // for every wedge.
                float cx = (float)Math.Cos(rot);
                float cy = (float)Math.Sin(rot);
                Tao.OpenGl.Gl.glTexCoord2d(cx, cy);
                Tao.OpenGl.Gl.glVertex2d(0, 0);

                // The outer texture points lie at ±angle from rot around that centre; mirror swaps
                // their order on alternate wedges.
                Tao.OpenGl.Gl.glTexCoord2d(Math.Cos(-angle * mirror+ rot)+cx, Math.Sin(-angle * mirror+ rot)+cy);
                // Outer vertices sit at radius 1.5.
                Tao.OpenGl.Gl.glVertex2d(Math.Cos(alpha) * 1.5,Math.Sin(alpha) * 1.5);

                Tao.OpenGl.Gl.glTexCoord2d(Math.Cos(angle * mirror + rot) + cx, Math.Sin(angle * mirror + rot) + cy);
                Tao.OpenGl.Gl.glVertex2d(Math.Cos(alpha + angle) * 1.5, Math.Sin(alpha + angle) * 1.5);
                mirror = mirror == 1 ? -1 : 1;

            }
            Tao.OpenGl.Gl.glEnd();
            
            Tao.OpenGl.Gl.glPopMatrix();
            Tao.OpenGl.Gl.glActiveTextureARB(Tao.OpenGl.Gl.GL_TEXTURE0_ARB);
            Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_TEXTURE_2D);
            return 0;
        }
    }
}
