/*
 * Program entry point. It loads configuration.xml and a launcher assembly that applies further
 * settings, initialises Core, reads command-line options and calls PostInit. It then loads the
 * script behind a loading screen and runs the render loop until the window quits or the music
 * ends. The loading screen is driven by log output: DrawLoadingScreen listens to the logging
 * console's write event. Each line written while the script loads adds one to Progress and, at
 * most about every 0.06 s, redraws the background and a progress bar. The final line count is
 * passed to Configuration.UpdateLinesPrinted. Escape exits only while loading; the seek keys are
 * attached once the music has started.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Threading;

using Tao.OpenGl;
using Tao.Sdl;

using Talnetec.Video;
using Talnetec.Glue;
using Talnetec.Glue.Logging;
using Console = System.Console;

namespace Talnetec.Main
{
	// ----------------------------------
	// ------ LOADING STUFFZ HERE = ------
	// ----------------------------------
	public sealed class KickStart
	{
		public static Texture Background;
		public static Texture Spinner;
		public static bool loadingFinished = false;
		public static DateTime lastDrawn = DateTime.Now;
		/// <summary>
		/// Counts log lines since the loading screen was attached; the bar is full when this
		/// reaches Configuration.Progresscount.
		/// </summary>
		public static float Progress = 0f;
		
		public static void DrawLoadingScreen(object sender, WroteEventArgs e){
			// drawing background
			if(DateTime.Now - lastDrawn > TimeSpan.FromSeconds(0.06)){
				lastDrawn = DateTime.Now;
				Shader.UnBind();

				Gl.glPushAttrib(Gl.GL_ALL_ATTRIB_BITS);
				Gl.glPushMatrix();
				// Maps 0..1 onto the view so the background and the Indicator coordinates are
				// fractions of the screen; the matrix push and pop undo it.
				Gl.glOrtho( 0, 1, 0, 1, 0, 1 );

					Background.Bind();
					Gl.glEnable(Gl.GL_TEXTURE_2D);
					Gl.glBegin(Gl.GL_QUADS);
						// Texture t runs from 1 at the bottom to 0 at the top, so the image's
						// first row appears at the top.
						Gl.glTexCoord2d(0.0, 1.0); Gl.glVertex2f( 0f, 0f);
						Gl.glTexCoord2d(1.0, 1.0); Gl.glVertex2f( 1f, 0f);
						Gl.glTexCoord2d(1.0, 0.0); Gl.glVertex2f( 1f, 1f);
						Gl.glTexCoord2d(0.0, 0.0); Gl.glVertex2f( 0f, 1f);
					Gl.glEnd();

					Spinner.Bind();
					// With texturing off the bar is a flat IndicatorColor rectangle, blended by
					// that colour's alpha.
					Gl.glDisable(Gl.GL_TEXTURE_2D);

					Gl.glEnable(Gl.GL_BLEND);
					Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

					Gl.glBegin(Gl.GL_QUADS);
						// Bar end: IndicatorLeft 0.1, IndicatorRight 0.9, Progress 50 and
						// Progresscount 100 give 0.1 + 0.8 × 0.5 = 0.5. A Progress above the count
						// draws past IndicatorRight.
						float right = Configuration.IndicatorLeft + (Configuration.IndicatorRight-Configuration.IndicatorLeft)*(Progress/Configuration.Progresscount);
						Gl.glColor4fv(Configuration.IndicatorColor);
						Gl.glTexCoord2d(0.0, 0.0); Gl.glVertex2f( Configuration.IndicatorLeft, Configuration.IndicatorTop);
						Gl.glTexCoord2d(1.0, 0.0); Gl.glVertex2f( right,  Configuration.IndicatorTop);
						Gl.glTexCoord2d(1.0, 1.0); Gl.glVertex2f( right,  Configuration.IndicatorBottom);
						Gl.glTexCoord2d(0.0, 1.0); Gl.glVertex2f( Configuration.IndicatorLeft, Configuration.IndicatorBottom);
					Gl.glEnd();
				Gl.glPopMatrix();

				Core.Video.Display();
				Gl.glPopAttrib();
			}
			Progress+=1f;
		}

		private static void die(Object sender, KeyBoard.KeyEventArgs e){
			switch(e.Key){
				case  (char)Sdl.SDLK_ESCAPE:
					System.Environment.Exit(666);
					break;
				default:
					break;
			}
		}
		/// <summary>
		/// Adjusts music time through Music.Seek: 'a' and 'z' pass +1 and +10, which move playback
		/// back; 's' and 'x' pass −1 and −10, which move it forward.
		/// </summary>
		private static void seek(Object sender, KeyBoard.KeyEventArgs e){
			switch(e.Key){
				case  'a':
					Core.Music.Seek(1);
					break;
				case 's':
					Core.Music.Seek(-1);
					break;
				case 'z':
					Core.Music.Seek(10);
					break;
				case 'x':
					Core.Music.Seek(-10);
					break;
				default:
					Debug.WriteLine("unhandled key pressed:"+e.Key);
					break;
			}
		}
		
		public static void GetConfig(string filename){
			// Every DLL in the launchers directory is tried, unless a non-empty file name narrows
			// the list to that one file.
			string path = "launchers"+Path.DirectorySeparatorChar;
			string[] files = Directory.GetFiles(path, "*.dll");

			if(filename != "")
				files = new string[]{filename};

			foreach(string file in files){
				Console.WriteLine("attempting to load:"+file);
				Assembly ass;
				try {
					ass = Assembly.LoadFrom(file);
				}
				catch(Exception e){
					Console.WriteLine("dll not found : "+file);
					throw e;
				}

				Type[] types = ass.GetTypes();
				IConfigurationProvider iface = null;

				foreach(Type t in types) {
					// If several types implement the interface, the last one found is the one
					// used.
					if(t.GetInterface("Talnetec.Glue.IConfigurationProvider") != null){
						iface = (IConfigurationProvider)Activator.CreateInstance(t);
					}
				}
				// In release builds the assert is skipped, and a DLL without a provider throws
				// NullReferenceException on the next line.
				Debug.Assert(iface != null, "dll from launcher dis does not contain a launcher thingy "+file);
				iface.SetConfiguration();
	
			}
		}
		[STAThread]
		public static void Main(string[] arguments)
		{
			Debug.WriteLine("setting culture to neutral, fuck billy with his locales...");
			// Invariant culture makes float parsing, such as the effect start and stop times in
			// Script, use '.' as the decimal point on any system locale.
			Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

			// ------ Load global config -----
			Configuration.Load("configuration.xml");
			// The launcher runs before Core.Init because Init reads the window size, title and
			// fullscreen flag from Configuration.
			GetConfig(Configuration.Launcher);

			// ------ STARTING SYSTEM INIT ----			
			Core.Init();

			// ----- Getting command line option -----
			for (int ix = 0; ix < arguments.Length; ++ix){
				// Both options consume the next argument: "-f true" sets fullscreen, and any other
				// value clears it. A missing value throws IndexOutOfRangeException; an unknown
				// option throws.
				switch(arguments[ix]){
					case "-f":
					case "--fullscreen":
						Core.Video.FullScreen = (arguments[ix+1]=="true");
						++ix;
						break;

					case "-d":
					case "--data":
						Configuration.DataDir = arguments[ix+1];
						++ix;
						break;

					default:
						throw new Exception("unknown command line option :"+arguments[ix]);
				}
			}
			// PostInit below should be called after command lines have been loaded.
			Core.PostInit();
			
			// ---- Init loading stuffz -------
			Background = TextureManager.LoadTexture("loadingScreen", Configuration.LoadingImage);
			Spinner = TextureManager.LoadTexture("loadingScreen", "data/loadingSpinner.png");
			
			// Attached before the script loads so its log lines drive the loading screen.
			Talnetec.Glue.Logging.Console.GeneralWroteEvent += new Talnetec.Glue.Logging.Console.WroteEventHandler(DrawLoadingScreen);
			KeyBoard.KeyDown += new KeyBoard.KeyEventHandler(die);

			// ------ LOAD SCRIPT ----
			Script script = new Script();
			script.effectManager = Core.EffectManager;
			script.LoadXml(Configuration.DataDir+"/script.xml");
			
			// DataDir is joined directly to file names here and in Script, so it needs a trailing
			// separator.
			Core.Music.Play(Configuration.DataDir+"demo.ogg");
			// Detached once the music plays, so later log lines no longer redraw the loading
			// screen.
			Talnetec.Glue.Logging.Console.GeneralWroteEvent -= new Talnetec.Glue.Logging.Console.WroteEventHandler(DrawLoadingScreen);
			KeyBoard.KeyDown += new KeyBoard.KeyEventHandler(seek);

			// ------- Load stuffzz ends -------
			Configuration.UpdateLinesPrinted("configuration.xml", (int)Progress);
			Console.WriteLine("line written: "+Progress);

			KeyBoard.KeyDown -= new KeyBoard.KeyEventHandler(die);
			// ------- DRAW STUFFS ----------"
			while(!Core.Video.Quit && !Core.Music.FinishedPlaying){
				Core.Music.UpdateSamples();
				Core.EffectManager.Draw(Core.Music.Pos);
				Core.Video.Display();
			}
			// ------------------------------

			Core.Music.Stop();
			
			// Textures are freed only after the music has stopped and the loop has ended.
			TextureManager.DestroyAllTextures();

			KeyBoard.KeyDown -= new KeyBoard.KeyEventHandler(die);
		}
	}
}
