/*
 * Reads keyframed channels from an XML file into a fixed array indexed by channel id, then samples
 * them on demand. Load fills the array, and SetTime samples every filled slot at the given time
 * and stores each result in Samples under its channel index. Load has to run before SetTime gives
 * any samples. Slots that no Channel element names stay null and are skipped. A later Channel
 * element with the same id replaces the earlier one in its slot.
 */
using System;
using System.Xml;
using System.Collections;
using Talnetec.Glue;
using Talnetec.Glue.Logging;

public sealed class Synchronizer
{
	public const int ChannelCount = 255;
	Channel[] TimeMatrix;
	public Hashtable Samples = new Hashtable();

	public Synchronizer()
	{
		TimeMatrix = new Channel[ChannelCount];
	}
	//---------------------------------------------------
	public void Load(string filename){
		XmlDocument doc = new XmlDocument();
		doc.Load(filename);

		foreach(XmlNode xmlChannel in doc.SelectNodes("//Synchronizer/Channel")){
			Channel channel = new Channel();
			// The id must be an integer string, or Convert.ToInt32 throws.
			int channelId = Convert.ToInt32(xmlChannel.Attributes.GetNamedItem("id").InnerText);
			// Debug.Assert only runs in debug builds. Otherwise an id of 255 or more reaches the
			// array store and throws IndexOutOfRangeException.
			System.Diagnostics.Debug.Assert(channelId<ChannelCount, "max # of channels is "+ChannelCount);
			TimeMatrix[channelId] = channel;
			
			System.Diagnostics.Debug.WriteLine("processing channel : ["+channelId+"]");
			System.Diagnostics.Debug.WriteLine("processing channel : ["+xmlChannel.Attributes.GetNamedItem("label").InnerText+"]");
			// Enum.Parse is case-sensitive here, so the type attribute must spell a member of
			// InterpolationType exactly, or it throws ArgumentException.
			channel.Type = (Channel.InterpolationType)Enum.Parse(typeof(Channel.InterpolationType), xmlChannel.Attributes.GetNamedItem("type").InnerText);

			foreach(XmlNode xmlDot in xmlChannel.ChildNodes){
				if(xmlDot.Name != "Dot") continue;
				// Only the time comes from the file, so every keyframe gets the value 1.0.
				float val = 1.0f;
				float time = Convert.ToSingle(xmlDot.Attributes.GetNamedItem("time").InnerText);
				string label = xmlDot.Attributes.GetNamedItem("label").InnerText;

				Channel.Keyframe k = new Channel.Keyframe(time, val);
				TimeMatrix[channelId].SetKeyframe(k);
			}
		}
	}
	//---------------------------------------------------
	public void SetTime(float time){
		for(int ix=0;ix < TimeMatrix.Length; ++ix){
			if(TimeMatrix[ix] != null){
				// Each entry is overwritten on every call, so Samples only holds the values for
				// the latest time.
				Samples[ix]=TimeMatrix[ix].GetInterpolatedKeyframe(time);
			}
		}
	}
}
