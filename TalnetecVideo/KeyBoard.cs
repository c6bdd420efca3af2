/*
 * Static keyboard event hub: backends call KeyPressed with a character, which raises KeyDown for
 * every subscriber, and the private constructor prevents instances.
 */
using System;
namespace Talnetec.Video {
	public sealed class KeyBoard {
		public delegate void KeyEventHandler (Object sender, KeyEventArgs e);
		private static KeyEventHandler keyDown;
		private KeyBoard() {}
		public static event KeyEventHandler KeyDown {
			add {
				keyDown+=value;
			}
			remove {
				keyDown-=value;
			}
		}
		public static void KeyPressed(char k) {
			keyDown(null,new KeyEventArgs(k));
		}
		public class KeyEventArgs {
			public char Key;
			public KeyEventArgs(char Key) {
				this.Key=Key;
			}
		}
	}
}
