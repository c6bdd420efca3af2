using System;
using System.Diagnostics;

using System.Runtime.Serialization;

using Tao.OpenGl;
using Tao.Sdl;

using Talnetec;
using Console = Talnetec.Glue.Logging.Console;

namespace Talnetec.Glue
{
	/// <summary>
	/// Texture class. Encapsulates an OpenGL texture object
	/// </summary>
	[Serializable]
	public sealed class Texture : System.Runtime.Serialization.IDeserializationCallback
	{
		#region deserialization fixing jazz

		[NonSerialized]
		Console console;
		public void OnDeserialization (Object sender)
		{
			console = new Console("texture");
			console.WriteLine("deserializing texture");
		}

		#endregion

		public string Name;
		public string Filename;
		public int  Id;
		public int  Width;
		public int  Height;
		public bool Active;

		private bool isTarget;
		private int fb;
		private int depth_rb;
		
		/// <summary>
		/// Constructor. Doesn't allocate any texture memory.
		/// </summary>
		public Texture()
		{
			console	= new Console();
			generateId();
			Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
			Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);
		}


		/// <summary>
		/// Constructor. Load filename into memory
		/// </summary>
		public Texture (string filename) : this()
		{
			Load(filename);
		}

		/// <summary>
		/// ctor. make width and height
		/// </summary>
		public Texture(int width, int height):this()
		{
			Width = width;
			Height = height;
		}

		/// <summary>
		/// Destroys this texture.
		/// </summary>
		public void Destroy()
		{
			if(Active)
			{
				if (!Gl.glIsTexture(Id))
				{
					console.WriteLine("id " +Id + " is not a texture");
				}
				else
				{
					Gl.glDeleteTextures(1, ref Id);
				}
				if (isTarget)
				{
					Gl.glDeleteFramebuffersEXT(1, ref fb);
					Gl.glDeleteRenderbuffersEXT(1, ref depth_rb);
				}
				Active = false;
			}
		}

		~Texture()
		{
			console.WriteLine("destroying texture! " + Filename);
			Destroy();
		}

		/// <summary>
		/// SetClampToEdge - clamp parameteri!
		/// </summary>
		public void SetClampToEdge()
		{
			Bind();
			Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_CLAMP_TO_EDGE);
			Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_T, Gl.GL_CLAMP_TO_EDGE);
		}

		/// <summary>
		/// Binds this texture making it active
		/// </summary>
		public void Bind()
		{
			if (isTarget)
			{
				Gl.glMatrixMode(Gl.GL_TEXTURE);
				Gl.glLoadIdentity();
				Gl.glScaled(1, -1, 1);
				Gl.glMatrixMode(Gl.GL_MODELVIEW);
			}
			else
			{
				
				Gl.glMatrixMode(Gl.GL_TEXTURE);
				Gl.glLoadIdentity();
				Gl.glMatrixMode(Gl.GL_MODELVIEW);
			}
			Gl.glBindTexture(Gl.GL_TEXTURE_2D, Id);
		}

		/// <summary>
		/// bind this texture to a particular multitexture layer
		/// </summary>
		public void Bind(Int32 unit)
		{
			switch(unit)
			{
				case 0:
					Gl.glActiveTextureARB(Gl.GL_TEXTURE0_ARB);
					break;
				case 1:
					Gl.glActiveTextureARB(Gl.GL_TEXTURE1_ARB);
					break;
				default:
					throw new Exception("invalid texture unit");
			}
			Bind();
		}

		/// <summary>
		/// Generates a unique opengl id for this texture.
		/// </summary>
		private void generateId()
		{
			Active = true;
			Gl.glGenTextures(1, out Id);
			Bind();
		}

		/// <summary>
		/// used by the texture manager
		/// </summary>
		public static int LoadStatic(string filename)
		{
			return new Texture(filename).Id;
		}
		
		/// <summary>
		/// Load a texture from file, using SDL
		/// </summary>
		public void LoadSdl(string filename)
		{
			console.WriteLine("attempting to load " + filename);
			Debug.Assert(filename != null, "grrrr tering jood!!! filename is null!!! grrrr!!! mhaaa!! whaaa!!");
			Filename = filename;
			// create a surface from the image
			IntPtr ptr = SdlImage.IMG_Load(filename);
			if(ptr == IntPtr.Zero)
			{
				console.WriteLine(Sdl.SDL_GetError());
				throw new Exception("error loading image :" + filename);
			}
			SdlSurface surface = (SdlSurface)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(SdlSurface));
			console.WriteLine("H = " + surface.h);
			int channelOrder = 0;

			Sdl.SDL_PixelFormat format = (Sdl.SDL_PixelFormat)System.Runtime.InteropServices.Marshal.PtrToStructure(surface.format, typeof(Sdl.SDL_PixelFormat));

			// set our channel order
			switch(format.BitsPerPixel)
			{
				case 24:
					channelOrder = Gl.GL_RGB;
					break;
				case 32:
					channelOrder = Gl.GL_RGBA;
					break;
				default:
					Sdl.SDL_FreeSurface(ptr);
					throw new Exception("bits per pixel " + format.BitsPerPixel + " not suppooeruto");
			}
			
			// free the texture id
			Destroy();

			// generate a new texture id
			generateId();

			// bind it
			Bind();

			Width = MakePow2(surface.w);
			Height = MakePow2(surface.h);
			console.WriteLine(surface.w + " " + surface.h + " " + channelOrder);

			IntPtr newpixels = System.Runtime.InteropServices.Marshal.AllocHGlobal(Width * Height * (format.BitsPerPixel>>3));
			
			// is the image not at ^2
			if(Width != surface.w || Height != surface.h)
			{
				string p2dim = " " +MakePow2(surface.w) + " " + MakePow2(surface.h);
				console.Warning("file [" + filename + "] has no dimensions of ^2 (is " + surface.w + "x" + surface.h + ") expected " + p2dim);
				console.Warning("LOADING WILL BE SLOW!!!");
				Glu.gluScaleImage(channelOrder, surface.w, surface.h, Gl.GL_UNSIGNED_BYTE, surface.pixels, Width, Height, Gl.GL_UNSIGNED_BYTE, newpixels);
				Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, channelOrder, Width, Height, 0, channelOrder, Gl.GL_UNSIGNED_BYTE, newpixels);
			}
			else
			{
				Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, channelOrder, surface.w, surface.h, 0, channelOrder, Gl.GL_UNSIGNED_BYTE, surface.pixels);
			}

			Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
			Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);
			
			System.Runtime.InteropServices.Marshal.FreeHGlobal(newpixels);
			
			Sdl.SDL_FreeSurface(ptr);
		}

		/// <summary>
		/// The head of SDL 1.2's SDL_Surface in its native layout. Tao's Sdl.SDL_Surface packs it
		/// by 4 bytes, so on 64-bit machines it reads format, w, h and pixels from wrong offsets.
		/// </summary>
		private struct SdlSurface
		{
			public uint flags;
			public IntPtr format;
			public int w;
			public int h;
			public ushort pitch;
			public IntPtr pixels;
		}

		public void Load(string filename)
		{
			LoadSdl(filename);
		}

		/// <summary>
		/// Returns the power of 2 which for a given input is bigger than the input (inverted log stuff)
		/// </summary>
		public static int MakePow2(Int32 n)
		{
			double x = Math.Log(n) / Math.Log(2);
			return (Int32)Math.Pow(2.0, Math.Ceiling(x));	
		}

		/// <summary>
		/// Returns a string representation of this texture
		/// </summary>
		public override string ToString()
		{
			return "[Talnetec.Texture name=" + Name + "id='" + Id + "' width='" + Width + "' height='" + Height + "']";
		}

		/// <summary>
		/// bind the frame buffer
		/// </summary>
		public void BindFBO()
		{
			Gl.glBindFramebufferEXT(Gl.GL_FRAMEBUFFER_EXT, fb);
		}


		/// <summary>
		/// un-bind the frame buffer
		/// </summary>
		public static void UnBindFBO()
		{
			Gl.glBindFramebufferEXT(Gl.GL_FRAMEBUFFER_EXT, 0);
		}


		public void InitAsTarget()
		{
			if (!isTarget)
			{
				isTarget = true;

				Gl.glGenFramebuffersEXT(1, out fb);
				Gl.glGenRenderbuffersEXT(1, out depth_rb);


				// bind the frame buffer
				BindFBO();
				// bind the texture (and make it the active texture)
				Bind();

				// sets up the texture
				Gl.glTexParameterf(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
				Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA, Width, Height, 0, Gl.GL_RGBA, Gl.GL_INT, IntPtr.Zero);


				// sets up the frame buffer
				Gl.glFramebufferTexture2DEXT(Gl.GL_FRAMEBUFFER_EXT, Gl.GL_COLOR_ATTACHMENT0_EXT, Gl.GL_TEXTURE_2D, Id, 0);



				// bind the depth buffer
				Gl.glBindRenderbufferEXT(Gl.GL_RENDERBUFFER_EXT, depth_rb);
				// sets up the depth buffer
				Gl.glRenderbufferStorageEXT(Gl.GL_RENDERBUFFER_EXT, Gl.GL_DEPTH_COMPONENT24_ARB, Width, Height);
				// sets up the frame buffer depth attachment
				Gl.glFramebufferRenderbufferEXT(Gl.GL_FRAMEBUFFER_EXT, Gl.GL_DEPTH_ATTACHMENT_EXT, Gl.GL_RENDERBUFFER_EXT, depth_rb);

				int status = Gl.glCheckFramebufferStatusEXT(Gl.GL_FRAMEBUFFER_EXT);

				switch(status)
				{
					case Gl.GL_FRAMEBUFFER_COMPLETE_EXT:
						break;
					case Gl.GL_FRAMEBUFFER_UNSUPPORTED_EXT:
						throw new Exception("FBO init: [" + Name + "] Format not supported.");
					default:
						throw new Exception ("FBO init: [" + Name + "] programming error; will fail on all hardware");

				}
				UnBindFBO();
			}
		}

	}
}
