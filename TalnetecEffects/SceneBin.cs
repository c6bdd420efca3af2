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

        private Scene mesh3d;
        private DateTime start;

        public SceneBin()
        {
            mesh3d = null;
        }
        public override void Init()
        {
            string serialId = filename;
            System.Diagnostics.Debug.WriteLine("bin serialised filename "+serialId);
            mesh3d = Manager<Scene>.ContainsKey(serialId) ? Manager<Scene>.Get(serialId) : null;
        
            if (mesh3d == null)
            {
                 // Deserialize the scene from the file
                FileStream fs = new FileStream(filename, FileMode.Open);
                try
                {
                    BinaryFormatter formatter =
                       new BinaryFormatter();

                    // Deserialize the scene from the file and 
                    // assign the reference to the local variable.
                    mesh3d = (Scene)formatter.Deserialize(fs);
                }
                catch (SerializationException e)
                {
                    System.Diagnostics.Debug.WriteLine("Failed to deserialize. Reason: " + e.Message);
                    throw;
                }
                finally
                {
                    fs.Close();
                }
            
                Manager<Scene>.Add(serialId, mesh3d);
            }
            start = DateTime.Now;
        }

        public override object Draw()
        {

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();

            Gl.glDisable(Gl.GL_DEPTH_TEST);
       
            mesh3d.SelectCamera(camera);
            mesh3d.Draw(timer);

            return null;
        }
    }

}
