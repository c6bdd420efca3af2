/*
 * Writes a minimal configuration to a temp file and checks what Configuration.Load reads from it.
 * It also checks that UpdateLinesPrinted changes the count that a later Load sees.
 */
using System;
using System.IO;
using Talnetec.Glue;
using Xunit;

namespace Talnetec.Tests {
	public class ConfigurationTests {
		/// <summary>
		/// {0} takes an optional extra section through string.Format.
		/// </summary>
		private const string Minimal = "<configuration><video><width>320</width><height>200</height></video>" +
			"<audio><volume>64</volume></audio><datadir default=\"demo/\" /><launcher file=\"\" />{0}</configuration>";

		[Fact]
		public void LoadReadsTheSectionsAndTheStartWritesTheLinesPrintedBack() {
			string file = Path.GetTempFileName();
			File.WriteAllText(file, string.Format(Minimal, "<indicator><linesPrinted count=\"5\" /></indicator>"));
			Configuration.Load(file);
			Assert.Equal(320, Configuration.Width);
			Assert.Equal(64, Configuration.Volume);
			Assert.Equal("demo/", TextureManager.DirectoryPrefix);
			Assert.Equal(5f, Configuration.Progresscount);

			Configuration.UpdateLinesPrinted(file, 42);
			Configuration.Load(file);
			Assert.Equal(42f, Configuration.Progresscount);

			// Without an indicator section, the count is 1000 and the colour's alpha is 0.5.
			File.WriteAllText(file, string.Format(Minimal, ""));
			Configuration.Load(file);
			Assert.Equal(1000f, Configuration.Progresscount);
			Assert.Equal(0.5f, Configuration.IndicatorColor[3]);
			// Configuration is static; loading run/'s own file again leaves it as the other tests
			// expect.
			Configuration.Load(Path.Combine(GlContext.RunDir, "configuration.xml"));
		}

		[Fact]
		public void UnknownVideoSettingStopsTheLoadNamingIt() {
			string file = Path.GetTempFileName();
			// Puts an unknown depth setting ahead of width in the video section.
			File.WriteAllText(file, string.Format(Minimal, "").Replace("<width>", "<depth>24</depth><width>"));
			Exception e = Assert.ThrowsAny<Exception>(() => Configuration.Load(file));
			Assert.Contains("depth", e.Message);
			Configuration.Load(Path.Combine(GlContext.RunDir, "configuration.xml"));
		}
	}
}
