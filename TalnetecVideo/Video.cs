/*
 * Shared OpenGL window base: keeps size, title and fullscreen state, names GL error codes, loads
 * required GL extensions and records a frame-rate history drawn as a graph. GetVideo picks the
 * backend, whose Init must create the GL context before calling the base Init. The Width and
 * Height setters raise ResizeEvent and rerun Resize. A backend's Display calls updateTimes each
 * frame, and calls drawGraph while 'p' has toggled showFpsGraph on.
 */
using System.Collections.Generic;
using Tao.OpenGl;
using Tao.Sdl;
using System;
using System.Diagnostics;
using Tao.Platform.Windows;
namespace Talnetec.Video {
	public class Video : IVideo {
		/// <summary>
		/// Init checks these in order and throws on the first one the driver does not support.
		/// </summary>
		public static readonly string[] ExtensionsToInit = {"GL_ARB_multitexture", "GL_ARB_shader_objects", "GL_ARB_vertex_shader", "GL_ARB_fragment_shader", "GL_ARB_vertex_program", "GL_ARB_fragment_program","GL_EXT_framebuffer_object","GL_ARB_multitexture","GL_ARB_shading_language_100"};
		public delegate void ResizeEventHandler(object sender,int width, int height);
		private ResizeEventHandler resizeHandler;
		protected int width;
		protected int height;
		protected string title;
		public float fps;
		private bool fullScreen;
		/// <summary>
		/// Samples kept in times and points drawn per graph.
		/// </summary>
		static readonly int samplereso=1000;
		protected bool showFpsGraph = false;
		float[] times = new float[samplereso];

		public int Counter = 10;
		private bool motionBlur;
		public event ResizeEventHandler ResizeEvent {
			add { resizeHandler+=value; }
			remove { resizeHandler-=value; }
		}
		/// <summary>
		/// Nothing happens for an unchanged value, and notification and Resize wait until both
		/// dimensions are nonzero, e.g. Width 800 with Height 0 only stores the width.
		/// </summary>
		public int Width  {
			get { return width; }
			set { 
				if (width != value) {
					width=value;
					if (width != 0 && height != 0) {
						if (resizeHandler != null) resizeHandler(this,width,height);
						Resize(); 
					}
				}
			}
		}
		public int Height  {
			get { return height; }
			set { 
				if (height != value) {
					height=value;
					if (width != 0 && height != 0) {
						if (resizeHandler != null) resizeHandler(this,width,height);
						Resize(); 
					}
				}
			}
		}
		public string Title {
			get {return title; }
			set {title = value; setTitle(value); } 
		}
		public float Fps  { 
			get { return fps;} 
		}
		protected virtual void setTitle(string title) {}
		public bool FullScreen {
			get { return fullScreen; }
			set { 
				fullScreen = value;
				setFullscreen();
			}
		}

		public bool Quit;
		public bool MotionBlur
		  {
		    get { return motionBlur; }
		    set { motionBlur = value; }
		  }

		/// <summary>
		/// Latest per-frame rate, which stays -1 until a frame with nonzero elapsed time.
		/// </summary>
		float fps2 = -1;
		Stopwatch lastTime = Stopwatch.StartNew();
		public DateTime lastDrawn=DateTime.Now;
		public static Dictionary<int, string> GlErrors;

		/// <summary>
		/// GlErrors is static, so each instance rebuilds the shared table.
		/// </summary>
		public Video ()  {
			GlErrors = new Dictionary<int, string>(); 
			GlErrors.Add(Gl.GL_INVALID_ENUM,"GL_INVALID_ENUM"); 
			GlErrors.Add(Gl.GL_INVALID_VALUE,"GL_INVALID_VALUE"); 
			GlErrors.Add(Gl.GL_INVALID_OPERATION,"GL_INVALID_OPERATION");
			GlErrors.Add(Gl.GL_STACK_OVERFLOW,"GL_STACK_OVERFLOW");
			GlErrors.Add(Gl.GL_STACK_UNDERFLOW,"GL_STACK_UNDERFLOW");
			GlErrors.Add(Gl.GL_OUT_OF_MEMORY,"GL_OUT_OF_MEMORY");
			KeyBoard.KeyDown+=KeyDownEventHandler;
		}

		/// <summary>
		/// Both Windows and Unix platforms get VideoSdl, and any other platform throws.
		/// </summary>
		public static Video GetVideo() {
			PlatformID pid = Environment.OSVersion.Platform;
			switch (pid) {
			    case PlatformID.Win32NT:
			    case PlatformID.Win32Windows:
			    case PlatformID.Win32S:
				return new VideoSdl();
			    case PlatformID.Unix:
				return new VideoSdl();
			    default:
				throw new Exception("so suitable video driver found for : "+pid);
			}
		}

		public virtual void Init ()  {
			foreach (string s in ExtensionsToInit) {
			    if (Tao.OpenGl.GlExtensionLoader.IsExtensionSupported(s)) {
				Tao.OpenGl.GlExtensionLoader.LoadExtension(null,s,false);
			    } else {
				throw new Exception ("OpenGL extension not supported: "+s);
			    }
			}
		}

		public void KeyDownEventHandler(object sender, KeyBoard.KeyEventArgs kea) {
			if (kea.Key=='p') showFpsGraph=!showFpsGraph;
		}
		/// <summary>
		/// glGetError returns one recorded error per call, so each call reports at most one.
		/// </summary>
		public void CheckOpenGlErrors() {
			int e = Gl.glGetError();
			if (e != 0) {
				Console.WriteLine("---------------------");
				Console.WriteLine("OPENGL STATE ERROR");
					if (GlErrors.ContainsKey(e))
					Console.WriteLine("human readable error\t: "+GlErrors[e]);
				Console.WriteLine("error code \t: "+e);
				Console.WriteLine("---------------------");
			}
		}
		public virtual void Display () {}
		public virtual void Resize () {
			Console.WriteLine("resizing to "+Width+"x"+Height);
			Gl.glViewport(0,0,Width,Height);
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glLoadIdentity();
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glLoadIdentity();
		}

		protected virtual void setFullscreen() {
			if (FullScreen) {
				Console.WriteLine ("toggle fullscreen not supported");
			} else {
				Console.WriteLine ("toggle fullscreen not supported");
			}
		}
		
		/// <summary>
		/// Sets the fields directly, bypassing the property setters, so ResizeEvent is not raised
		/// and Resize runs exactly once, even when a dimension is 0.
		/// </summary>
		public void Resize (int _width, int _height) {
				width=_width; height=_height; Resize();
		}


		public override string ToString () {
			return "width\t: "+Width+"\n"+
				"height\t: "+Height+"\n"+
				"fullscreen\t: "+FullScreen+"\n"+
				"MotionBlur\t: "+MotionBlur+"\n"+
				"title\t: "+Title+"\n";
		}


		
		/// <summary>
		/// Times the previous frame in milliseconds, e.g. 20 ms gives fps2 = 50. Time accumulates
		/// until it passes 25 ms, and then fps2 is stored at slot timeUpdateNr % 1000, so with 10
		/// ms frames every third call records a sample.
		/// </summary>
		protected void updateTimes() {
			float curtime = ((float)lastTime.ElapsedTicks/Stopwatch.Frequency*1000);
			updateTime += curtime; 

			if (curtime != 0)
				fps2 = 1000/curtime;
			if (updateTime > 25f) {
				times[timeUpdateNr%samplereso] = fps2;
				timeUpdateNr++;
				updateTime = 0;
			}
			lastTime.Reset();
			lastTime.Start();
		}

		int timeUpdateNr = 0;
		float updateTime = 0;
		protected void toggleFullscreen() {
			FullScreen = !FullScreen;
		}

		/// <summary>
		/// Saves all attributes and both matrices before drawing and restores them afterwards, so
		/// the caller's state is untouched.
		/// </summary>
		public void drawGraph() {
			Gl.glPushAttrib(Gl.GL_ALL_ATTRIB_BITS);
			Gl.glMatrixMode (Gl.GL_PROJECTION);
			Gl.glPushMatrix();
			Gl.glLoadIdentity();

			Glu.gluPerspective(60, (double)Width / Height, 1, 1000);
			
			Gl.glMatrixMode (Gl.GL_MODELVIEW);
			Gl.glPushMatrix();
			Gl.glLoadIdentity();
			Gl.glTranslatef(-5, -5,-10);
			double maxTime=200;
			Gl.glBegin(Gl.GL_LINES);
			for(int i=0;i<21;i++) {
				double d = 100.0* (i/maxTime);
				if (i % 10 == 0) {
					Gl.glColor3d(0.5,0.5,0.5);
				} else {
					Gl.glColor3d(0.2,0.2,0.2);
				}
				Gl.glVertex3d(0,d,0);
				Gl.glVertex3d(10,d,0);	
			}
			Gl.glEnd();

			// Samples go left to right by array index across 10 units, 0.01 per sample, so once
			// the ring buffer wraps the newest sample is at index (timeUpdateNr - 1) % 1000, not
			// at the right edge.
			double x = 0;
			double timeToXPosition = 10.0 / samplereso;
			Gl.glBegin(Gl.GL_LINE_STRIP);
			Gl.glColor3d(0.3,0.3,1);
			foreach (float time in times) {
				double dis = (10 * (time / maxTime));
				Gl.glVertex3d(x,dis,0);
				x += timeToXPosition;
			}
			Gl.glEnd();
			Gl.glColor3d(1,1,1);

			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glPopMatrix();
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glPopMatrix();
			Gl.glPopAttrib();
		}
	}
}
