using System.Collections.Generic;

namespace Talnetec.Glue
{
	/// <summary>
	/// TextureManager.
	/// </summary>
	public class TextureManager : Manager<Texture>
	{
		/// <summary>
		/// Counter for untitled texturessss. Is incremented after each "NewUntitled()"
		/// </summary>
		private static int untitledCounter;
		public static string DirectoryPrefix;


		#region load functions


		/// <summary>
		/// Load filename, associate it to name.
		/// If a texture is already associated with the name, return it in stead
		/// </summary>
		public static Texture LoadTexture (string name, string filename)
		{
			// if we have a texture with the associated name, return it. Don't load anything.
			if(data.ContainsKey( name))
				return Get(name);

			Texture tex = new Texture(DirectoryPrefix + filename);
			tex.Name = name;
			Set(name, tex);
			return tex;
		}

		/// <summary>
		/// New untitled, for shader buffer etc
		/// </summary>
		public static Texture NewUntitled(int width, int height, bool renderTarget)
		{
			Texture tex = new Texture(width, height);
			if(renderTarget)
				tex.InitAsTarget();

			Set("Untitled_DO_NOT_USE_THIS_AS_KEY_" + untitledCounter, tex);
			untitledCounter++;
			return tex;
		}

		#endregion

		/// <summary>
		/// Destroys all textures
		/// </summary>
		public static void DestroyAllTextures()
		{
			foreach(System.Collections.Generic.KeyValuePair<string, Texture> kvp in data)
			{
				kvp.Value.Destroy();
			}
			data.Clear();
		}

	}
}
