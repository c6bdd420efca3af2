/*
 * Draws its meshes through one selected camera, and SelectCamera must succeed before Draw, since
 * Draw reads the selected camera. Draw sets a perspective from the camera's field of view and the
 * window's aspect ratio. It builds the view from the roll and a look-at, sets fog when the camera
 * asks for it, then draws every mesh at the same time value. DestroyInternalDataKeepDisplayList
 * passes the clearing on to each mesh.
 */
using System;
using System.Collections.Generic;
using Tao.OpenGl;
using Talnetec.Glue.Math3d;

namespace Talnetec.Glue.Mesh {
	/// <summary>
	/// Meshes, their materials and the cameras to draw them through.
	/// </summary>
	[Serializable]
	public class Scene {
		public Dictionary<string, Camera> Cameras = new Dictionary<string, Camera>();
		public Dictionary<string, Material> Materials = new Dictionary<string, Material>();
		public List<Mesh> Meshes = new List<Mesh>();

		private Camera camera;

		public void SelectCamera(string name) {
			// On a miss TryGetValue sets camera to null before the throw, so the previous
			// selection is lost.
			if (!Cameras.TryGetValue(name, out camera))
				throw new Exception("scene has no camera named " + name);
		}

		/// <summary>
		/// Draws through the selected camera at time, the 0..1 fraction of the whole animation.
		/// Both matrices are given back as they were, and fog is off again, for the effects drawn after.
		/// </summary>
		public void Draw(float time) {
			Keyframer path = camera.Path;
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glPushMatrix();
			Gl.glLoadIdentity();
			// The aspect ratio is width over height in double, so 1024x768 gives 1.333.
			Glu.gluPerspective(camera.Fov, (double)Configuration.Width / Configuration.Height, camera.ClipNear, camera.ClipFar);
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glPushMatrix();
			Gl.glLoadIdentity();
			// Because the rotation is applied before the look-at, it turns the finished view about
			// the viewing direction.
			Gl.glRotatef(path[Keyframer.ChannelType.Roll].GetInterpolatedKeyframeNormalized(time), 0, 0, 1);
			Glu.gluLookAt(
				path[Keyframer.ChannelType.Pos_x].GetInterpolatedKeyframeNormalized(time),
				path[Keyframer.ChannelType.Pos_y].GetInterpolatedKeyframeNormalized(time),
				path[Keyframer.ChannelType.Pos_z].GetInterpolatedKeyframeNormalized(time),
				path[Keyframer.ChannelType.Look_x].GetInterpolatedKeyframeNormalized(time),
				path[Keyframer.ChannelType.Look_y].GetInterpolatedKeyframeNormalized(time),
				path[Keyframer.ChannelType.Look_z].GetInterpolatedKeyframeNormalized(time),
				0, 1, 0);
			if (camera.FogEnabled) {
				Gl.glEnable(Gl.GL_FOG);
				Gl.glFogfv(Gl.GL_FOG_COLOR, new float[] { camera.FogColor[0], camera.FogColor[1], camera.FogColor[2], 1 });
				// A nonzero FogExponential chooses GL_EXP, and OpenGL then ignores the start and
				// end set below. Those two only shape linear fog.
				Gl.glFogi(Gl.GL_FOG_MODE, camera.FogExponential != 0 ? Gl.GL_EXP : Gl.GL_LINEAR);
				Gl.glFogf(Gl.GL_FOG_START, camera.FogNear);
				Gl.glFogf(Gl.GL_FOG_END, camera.FogFar);
			}
			foreach (Mesh mesh in Meshes)
				mesh.Draw(time);
			Gl.glDisable(Gl.GL_FOG);
			Gl.glPopMatrix();
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glPopMatrix();
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
		}

		public void DestroyInternalDataKeepDisplayList() {
			foreach (Mesh mesh in Meshes)
				mesh.DestroyInternalDataKeepDisplayList();
		}
	}
}
