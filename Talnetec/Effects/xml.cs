/*
 * Loads a scene file at most once for each root-plus-file path through the shared scene manager,
 * then draws it every frame through a named camera at the effect's timer. Init must run before
 * Draw, because Draw uses the scene that Init assigns.
 */
using System;

using Tao.OpenGl;

using Talnetec.Mesh.Loader;


namespace Talnetec.Effects
{
	public class xml : Glue.Effect
	{
		public float timer;
		public string camera = "Camera01";
		public Glue.Parser shake = new Glue.Parser("0");
		public string filename;
		public string rootDirectory;
		private Glue.Mesh.Scene scene;
		private DateTime start;

		public xml () 
		{
			this.scene = null;
		}

		public override void Init()
		{
			string manager_name = rootDirectory+filename;		
			Console.WriteLine ( "xml filename "+manager_name);
			Loader_xml loader = new Loader_xml ();
			loader.DataDir = rootDirectory;

			// On a cache hit the scene built earlier is reused, and the load and the start stamp
			// are skipped.
			if ( Glue.Manager<Glue.Mesh.Scene>.ContainsKey(manager_name) )
			{
				scene = Glue.Manager<Glue.Mesh.Scene>.Get ( manager_name );
				return;
			}
			start = DateTime.Now;
			scene = loader.Load( filename );

			Glue.Manager<Glue.Mesh.Scene>.Add( manager_name, scene);
			scene.DestroyInternalDataKeepDisplayList();
			Glue.Manager<Glue.Mesh.Scene>.Set( filename, scene);
		}

		public override Object Draw()
		{
			// Both matrices start from identity, then Scene.Draw pushes its own projection and
			// view and pops them again.
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glLoadIdentity();
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glLoadIdentity();

			this.shake.SetVar(0,this.timer);
			scene.SelectCamera( camera );
		  // Scene.Draw reads timer as the 0..1 fraction of the whole animation.
		  scene.Draw( timer );
			Gl.glDisable ( Gl.GL_FOG );
			return null;
		}

	}
}
