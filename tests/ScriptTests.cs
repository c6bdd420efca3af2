/*
 * Loads scripts through GlContext.LoadScript on the GL thread, draws them, and checks single
 * pixels or load errors. Each test makes a temp folder holding a copy of checker.ppm and sets
 * Configuration.DataDir to it before writing its own files there. The cases cover a render target
 * drawn by one effect and shown by an included one, and an alpha read from an event channel. They
 * also cover three Blend types on two one-pixel greys, the Timer effect's seconds, and scripts
 * that fail to load.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using Talnetec.Glue;
using Talnetec.Main;
using Xunit;

namespace Talnetec.Tests {
	/// <summary>Scripts loaded and drawn the way KickStart and EffectManager do it.</summary>
	[Collection("gl")]
	public class ScriptTests {
		private readonly GlContext gl;

		public ScriptTests(GlContext gl) {
			this.gl = gl;
		}

		[Fact]
		public void EffectDrawnIntoARenderTargetIsSeenThroughALaterEffect() {
			gl.Run(() => {
				string directory = GlContext.NewDirectory();
				Configuration.DataDir = directory;
				// The included Layer shows rt-target at width 0.5, so the middle of the screen
				// shows it while x = 20 stays black.
				File.WriteAllText(directory + "included.xml",
					"<script><effects><effect type=\"Layer\" name=\"target on screen\" start=\"0\" stop=\"10\">" +
					"<parameter name=\"texture\" type=\"texture\" value=\"rt-target\" />" +
					"<parameter name=\"width\" type=\"function\" value=\"0.5\" />" +
					"</effect></effects></script>");
				// rt-target has only a size and no file; the first Layer draws rt-checker into it
				// through its rendertarget element.
				EffectManager effects = GlContext.LoadScript(directory,
					"<script><shaders><!-- none here --></shaders><textures><!-- the picture, then the target -->" +
					"<texture name=\"rt-checker\"><filename>checker.ppm</filename><!-- clamped --><clamp /></texture>" +
					"<texture name=\"rt-target\"><size width=\"64\" height=\"64\" /></texture>" +
					"</textures><effects><effect type=\"Layer\" name=\"into target\" start=\"0\" stop=\"10\">" +
					"<rendertarget texture=\"rt-target\" />" +
					"<parameter name=\"texture\" type=\"texture\" value=\"rt-checker\" />" +
					"</effect></effects><include><filename>included.xml</filename></include></script>");

				// One second lies inside both effects' 0 to 10 span, so both draw.
				effects.Draw(TimeSpan.FromSeconds(1));

				// the checker's orange and blue, not the white of a texture that holds no picture
				byte[] middle = GlContext.Pixel(320, 240);
				// Orange and blue differ by far more than 20 between red and blue; white would
				// not.
				Assert.True(Math.Abs(middle[0] - middle[2]) > 20, "middle " + string.Join(",", middle));
				Assert.True(GlContext.IsBlack(GlContext.Pixel(20, 240)));
			});
		}

		[Fact]
		public void FunctionParameterReadingAnEventChannelFollowsIt() {
			gl.Run(() => {
				string directory = GlContext.NewDirectory();
				Configuration.DataDir = directory;
				EffectManager effects = GlContext.LoadScript(directory,
					"<script><textures><texture name=\"channel-checker\"><filename>checker.ppm</filename></texture></textures>" +
					"<effects><effect type=\"Layer\" name=\"by channel\" start=\"0\" stop=\"10\">" +
					"<parameter name=\"texture\" type=\"texture\" value=\"channel-checker\" />" +
					"<parameter name=\"alpha\" type=\"function\" value=\"e(7)\" />" +
					"</effect></effects></script>");

				// Parser.EventChannels is static and is read by e(7) at each draw: alpha 0 leaves
				// black, and alpha 1 shows the checker.
				Parser.EventChannels[7] = 0f;
				GlContext.DrawAt(effects.Effects[0], 0);
				Assert.True(GlContext.IsBlack(GlContext.Pixel(320, 240)));
				Parser.EventChannels[7] = 1f;
				GlContext.DrawAt(effects.Effects[0], 0);
				Assert.False(GlContext.IsBlack(GlContext.Pixel(320, 240)));
			});
		}

		/// <summary>Blend of a dark grey (64) under a light grey (191), at full opacity.</summary>
		[Theory]
		[InlineData("Dissolve", 191)]
		[InlineData("Overlay", 96)]
		[InlineData("SoftLight", 88)]
		public void BlendMixesTheTwoTexturesByItsType(string type, int grey) {
			gl.Run(() => {
				string directory = GlContext.NewDirectory();
				Configuration.DataDir = directory;
				// One-pixel plain-text PPM images, grey 64 and grey 191.
				File.WriteAllText(directory + "dark.ppm", "P3\n1 1\n255\n64 64 64\n");
				File.WriteAllText(directory + "light.ppm", "P3\n1 1\n255\n191 191 191\n");
				EffectManager effects = GlContext.LoadScript(directory,
					"<script><textures><texture name=\"dark " + type + "\"><filename>dark.ppm</filename></texture>" +
					"<texture name=\"light " + type + "\"><filename>light.ppm</filename></texture></textures>" +
					"<effects><effect type=\"Blend\" name=\"blend\" start=\"0\" stop=\"10\">" +
					"<parameter name=\"texture1\" type=\"texture\" value=\"dark " + type + "\" />" +
					"<parameter name=\"texture2\" type=\"texture\" value=\"light " + type + "\" />" +
					"<parameter name=\"type\" type=\"System.String\" value=\"" + type + "\" />" +
					"<parameter name=\"opacity\" type=\"function\" value=\"1\" /></effect></effects></script>");

				GlContext.DrawAt(effects.Effects[0], 0);
				byte[] pixel = GlContext.Pixel(320, 240);
				// With a = 64/255 ≈ 0.251 and b = 191/255 ≈ 0.749, 96 is 2ab ≈ 0.376 of 255 and 88
				// is a²(1 − 2b) + 2ab ≈ 0.345 of 255. Dissolve at opacity 1 shows b alone, 191.
				// Each channel may differ by 3.
				for (int i = 0; i < 3; i++)
					Assert.True(Math.Abs(pixel[i] - grey) <= 3, type + " gives " + string.Join(",", pixel));
			});
		}

		[Fact]
		public void TimerCountsTheSecondsSinceItWasMade() {
			gl.Run(() => {
				EffectManager effects = new EffectManager();
				effects.LoadAllModules("effects");
				Effect timer = effects.CreateEffect("Timer");
				// The 200 ms sleep sets the lower bound. The Draw overload taking a Hashtable is
				// found by reflection and returns a table whose "timer" is a double.
				Thread.Sleep(200);
				Hashtable parameters = (Hashtable)timer.GetType().GetMethod("Draw", new[] { typeof(Hashtable) }).Invoke(timer, new object[] { new Hashtable() });
				Assert.InRange((double)parameters["timer"], 0.2, 10);
			});
		}

		[Theory]
		[InlineData("<effects><effect type=\"Layer\" name=\"bad\" start=\"0\" stop=\"1\"><parameter name=\"alpha\" type=\"function\" value=\"1+*2\" /></effect></effects>", "1+*2")]
		[InlineData("<effects><effect type=\"Layer\" name=\"bad\" start=\"0\" stop=\"1\"><parameter name=\"alpha\" type=\"colour\" value=\"1\" /></effect></effects>", "unknown parameter type")]
		[InlineData("<effects><effect type=\"Layer\" name=\"bad\" start=\"0\" stop=\"1\"><parameter name=\"colour\" type=\"function\" value=\"1\" /></effect></effects>", "colour")]
		[InlineData("<shaders><shader name=\"broken shader\" vertex=\"data/parti.vert\" fragment=\"data/script.xml\" /></shaders>", "broken shader")]
		public void ScriptThatDoesNotLoadStopsNamingWhy(string body, string named) {
			gl.Run(() => {
				string directory = GlContext.NewDirectory();
				Configuration.DataDir = directory;
				// In the shader case, only the fragment file is wrong: data/ in the body becomes
				// the temp folder, whose script.xml is the script itself and not GLSL. parti.vert
				// is copied in from run/data.
				File.Copy(Path.Combine(GlContext.RunDir, "data", "parti.vert"), directory + "parti.vert");
				Exception e = Assert.ThrowsAny<Exception>(() => GlContext.LoadScript(directory, "<script>" + body.Replace("data/", directory) + "</script>"));
				Assert.Contains(named, e.Message);
			});
		}
	}
}
