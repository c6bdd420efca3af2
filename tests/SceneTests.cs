using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using Talnetec.Glue;
using Talnetec.Glue.Mesh;
using Talnetec.Main;
using Xunit;

namespace Talnetec.Tests {
	/// <summary>
	/// The scene effects on tests/data/scene.xml: a quad that moves from x = -15 (left of the
	/// picture's middle) to x = 15 (right of it) as the timer runs, seen through camera "Side".
	/// </summary>
	[Collection("gl")]
	public class SceneTests {
		private const int Left = 175, Right = 465, Middle = 240, Centre = 320, Below = 95;
		private readonly GlContext gl;

		public SceneTests(GlContext gl) {
			this.gl = gl;
		}

		/// <summary>
		/// The scene as name.xml and name.xml.gz in a folder of its own. Each pair of edits
		/// replaces a text of the scene by another.
		/// </summary>
		private static string sceneDirectory(string name, params string[] edits) {
			string directory = GlContext.NewDirectory();
			string scene = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "scene.xml"));
			for (int i = 0; i < edits.Length; i += 2)
				scene = scene.Replace(edits[i], edits[i + 1]);
			File.WriteAllText(directory + name + ".xml", scene);
			using (FileStream file = File.Create(directory + name + ".xml.gz"))
			using (GZipStream gz = new GZipStream(file, CompressionMode.Compress))
			using (StreamWriter writer = new StreamWriter(gz))
				writer.Write(scene);
			return directory;
		}

		private static EffectManager loadXmlScene(string name, params string[] edits) {
			string directory = sceneDirectory(name, edits);
			TextureManager.DirectoryPrefix = "";
			return GlContext.LoadScript(directory, sceneScript("xml",
				parameter("filename", name + ".xml") + parameter("rootDirectory", directory) + parameter("camera", "Side")));
		}

		private static string sceneScript(string type, string parameters) {
			return "<script><effects><effect type=\"" + type + "\" name=\"scene\" start=\"0\" stop=\"10\">" + parameters + "</effect></effects></script>";
		}

		private static string parameter(string name, string value) {
			return "<parameter name=\"" + name + "\" type=\"System.String\" value=\"" + value + "\" />";
		}

		private static void assertMovesLeftToRight(Effect scene) {
			GlContext.DrawAt(scene, 0);
			Assert.False(GlContext.IsBlack(GlContext.Pixel(Left, Middle)));
			Assert.True(GlContext.IsBlack(GlContext.Pixel(Right, Middle)));
			GlContext.DrawAt(scene, 1);
			Assert.True(GlContext.IsBlack(GlContext.Pixel(Left, Middle)));
			Assert.False(GlContext.IsBlack(GlContext.Pixel(Right, Middle)));
		}

		[Theory]
		[InlineData("xml", ".xml")]
		[InlineData("xml", ".xml.gz")]
		[InlineData("SceneEffect", ".xml")]
		[InlineData("SceneEffect", ".xml.gz")]
		public void SceneDrawsThroughItsCameraAndMovesWithTheTimer(string type, string extension) {
			gl.Run(() => {
				string file = type + "-scene" + extension;
				// the last key gives its x before its time
				string directory = sceneDirectory(type + "-scene", "time=\"50F\" x=\"15\"", "x=\"15\" time=\"50F\"");
				// the texture and the .gz scene are read through these prefixes, the .xml scene is not
				TextureManager.DirectoryPrefix = "";
				Configuration.DataDir = "";
				EffectManager effects = GlContext.LoadScript(directory, sceneScript(type,
					parameter("filename", file) + parameter("rootDirectory", directory) + parameter("camera", "Side")));
				assertMovesLeftToRight(effects.Effects[0]);
			});
		}

		/// <summary>
		/// Keys are in the file's Z-up axes, as the vertices are: moving along z goes up the
		/// picture, not toward the camera.
		/// </summary>
		[Fact]
		public void ObjectKeysMoveInTheFilesAxes() {
			gl.Run(() => {
				EffectManager effects = loadXmlScene("rising", "x=\"-15\" y=\"0\" z=\"0\"", "x=\"0\" y=\"0\" z=\"-15\"",
					"x=\"15\" y=\"0\" z=\"0\"", "x=\"0\" y=\"0\" z=\"15\"");
				const int above = 385;
				GlContext.DrawAt(effects.Effects[0], 0);
				Assert.False(GlContext.IsBlack(GlContext.Pixel(Centre, Below)));
				Assert.True(GlContext.IsBlack(GlContext.Pixel(Centre, above)));
				GlContext.DrawAt(effects.Effects[0], 1);
				Assert.True(GlContext.IsBlack(GlContext.Pixel(Centre, Below)));
				Assert.False(GlContext.IsBlack(GlContext.Pixel(Centre, above)));
			});
		}

		/// <summary>
		/// A scene is kept under its whole path: one file name in two folders gives two scenes (the
		/// quad of the second stays right), and a scene named by its whole path alone loads too.
		/// </summary>
		[Theory]
		[InlineData("xml")]
		[InlineData("SceneEffect")]
		public void ScenesAreKeptUnderTheirWholePath(string type) {
			gl.Run(() => {
				string left = sceneDirectory("twin"), right = sceneDirectory("twin", "x=\"-15\"", "x=\"15\"");
				TextureManager.DirectoryPrefix = "";
				string effect = "<effect type=\"" + type + "\" name=\"twin\" start=\"0\" stop=\"10\">" + parameter("filename", "twin.xml") +
					parameter("camera", "Side") + parameter("rootDirectory", "{0}") + "</effect>";
				EffectManager effects = GlContext.LoadScript(left, "<script><effects>" +
					string.Format(effect, left) + string.Format(effect, right) + string.Format(effect, left) + "</effects></script>");
				for (int i = 0; i < 3; i++) {
					GlContext.DrawAt(effects.Effects[i], 0);
					Assert.Equal(i == 1, GlContext.IsBlack(GlContext.Pixel(Left, Middle)));
				}

				string whole = sceneDirectory("whole");
				TextureManager.DirectoryPrefix = whole;
				assertMovesLeftToRight(GlContext.LoadScript(whole, sceneScript(type,
					parameter("filename", whole + "whole.xml") + parameter("camera", "Side"))).Effects[0]);
			});
		}

		/// <summary>
		/// SaxLoader finds the look-at keys of the camera however the Targets are written. The
		/// target is raised (z = 15 in the file), so the quad, at x = 0 halfway, is seen low.
		/// </summary>
		[Theory]
		[InlineData("static", "<Target name=\"Side.Target\">", "<Target name=\"Side.Target\"><Position x=\"0\" y=\"0\" z=\"15\" /></Target><Target name=\"Unseen\">")]
		[InlineData("noted", "<Targets>", "<Targets><Note />")]
		[InlineData("shared", "<Cameras>", "<Cameras><TargetCamera name=\"Front\"><Target name=\"Side.Target\" /></TargetCamera>")]
		public void SceneEffectLooksAtTheTargetOfItsCamera(string name, string from, string to) {
			gl.Run(() => {
				string directory = sceneDirectory(name, from, to,
					"<Key time=\"0F\" x=\"0\" y=\"0\" z=\"0\" />", "<Key time=\"0F\" x=\"0\" y=\"0\" z=\"15\" />");
				TextureManager.DirectoryPrefix = "";
				EffectManager effects = GlContext.LoadScript(directory, sceneScript("SceneEffect",
					parameter("filename", name + ".xml") + parameter("rootDirectory", directory) + parameter("camera", "Side")));
				GlContext.DrawAt(effects.Effects[0], 0.5f);
				Assert.False(GlContext.IsBlack(GlContext.Pixel(Centre, Below)));
				Assert.True(GlContext.IsBlack(GlContext.Pixel(Centre, Middle)));
			});
		}

		[Fact]
		public void CameraFogTintsTheXmlSceneInItsColour() {
			gl.Run(() => {
				EffectManager effects = loadXmlScene("foggy", "<Target name=\"Side.Target\" />",
					"<Target name=\"Side.Target\" /><Fog><Color r=\"1\" g=\"0\" b=\"0\" /><Exponential value=\"0\" /><Near value=\"5\" /><Far value=\"5\" /></Fog>");
				GlContext.DrawAt(effects.Effects[0], 0);
				byte[] quad = GlContext.Pixel(Left, Middle);
				Assert.True(quad[0] > 200 && quad[1] < 50 && quad[2] < 50, string.Join(",", quad));
			});
		}

		[Fact]
		public void UnknownCameraStopsTheDrawNamingIt() {
			gl.Run(() => {
				string directory = sceneDirectory("front");
				TextureManager.DirectoryPrefix = "";
				EffectManager effects = GlContext.LoadScript(directory, sceneScript("SceneEffect",
					parameter("filename", "front.xml") + parameter("rootDirectory", directory) + parameter("camera", "Front")));
				Exception e = Assert.ThrowsAny<Exception>(() => GlContext.DrawAt(effects.Effects[0], 0));
				Assert.Contains("Front", e.Message);
			});
		}

		[Fact]
		public void SceneBinDrawsASceneSerializedToAFile() {
			gl.Run(() => {
				string directory = sceneDirectory("scene");
				TextureManager.DirectoryPrefix = "";
				// SaxLoader as the effects folder holds it; the scene is written before any data is dropped
				Assembly talnetec = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == "Talnetec");
				Type loaderType = talnetec.GetType("Talnetec.Mesh.Loader.SaxLoader");
				object loader = Activator.CreateInstance(loaderType);
				loaderType.GetField("DataDir").SetValue(loader, directory);
				Scene scene = (Scene)loaderType.GetMethod("Load").Invoke(loader, new object[] { "scene.xml" });
				using (FileStream file = File.Create(directory + "scene.bin"))
					new BinaryFormatter().Serialize(file, scene);

				EffectManager effects = GlContext.LoadScript(directory, sceneScript("SceneBin",
					parameter("filename", directory + "scene.bin") + parameter("camera", "Side")));
				assertMovesLeftToRight(effects.Effects[0]);
			});
		}
	}
}
