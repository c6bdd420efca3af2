/*
 * Animates a path by keeping one Channel per ChannelType. Each Add method splits a vector or
 * quaternion into components and keys each component at the same time. Draw reads the three
 * position channels back through interpolation. CatmullRomSpline is the curve that Channel uses in
 * its spline mode.
 */
using System;
using System.Collections.Generic;
using Tao.OpenGl;

namespace Talnetec.Glue.Math3d {
	[Serializable()]
	public class Keyframer {

		public enum ChannelType { Pos_x, 
			Pos_y, Pos_z, 
			Rotation_x, Rotation_y, Rotation_z, Rotation_w, 
			Look_x, Look_y, Look_z, 
			Scale_x, Scale_y, Scale_z, Roll,
			/// <summary>
			/// POSITION and LOOKAT share the values of Pos_x and Look_x, so they index those same
			/// channels.
			/// </summary>
			POSITION = Pos_x, LOOKAT = Look_x
		};

		public string Method;
		Dictionary<ChannelType, Channel> anim;
		public Channel this[ChannelType channelType] {
			get {
				return anim[channelType];
			}
		}
		
		public Keyframer() {
			anim = new Dictionary<ChannelType, Channel>();

			// Every ChannelType value gets a channel up front, so the indexer and the Add methods
			// never meet a missing key.
			foreach (ChannelType t in Enum.GetValues(typeof(ChannelType))) {
				anim[t] = new Channel();
			}

			// The four rotation components use linear interpolation, while every other channel
			// keeps Channel's spline default.
			anim[ChannelType.Rotation_x].Type = Channel.InterpolationType.Linear;
			anim[ChannelType.Rotation_y].Type = Channel.InterpolationType.Linear;

			anim[ChannelType.Rotation_z].Type = Channel.InterpolationType.Linear;
			anim[ChannelType.Rotation_w].Type = Channel.InterpolationType.Linear;
		}

		public void AddRoll(float time, float v) {
			anim[ChannelType.Roll].SetKeyframe(new Channel.Keyframe(time, v));
		}

		public void AddScale(float time, Vertex v) {
			anim[ChannelType.Scale_x].SetKeyframe(new Channel.Keyframe(time, v.X));
			anim[ChannelType.Scale_y].SetKeyframe(new Channel.Keyframe(time, v.Y));
			anim[ChannelType.Scale_z].SetKeyframe(new Channel.Keyframe(time, v.Z));
		}
		public void AddRotation(float time, Quaternion q) {
			anim[ChannelType.Rotation_w].SetKeyframe(new Channel.Keyframe(time, q.W));
			anim[ChannelType.Rotation_x].SetKeyframe(new Channel.Keyframe(time, q.X));
			anim[ChannelType.Rotation_y].SetKeyframe(new Channel.Keyframe(time, q.Y));
			anim[ChannelType.Rotation_z].SetKeyframe(new Channel.Keyframe(time, q.Z));
		}
		public void AddPosition(float time, Vertex v) {
			anim[ChannelType.Pos_x].SetKeyframe(new Channel.Keyframe(time, v.X));
			anim[ChannelType.Pos_y].SetKeyframe(new Channel.Keyframe(time, v.Y));
			anim[ChannelType.Pos_z].SetKeyframe(new Channel.Keyframe(time, v.Z));
		}
		public void AddLookat(float time, Vertex v) {
			anim[ChannelType.Look_x].SetKeyframe(new Channel.Keyframe(time, v.X));
			anim[ChannelType.Look_y].SetKeyframe(new Channel.Keyframe(time, v.Y));
			anim[ChannelType.Look_z].SetKeyframe(new Channel.Keyframe(time, v.Z));
		}
		/// <summary>
		/// Blends between p2 and p3: t = 0 gives p2 and t = 1 gives p3, with p1 and p4 shaping the
		/// curve. For example, points 0, 1, 2, 3 at t = 0.5 give 0.5 * (2 + 1 + 0 + 0) = 1.5.
		/// </summary>
		public static float CatmullRomSpline(float p1, float p2, float p3, float p4, float t) {
			return 0.5f *
			       (
					(2.0f * p2) +
					(-p1 + p3) * t +
					(2.0f * p1 - 5 * p2 + 4 * p3 - p4) * t * t +
					(-p1 + 3 * p2 - 3 * p3 + p4) * t * t * t
					);
		}

		public void Draw() {
			// Texturing and blending are turned off so the path shows as a plain red line, and
			// they are turned back on after glEnd.
			Gl.glDisable(Gl.GL_TEXTURE_2D);
			Gl.glDisable(Gl.GL_BLEND);
			Gl.glLineWidth(4);
			Gl.glBegin(Gl.GL_LINE_STRIP);
			Gl.glColor3f(1, 0, 0);
			// The loop values are passed as absolute keyframe times, not as a 0 to 1 offset.
			for (float i = 0; i < 0.9; i += 0.1f) {
				Gl.glVertex3d(this[ChannelType.Pos_x].GetInterpolatedKeyframe(i),
						      this[ChannelType.Pos_y].GetInterpolatedKeyframe(i),
							  this[ChannelType.Pos_z].GetInterpolatedKeyframe(i));
			}
			// Resets the colour to white so that later drawing is not tinted red.
			Gl.glColor3f(1, 1, 1);
			Gl.glEnd();
			Gl.glEnable(Gl.GL_BLEND);
			Gl.glEnable(Gl.GL_TEXTURE_2D);
		}
	}
}
