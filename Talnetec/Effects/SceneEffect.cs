/*
 * Loads a scene file once per path through SaxLoader, keeps it in the shared Manager, and on each
 * frame resets the GL matrices and draws the scene through the named camera at the current timer
 * value.
 */
using System;
using Talnetec.Glue;
using Talnetec.Glue.Mesh;
using Talnetec.Mesh.Loader;

namespace Talnetec.Effects
{
    public class SceneEffect : Effect
    {
        public float timer;
        public string filename;
        public string rootDirectory;

        public string camera = "Camera01";
        private Glue.Mesh.Scene scene;

        private System.DateTime start;

        public Glue.Parser shake = new Glue.Parser("0");

        public SceneEffect()
        {
            scene = null;
        }

        public override void Init()
        {
            // This is the path SaxLoader opens, because DataDir is set to rootDirectory and Load
            // prepends it to filename.
            string managerName = rootDirectory + filename;
            Console.WriteLine("xml filename " + managerName);
            SaxLoader loader = new SaxLoader();
            loader.DataDir = rootDirectory;

            // A scene already registered under the full path is reused, so effects that name the
            // same file share one parsed scene.
            if (Glue.Manager<Glue.Mesh.Scene>.ContainsKey(managerName))
            {
                scene = Talnetec.Glue.Manager<Glue.Mesh.Scene>.Get(managerName);
            }
            else
            {
                start = DateTime.Now;
                scene = loader.Load(filename);
                Talnetec.Glue.Manager<Glue.Mesh.Scene>.Add(managerName, scene);
                scene.DestroyInternalDataKeepDisplayList();
                Talnetec.Glue.Manager<Glue.Mesh.Scene>.Set(filename, scene);
            }

        }

        public override object Draw()
        {
            // Both matrix stacks start from identity on every frame, so transforms left by earlier
            // effects do not reach this draw.
            Tao.OpenGl.Gl.glMatrixMode(Tao.OpenGl.Gl.GL_PROJECTION);
            Tao.OpenGl.Gl.glLoadIdentity();

            Tao.OpenGl.Gl.glMatrixMode(Tao.OpenGl.Gl.GL_MODELVIEW);
            Tao.OpenGl.Gl.glLoadIdentity();

            shake.SetVar(0, timer);

            scene.SelectCamera(camera);
            scene.Draw(timer);

            Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_FOG);

            return null;
        }
    }
}
