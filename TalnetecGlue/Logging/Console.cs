namespace Talnetec.Glue.Logging {
	/// <summary>
	/// Logger of every part. It prints nothing itself: each line goes to the listeners of
	/// GeneralWroteEvent (Core prints them, KickStart advances its loading bar on them).
	/// </summary>
	public class Console {
		public delegate void WroteEventHandler(object sender, WroteEventArgs e);
		public static event WroteEventHandler GeneralWroteEvent;

		private string name;

		public Console() {
		}

		public Console(string name) {
			this.name = name;
		}

		public void Write(string text) {
			wrote(text);
		}

		public void WriteLine(string text) {
			wrote(text);
		}

		public void Warning(string text) {
			wrote("WARNING: " + text);
		}

		private void wrote(string text) {
			WroteEventHandler listeners = GeneralWroteEvent;
			if (listeners != null)
				listeners(this, new WroteEventArgs(name == null ? text : name + ": " + text));
		}
	}
}
