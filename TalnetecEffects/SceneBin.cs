/*
 * Loads a binary-serialized Scene from the file at filename and caches it in Manager<Scene> under
 * that name, so other instances with the same filename reuse it. Draw resets the projection and
 * modelview matrices to identity, turns off depth testing, selects the named camera and draws the
 * scene at the timer value. Init must run before Draw, because scene stays null until then.
 */
using System;

using Talnetec.Glue;
using Talnetec.Glue.Mesh;

using Tao;
using Tao.OpenGl;

using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;

namespace Talnetec.Effects
{
    public class SceneBin : Effect   
    {
        [Parameter(Description = "filename of the serialized scene file to load")]
        public string filename;
        [Parameter(Description = "filename of the serialized scene file to load")]
        public string camera;

        [Parameter(Description = "interne tijdseenheid")]
        public float timer;

        private Scene scene;
        private DateTime start;

        public SceneBin()
        {
            scene = null;
        }
        public override void Init()
        {
            System.Diagnostics.Debug.WriteLine("bin serialised filename "+filename);
            // A cached scene skips reading the file entirely.
            scene = Manager<Scene>.ContainsKey(filename) ? Manager<Scene>.Get(filename) : null;
        
            if (scene == null)
            {
                 // Deserialize the scene from the file
                FileStream fs = new FileStream(filename, FileMode.Open);
                try
                {
                    BinaryFormatter formatter =
                       new BinaryFormatter();

                    // Deserialize the scene from the file and 
                    // assign the reference to the local variable.
                    scene = (Scene)formatter.Deserialize(fs);
                }
                catch (SerializationException e)
                {
                    System.Diagnostics.Debug.WriteLine("Failed to deserialize. Reason: " + e.Message);
                    // Rethrowing makes Init fail without caching anything for this filename.
                    throw;
                }
                finally
                {
                    fs.Close();
                }
            
                // Only newly read scenes are added, giving one cache entry per filename.
                Manager<Scene>.Add(filename, scene);
            }
            start = DateTime.Now;
        }

        public override object Draw()
        {

            // Both matrices start from identity regardless of what earlier effects left.
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();

            // Depth testing is not turned back on here, so later drawing inherits it disabled.
            Gl.glDisable(Gl.GL_DEPTH_TEST);
       
            scene.SelectCamera(camera);
            scene.Draw(timer);

            return null;
        }
    }

}
