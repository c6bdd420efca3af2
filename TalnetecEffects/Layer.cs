/*
 * Draws one textured quad as a layer, placed by expressions that all read the same timer value.
 * Draw first feeds timer into every Parser, then builds a transform from the identity, picks a
 * blend mode and fetches texture offsets. It binds Material if there is one and the texture
 * otherwise, then emits the quad. The previous matrix is restored afterwards.
 */
using System;
using Talnetec.Glue;
using Tao.OpenGl;

namespace Talnetec.Effects
{
    public class Layer : Effect
    {
        [Parameter]
        public Texture texture;

        [Parameter]
        public float timer;

        /// <summary>
        /// Each Parser holds an expression. Its string is the default, and Draw sets its variable 0
        /// to timer before evaluating it.
        /// </summary>
        [Parameter]
        public Parser width = new Parser("1");

        [Parameter]
        public Parser height = new Parser("1");

        [Parameter]
        public Parser x = new Parser("0");

        [Parameter]
        public Parser y = new Parser("0");

        [Parameter]
        public Parser u = new Parser("0");

        [Parameter]
        public Parser v = new Parser("0");

        [Parameter]
        public Parser rotateX = new Parser("0");

        [Parameter]
        public Parser rotateY = new Parser("0");

        [Parameter]
        public Parser rotateZ = new Parser("0");

        [Parameter]
        public Parser uScale = new Parser("1");

        [Parameter]
        public Parser vScale = new Parser("1");

        /// <summary>
        /// Draw throws for any value other than these three.
        /// </summary>
        [Parameter(Strings = new[] { "blend", "add", "mul"})]
        public string type = "blend";

        [Parameter]
        public Parser alpha = new Parser("0.9");

        public Layer()
        {
            System.Console.WriteLine("Layer constructor called");
        }

        ~Layer()
        {
            System.Console.WriteLine("deinit called");
        }

        public override object Draw()
        {
            // set the vars in the parser
            width.SetVar(0, timer);
            height.SetVar(0, timer);
            x.SetVar(0, timer);
            y.SetVar(0, timer);
            u.SetVar(0, timer);
            v.SetVar(0, timer);
            uScale.SetVar(0, timer);
            vScale.SetVar(0, timer);
            alpha.SetVar(0, timer);
            rotateX.SetVar(0, timer);
            rotateY.SetVar(0, timer);
            rotateZ.SetVar(0, timer);

            // remove old stuff
            Gl.glPushMatrix();
            // The identity replaces the current matrix, so only this layer's own parameters place
            // it. The push lets glPopMatrix restore the caller's matrix.
            Gl.glLoadIdentity();

            // move the drawing
            Gl.glRotated(rotateX.Calculate(), 1, 0, 0);
            Gl.glRotated(rotateY.Calculate(), 0, 1, 0);
            Gl.glRotated(rotateZ.Calculate(), 0, 0, 1);

            // These calls act on vertices in reverse order: scale, then translate, then rotate
            // about the origin. With width 0.5 and x 1, corner (1,1) becomes (0.5,1), then
            // (1.5,1).
            Gl.glTranslated(x.Calculate(), y.Calculate(), 0);
            Gl.glScaled(width.Calculate(), height.Calculate(), 1);

            // blend layers together
            Gl.glEnable(Gl.GL_BLEND);
            switch (type)
            {
                case "add":
                    // Adds the source scaled by its alpha to what is already drawn.
                    Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE);
                    break;
                case "mul":
                    // Multiplies the existing colour by the source colour, so alpha has no effect
                    // in this mode.
                    Gl.glBlendFunc(Gl.GL_ZERO, Gl.GL_SRC_COLOR);
                    break;
                case "blend":
                    Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                    break;
                default:
                    throw new Exception("niet ondersteund type: " + type);
            }

            // setup texture sizes
            if (alpha != null)
                Gl.glColor4d(1, 1, 1, alpha.Calculate());
            else
                Gl.glColor4d(1, 1, 1, 0.9);

            double _u = u.Calculate();
            double _v = v.Calculate();

            double scalex = uScale.Calculate();
            double scaley = vScale.Calculate();

            // Material takes precedence; without it, texture must be set.
            if (Material != null)
                Material.Bind();
            else
                texture.Bind();

            // draw the stuff
            Gl.glEnable(Gl.GL_TEXTURE_2D);
            Gl.glBegin(Gl.GL_QUADS);

                // Texture coordinates run from (u,v) to (u+uScale, v+vScale). With u 0.5 and
                // uScale 2, s goes from 0.5 to 2.5.
                Gl.glTexCoord2d(_u, _v);
                Gl.glVertex2d(-1, 1);

                Gl.glTexCoord2d(scalex + _u, _v);
                Gl.glVertex2d(1, 1);

                Gl.glTexCoord2d(scalex + _u, scaley + _v);
                Gl.glVertex2d(1, -1);

                Gl.glTexCoord2d(_u, scaley + _v);
                Gl.glVertex2d(-1, -1);

            Gl.glEnd();
            Gl.glPopMatrix();

            // Only Material is unbound here.
            if (Material != null)
                Material.UnBind();

            return 0;
        }
    }
}
