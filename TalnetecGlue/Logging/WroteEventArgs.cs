/*
 * Carries one written output string in the public wrote field.
 */
namespace Talnetec.Glue.Logging {
	public class WroteEventArgs {
		public string wrote;
		public WroteEventArgs(string output) {
			wrote = output;
		}
	}
}
