/*
 * Static mouse event hub that video backends feed and other code subscribes to. Backends call
 * MouseMovementEvent and MouseButtonEvent from their input handling, and each one raises the
 * matching event when it has subscribers.
 */
using System;
namespace Talnetec.Video {
	public static class Mouse {
		public delegate void MouseMovementEventHandler(Object sender, MouseMovementEventArgs e);
		public delegate void MouseButtonEventHandler (Object sender, MouseButtonEventArgs e);
		private static MouseMovementEventHandler mouseMovement;
		private static MouseButtonEventHandler mouseButton;
		public static event MouseMovementEventHandler MouseMovement {
			add {
				mouseMovement+=value;
			}
			remove {
				mouseMovement-=value;
			}
		}
		public static event MouseButtonEventHandler MouseButton {
			add {
				mouseButton+=value;
			}
			remove {
				mouseButton-=value;
			}
		}
		/// <summary>
		/// With no subscribers the call does nothing.
		/// </summary>
		public static void MouseMovementEvent(Object sender, MouseMovementEventArgs args) {
			if (mouseMovement!=null)
				mouseMovement(sender,args);
		}
		public static void MouseButtonEvent(Object sender, MouseButtonEventArgs args) {
			if (mouseButton!=null)
				mouseButton(sender,args);
		}
		public class MouseButtonEventArgs {
			/// <summary>
			/// VideoSdl sends -1 for any press and +1 for any release, while VideoWin32 sends a
			/// 1/2/4 left/middle/right mask that is negated on press.
			/// </summary>
			public int Buttons;
			public MouseButtonEventArgs(int c) {
				Buttons=c;
			}
		public override string ToString()
		  {
			return "(buttons = "+Buttons+")";
		  }
		}
		public class MouseMovementEventArgs {
			/// <summary>
			/// Backends flip Y so the origin is the window's bottom-left, and DY is positive when
			/// moving up.
			/// </summary>
			public float X; public float Y;
			public float DX; public float DY;
			public MouseMovementEventArgs(float x, float y, float dx, float dy) {
				DX=dx; DY=dy;
				X=x; Y=y; 
			}
		public override string ToString()
		  {
			return "(dx = "+DX+",dy = "+DY+",x = "+X+",y = "+Y+")";
		  }
		}
	}
}
