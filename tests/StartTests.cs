/*
 * Starts Talnetec.Main.exe under mono as a separate process in run/. It checks the exit code, the
 * run time, the printed output, and what the process saves to configuration.xml. Run begins
 * reading standard output and error as soon as the process starts. Wait kills a process that
 * outlives its limit, then throws with everything it printed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;

namespace Talnetec.Tests {
	/// <summary>The program started from run/ the README's way (DISPLAY and SDL_AUDIODRIVER come from the test run).</summary>
	public class StartTests {
		private sealed class Run {
			public Process Process;
			public string Output;
			public Stopwatch Time = Stopwatch.StartNew();
			private Task<string> output, error;

			public Run(string arguments) {
				ProcessStartInfo start = new ProcessStartInfo("mono", "Talnetec.Main.exe " + arguments);
				start.WorkingDirectory = GlContext.RunDir;
				start.UseShellExecute = false;
				start.RedirectStandardOutput = true;
				start.RedirectStandardError = true;
				Process = Process.Start(start);
				// Both streams are read from the start so that a full pipe cannot hold the process
				// up.
				output = Process.StandardOutput.ReadToEndAsync();
				error = Process.StandardError.ReadToEndAsync();
			}

			public int Wait(int seconds) {
				bool exited = Process.WaitForExit(seconds * 1000);
				if (!exited)
					Process.Kill();
				// Read after exit or kill; the error text follows the output rather than being
				// interleaved with it.
				Output = output.Result + error.Result;
				if (!exited)
					throw new TimeoutException("still running after " + seconds + " s:\n" + Output);
				return Process.ExitCode;
			}
		}

		[Fact]
		public void DemoPlaysTheWholeShippedScriptAndEndsWithTheMusic() {
			Run run = new Run("");
			Assert.True(run.Wait(90) == 0, run.Output);
			// demo.ogg lasts 16 seconds
			Assert.True(run.Time.Elapsed > TimeSpan.FromSeconds(16), run.Time.Elapsed.ToString());
			// The first "line written: N" gives the count that configuration.xml must then hold.
			int lines = int.Parse(Regex.Match(run.Output, @"line written: (\d+)").Groups[1].Value);
			Assert.True(lines > 100);
			XmlDocument configuration = new XmlDocument();
			configuration.Load(Path.Combine(GlContext.RunDir, "configuration.xml"));
			Assert.Equal(lines.ToString(), configuration.SelectSingleNode("//indicator/linesPrinted/@count").Value);
		}

		[Fact]
		public void EscapeEndsPlaybackEarly() {
			Run run = new Run("");
			// the window is titled with the play time once the demo plays
			Process xdotool = Process.Start("xdotool", "search --sync --all --pid " + run.Process.Id + " --name 00:00 key Escape");
			xdotool.WaitForExit(60000);
			Assert.Equal(0, run.Wait(30));
			// Under 15 s, short of the 16 s the whole music lasts.
			Assert.True(run.Time.Elapsed < TimeSpan.FromSeconds(15), run.Time.Elapsed.ToString());
			Assert.Contains("line written", run.Output);
		}

		[Fact]
		public void DataOptionPlaysThatFoldersScript() {
			string directory = GlContext.NewDirectory();
			File.WriteAllText(directory + "script.xml",
				"<script><textures><texture name=\"other\"><filename>checker.ppm</filename></texture></textures>" +
				"<effects><effect type=\"Layer\" name=\"the other folder\" start=\"0\" stop=\"2\">" +
				"<parameter name=\"texture\" type=\"texture\" value=\"other\" /></effect></effects></script>");
			// Makes a 2 s stereo 44.1 kHz tone as the folder's own demo.ogg.
			Process.Start("sox", "-n -r 44100 -c 2 " + directory + "demo.ogg synth 2 sine 440").WaitForExit();
			// the folder's synchronizer.xml is the one read
			File.WriteAllText(directory + "synchronizer.xml", "<Synchronizer><Channel id=\"1\" label=\"beat\" type=\"Wobble\" /></Synchronizer>");
			Run broken = new Run("-d " + directory);
			// An unknown channel type makes the start fail and name it.
			Assert.NotEqual(0, broken.Wait(60));
			Assert.Contains("Wobble", broken.Output);
			File.WriteAllText(directory + "synchronizer.xml", "<Synchronizer />");

			Run run = new Run("-f false -d " + directory);
			Assert.True(run.Wait(60) == 0, run.Output);
			Assert.Contains("loading effect :the other folder", run.Output);
			// The folder's effect loads and run/'s background effect does not.
			Assert.DoesNotContain("loading effect :background", run.Output);
		}

		[Fact]
		public void UnknownOptionStopsWithItsMessage() {
			Run run = new Run("--loud");
			// The exit code is nonzero and the output names the option.
			Assert.NotEqual(0, run.Wait(60));
			Assert.Contains("unknown command line option :--loud", run.Output);
		}
	}
}
