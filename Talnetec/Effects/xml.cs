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
		private Glue.Mesh.Scene mesh3d;
		private DateTime start;

		public xml () 
		{
			this.mesh3d = null;
		}

		public override void Init()
		{
			string manager_name = rootDirectory+filename;		
			Console.WriteLine ( "xml filename "+manager_name);
			Loader_xml loader = new Loader_xml ();
			loader.DataDir = rootDirectory;

			bool found = Glue.Manager<Glue.Mesh.Scene>.ContainsKey(manager_name);
			if ( found )
			{
				mesh3d = Glue.Manager<Glue.Mesh.Scene>.Get ( manager_name );
				return;
			}
			start = DateTime.Now;
			mesh3d = loader.Load( filename );

			Glue.Manager<Glue.Mesh.Scene>.Add( manager_name, mesh3d);
			mesh3d.DestroyInternalDataKeepDisplayList();
			Glue.Manager<Glue.Mesh.Scene>.Set( filename, mesh3d);
		}

		public override Object Draw()
		{
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glLoadIdentity();
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glLoadIdentity();

			this.shake.SetVar(0,this.timer);
			mesh3d.SelectCamera( camera );
		  mesh3d.Draw( timer );
			Gl.glDisable ( Gl.GL_FOG );
			return null;
		}

	}
}
