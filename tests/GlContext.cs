using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using Talnetec.Glue;
using Talnetec.Main;
using Tao.OpenGl;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talnetec.Tests {
	/// <summary>
	/// The program's own start (Core.Init, Core.PostInit) in run/, on one thread that holds the GL
	/// context of its SDL window: every GL call of a test goes through Run.
	/// </summary>
	public sealed class GlContext {
		public static readonly string RunDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "run"));
		private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

		public GlContext() {
			Thread thread = new Thread(() => {
				foreach (Action action in work.GetConsumingEnumerable())
					action();
			});
			thread.IsBackground = true;
			thread.Start();
			Run(() => {
				Environment.CurrentDirectory = RunDir;
				Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
				Configuration.Load("configuration.xml");
				Core.Init();
				Core.PostInit();
			});
		}

		public void Run(Action action) {
			Exception error = null;
			using (ManualResetEventSlim done = new ManualResetEventSlim()) {
				work.Add(() => {
					try {
						action();
					} catch (Exception e) {
						error = e;
					}
					done.Set();
				});
				done.Wait();
			}
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
		}

		/// <summary>Loads a script the way KickStart does, into a manager of its own.</summary>
		public static EffectManager LoadScript(string directory, string xml) {
			string filename = Path.Combine(directory, "script.xml");
			File.WriteAllText(filename, xml);
			Script script = new Script();
			script.effectManager = new EffectManager();
			script.effectManager.LoadAllModules("effects");
			script.LoadXml(filename);
			return script.effectManager;
		}

		/// <summary>Draws one effect at a timer value the way EffectManager does, on a black screen.</summary>
		public static void DrawAt(Effect effect, float timer) {
			Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
			Gl.glPushAttrib(-1);
			effect.SetParam("timer", timer);
			effect.Draw();
			Gl.glPopAttrib();
		}

		/// <summary>The RGBA of one pixel of the drawn picture, y counted from the bottom.</summary>
		public static byte[] Pixel(int x, int y) {
			byte[] rgba = new byte[4];
			Gl.glReadPixels(x, y, 1, 1, Gl.GL_RGBA, Gl.GL_UNSIGNED_BYTE, rgba);
			return rgba;
		}

		public static bool IsBlack(byte[] rgba) {
			return rgba[0] < 10 && rgba[1] < 10 && rgba[2] < 10;
		}

		public static string NewDirectory() {
			string directory = Path.Combine(Path.GetTempPath(), "talnetec-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(directory);
			File.Copy(Path.Combine(RunDir, "data", "checker.ppm"), Path.Combine(directory, "checker.ppm"));
			return directory + "/";
		}
	}

	[CollectionDefinition("gl")]
	public class GlCollection : ICollectionFixture<GlContext> {
	}
}
