using System;
using Talnetec.Glue;
using Talnetec.Video;
using Talnetec.Glue.Logging;

namespace Talnetec.Main
{
	/// <summary>
	/// Core of the system which controls the others
	/// </summary>
	public sealed class Core
	{
		//--------------------------------------------------------------
		public static Video.Video Video;
		public static EffectManager EffectManager;
		public static Music Music;
		
		
		/// <summary>
		/// Constructor
		/// </summary>
		private Core()
		{
		}

		//--------------------------------------------------------------
		static void printToConsole(Object sender, WroteEventArgs e){
			if(e!=null)System.Console.WriteLine(e.wrote);
		}
		//--------------------------------------------------------------
		/// <summary> Inits the Core and all its subsystems </summary>
		public static void Init()
		{
			Video = Talnetec.Video.Video.GetVideo();
			Video.Width = Configuration.Width;
			Video.Height = Configuration.Height;
			Video.FullScreen = Configuration.FullScreen;
			Video.Title = Configuration.Title;
			Video.Resize();// NOTE: this is a bit odd, we probably want to add a threshold somewhere in case we load the data in a seperate thread
			Video.ResizeEvent+=new Video.Video.ResizeEventHandler(Configuration.ResizeEventHandler);

			EffectManager = new EffectManager();
			
			EffectManager.LoadAllModules("effects");

			// NOTE: dirty as hell
			Talnetec.Glue.Logging.Console.GeneralWroteEvent += new Talnetec.Glue.Logging.Console.WroteEventHandler(printToConsole);
		}
		public static void PostInit(){
			// after the command line, so that synchronizer.xml comes from its data directory
			Music = new Music();
			Video.Init();
			
		}
	}
}
