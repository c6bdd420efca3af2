/*
 * Checks that lines written through Logging.Console reach the static GeneralWroteEvent listeners
 * as formatted text. It also checks that KickStart.DrawLoadingScreen, subscribed there, moves
 * Progress by one per line.
 */
using System.Collections.Generic;
using Talnetec.Glue;
using Talnetec.Glue.Logging;
using Talnetec.Main;
using Xunit;
using Console = Talnetec.Glue.Logging.Console;

namespace Talnetec.Tests {
	[Collection("gl")]
	public class LoggingTests {
		private readonly GlContext gl;

		public LoggingTests(GlContext gl) {
			this.gl = gl;
		}

		[Fact]
		public void EachLineReachesTheListenersWithTheLoggersNameAndWarningsMarked() {
			List<string> lines = new List<string>();
			Console.WroteEventHandler listener = (sender, e) => lines.Add(e.wrote);
			// Written before subscribing, so it must not show up in lines.
			new Console("quiet").WriteLine("nobody listens yet");
			Console.GeneralWroteEvent += listener;
			try {
				new Console("loader").Write("one");
				new Console().WriteLine("two");
				new Console("loader").Warning("three");
			} finally {
				// The event is static; removing the listener in finally keeps it out of later
				// tests.
				Console.GeneralWroteEvent -= listener;
			}
			Assert.Equal(new[] { "loader: one", "two", "loader: WARNING: three" }, lines);
		}

		[Fact]
		public void LinesWrittenWhileLoadingAdvanceTheLoadingBar() {
			// Runs on the GL thread because the loading screen draws.
			gl.Run(() => {
				TextureManager.DirectoryPrefix = "data/";
				// Both textures are set so that the drawing handler has something to draw.
				KickStart.Background = KickStart.Spinner = TextureManager.LoadTexture("loading-bar", Configuration.LoadingImage);
				float before = KickStart.Progress;
				Console.WroteEventHandler bar = new Console.WroteEventHandler(KickStart.DrawLoadingScreen);
				Console.GeneralWroteEvent += bar;
				try {
					new Console().WriteLine("loading one");
					new Console().WriteLine("loading two");
				} finally {
					Console.GeneralWroteEvent -= bar;
				}
				Assert.Equal(before + 2, KickStart.Progress);
			});
		}
	}
}
