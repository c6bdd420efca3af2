/*
 * SDL backend: the constructor starts SDL video and the finalizer shuts it down, while Init and
 * Resize set a double-buffered OpenGL mode and hide the cursor. Display checks GL errors, times
 * the frame and draws the graph. It then turns queued SDL events into Quit, resizes and
 * KeyBoard/Mouse events, and swaps buffers.
 */
using Tao.OpenGl;
using Tao.Sdl;
using System;

namespace Talnetec.Video {
	public class VideoSdl : Video {

		public VideoSdl() {
			Sdl.SDL_Init(Sdl.SDL_INIT_VIDEO);
		}

		~VideoSdl () {
			Sdl.SDL_Quit();
			Console.WriteLine("video destructor called");
		}
		/// <summary>
		/// The video mode call creates the GL context that base.Init needs for extension loading.
		/// </summary>
		public override void Init ()  {
			Console.WriteLine("video init called");
			int flags = Sdl.SDL_OPENGL | Sdl.SDL_DOUBLEBUF;
			if (FullScreen) {
				flags |= Sdl.SDL_FULLSCREEN;
			}
			Sdl.SDL_SetVideoMode(Width,Height,0,flags);
			Sdl.SDL_ShowCursor(Sdl.SDL_DISABLE);
			base.Init();
		}

		protected override void setTitle(string title) {
			Sdl.SDL_WM_SetCaption(title,null);
		}
		/// <summary>
		/// The mode is set again at the new size, with an 8-bit alpha channel requested first, and
		/// then the base resets the viewport and matrices.
		/// </summary>
		public override void Resize ()  {
			int flags = Sdl.SDL_OPENGL | Sdl.SDL_DOUBLEBUF;
			if (FullScreen) {
				flags |= Sdl.SDL_FULLSCREEN;
			}
			Sdl.SDL_GL_SetAttribute(Sdl.SDL_GL_ALPHA_SIZE, 8);
			Sdl.SDL_SetVideoMode(Width,Height,0,flags);
			Sdl.SDL_ShowCursor(Sdl.SDL_DISABLE);
			base.Resize();
		}

		public override void Display () {
			CheckOpenGlErrors();
			updateTimes();
			if (showFpsGraph) drawGraph();
			Sdl.SDL_Event evt;
			while (Sdl.SDL_PollEvent(out evt) != 0) {
			  switch(evt.type) {
			    case Sdl.SDL_QUIT:
				Console.WriteLine("user wants to escape");
				Quit=true;	
				break;
			    case Sdl.SDL_VIDEORESIZE:
				Console.WriteLine("user wants to resize");
				Resize(evt.resize.w,evt.resize.h);
				break;
			    case Sdl.SDL_KEYDOWN:
				if (evt.key.keysym.sym==Sdl.SDLK_ESCAPE) {Quit=true;}
				KeyBoard.KeyPressed((char)evt.key.keysym.sym);
				break;
			    case Sdl.SDL_MOUSEMOTION:
				// SDL measures y from the top, so flipping y and negating yrel gives bottom-up
				// coordinates.
				int y = Height-evt.motion.y;
				Mouse.MouseMovementEvent(this,new Mouse.MouseMovementEventArgs(evt.motion.x,y,evt.motion.xrel,-evt.motion.yrel));
				break;
			    case Sdl.SDL_MOUSEBUTTONDOWN:
				Mouse.MouseButtonEvent(this,new Mouse.MouseButtonEventArgs(-1));
				break;
			    case Sdl.SDL_MOUSEBUTTONUP:
				Mouse.MouseButtonEvent(this,new Mouse.MouseButtonEventArgs(+1));
				break;
			    case Sdl.SDL_KEYUP:
				break;
			    }
		       }
				Gl.glFlush();

			Sdl.SDL_GL_SwapBuffers();

		}

	}
}
