/*
 * Checks that a Synchronizer loaded from a temporary XML file writes each channel's value into a
 * Hashtable keyed by channel id when SetTime is called.
 */
using System.Collections;
using System.IO;
using Xunit;

namespace Talnetec.Tests {
	public class SynchronizerTests {
		[Fact]
		public void ChannelsGiveTheirValueAtTheTimeSet() {
			string file = Path.GetTempFileName();
			File.WriteAllText(file,
				"<Synchronizer>" +
				"<Channel id=\"1\" label=\"ramp\" type=\"Sawtooth\"><Dot time=\"1\" label=\"a\" /><Dot time=\"2\" label=\"b\" /></Channel>" +
				"<Channel id=\"4\" label=\"held\" type=\"Block\"><Dot time=\"1\" label=\"a\" /><Dot time=\"2\" label=\"b\" /></Channel>" +
				"</Synchronizer>");
			Synchronizer synchronizer = new Synchronizer();
			Hashtable samples = new Hashtable();
			// The assertions read results back from this table, so it is assigned before any
			// SetTime call.
			synchronizer.Samples = samples;
			synchronizer.Load(file);

			synchronizer.SetTime(0.5f);
			Assert.Equal(0f, samples[1]);
			synchronizer.SetTime(1.25f);
			Assert.Equal(0.25f, samples[1]);
			Assert.Equal(1f, samples[4]);
			// The XML defines no channel with id 2, so key 2 must stay absent.
			Assert.False(samples.ContainsKey(2));
		}
	}
}
