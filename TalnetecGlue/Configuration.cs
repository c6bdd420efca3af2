/*
 * Holds the program-wide settings as static fields that the rest of the code reads directly; for
 * example, Scene takes its aspect ratio and the blur effect its viewport from Width and Height.
 * Load fills them from an XML file and copies DataDir into TextureManager.DirectoryPrefix.
 * ResizeEventHandler keeps Width and Height in step with the window. UpdateLinesPrinted writes a
 * count back to the same element that Load reads into Progresscount.
 */
using System;
using System.Xml;

namespace Talnetec.Glue {
	public static class Configuration {
		public static string Title;
		public static int Width;
		public static int Height;
		public static int Volume;
		public static string DataDir = "data/";
		public static bool FullScreen;
		public static bool MotionBlur;
		public static string LoadingImage;
		public static string DefaultImage;
		public static string Launcher;
		public static float Progresscount = 666f;
		public static float IndicatorLeft = 0f;
		public static float IndicatorRight = 1f;
		public static float IndicatorTop = 0.1f;
		public static float IndicatorBottom = 0.2f;
		public static float[] IndicatorColor = new float[4];

		public static void ResizeEventHandler(object sender, int width, int height) {
			Width = width;
			Height = height;
		}

		/// <summary>
		/// The file is rewritten only when the linesPrinted element exists, and that element then
		/// needs a count attribute.
		/// </summary>
		public static void UpdateLinesPrinted(string filename, int count) {
			XmlDocument doc= new XmlDocument();
			doc.Load(filename);
			XmlNode node = doc.SelectSingleNode("//configuration/indicator/linesPrinted");
			if (node != null) {
				node.Attributes["count"].Value = count.ToString();
				doc.Save(filename);
			}
		}

		public static void Load(string filename) {
			XmlDocument doc = new XmlDocument();
			doc.Load(filename);
			XmlNode node;

			// The video section is required, because a missing one leaves node null and the next
			// line throws.
			node = doc.SelectSingleNode("//configuration/video");

			if (node.Attributes["fullscreen"] != null) {
				FullScreen = System.Convert.ToBoolean(node.Attributes["fullscreen"].Value);
			}

			// Only the listed names and comments are accepted here, and any other child node
			// throws. That includes text placed directly inside the video element.
			foreach (XmlNode child in node.ChildNodes) {
				switch (child.Name) {
					case "title":
						Title = child.InnerText;
						break;
					case "width":
						Width = System.Convert.ToInt32(child.InnerText);
						break;
					case "height":
						Height = System.Convert.ToInt32(child.InnerText);
						break;
					case "motionblur":
						MotionBlur = System.Convert.ToBoolean(child.InnerText);
						break;
					case "loadingImage":
						LoadingImage = child.Attributes.GetNamedItem("filename").InnerText;
						break;
					case "defaultImage":
						DefaultImage = child.Attributes.GetNamedItem("filename").InnerText;
						break;
					case "#comment":
						break;
					default:
						throw new Exception("unknown element in video section : " + child.Name + " = " + child.InnerText);
				}
			}

			XmlNode node2 = doc.SelectSingleNode("//configuration/audio");
			// Unlike the video section, unknown children are ignored here, but the audio element
			// itself is required.
			foreach (XmlNode child in node2.ChildNodes) {
				switch (child.Name) {
					case "volume":
						Volume = System.Convert.ToInt32(child.InnerText);
						break;
				}
			}

			// The datadir element with its default attribute, and the launcher element with its
			// file attribute, are both required.
			DataDir = doc.SelectSingleNode("//configuration/datadir").Attributes["default"].Value;

			TextureManager.DirectoryPrefix = DataDir;



			Launcher = doc.SelectSingleNode("//configuration/launcher").Attributes["file"].Value;

			// progress indicator
			node = doc.SelectSingleNode("//configuration/indicator/pos");
			// This element is optional, and without it the field initializers stay in force. When
			// it is present, all four attributes must be there. Convert.ToSingle parses them with
			// the current culture's decimal separator.
			if (node != null)
			{
				IndicatorLeft = System.Convert.ToSingle(node.Attributes["left"].Value);
				IndicatorRight = System.Convert.ToSingle(node.Attributes["right"].Value);
				IndicatorTop = System.Convert.ToSingle(node.Attributes["top"].Value);
				IndicatorBottom = System.Convert.ToSingle(node.Attributes["bottom"].Value);
			}
			node = doc.SelectSingleNode("//configuration/indicator/color");
			if (node != null)
			{
				IndicatorColor[0] = System.Convert.ToSingle(node.Attributes["r"].Value);
				IndicatorColor[1] = System.Convert.ToSingle(node.Attributes["g"].Value);
				IndicatorColor[2] = System.Convert.ToSingle(node.Attributes["b"].Value);
				IndicatorColor[3] = System.Convert.ToSingle(node.Attributes["a"].Value);
			}
			else
			{
				// Without a color element, the indicator falls back to mid grey at half alpha.
				IndicatorColor[0] = 0.5f;
				IndicatorColor[1] = 0.5f;
				IndicatorColor[2] = 0.5f;
				IndicatorColor[3] = 0.5f;
			}
			node = doc.SelectSingleNode("//configuration/indicator/linesPrinted");
			if (node != null)
			{
				Progresscount = System.Convert.ToSingle(node.Attributes["count"].Value);
			}
			else
			{
				// Every Load replaces the initializer of 666, with 1000 when the element is
				// absent.
				Progresscount = 1000f;
			}		}
	}
}
