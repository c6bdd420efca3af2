using System;
using System.Collections.Generic;
using Tao.OpenGl;
using Talnetec.Glue.Math3d;

namespace Talnetec.Glue.Mesh {
	[Serializable]
	public class Mesh {
		public Matrix LocalAxis = new Matrix();
		public List<Vertex> Vertices = new List<Vertex>();
		/// <summary>Texture coordinates, a list per channel.</summary>
		public List<List<TextureCoordinate>> Textures = new List<List<TextureCoordinate>>();
		public List<Face> Faces = new List<Face>();
		public Keyframer Animation = new Keyframer();

		[NonSerialized]
		private int displayList;
		[NonSerialized]
		private float[] axis;

		/// <summary>
		/// materials is the scene's table, that the faces' materials come from.
		/// </summary>
		public Mesh(Dictionary<string, Material> materials) {
		}

		/// <summary>
		/// Keeps the local axis in OpenGL's column order for Draw, and compiles the faces into a
		/// display list: each face with its material bound (diffuse on unit 0, lightmap on unit 1)
		/// and each corner with its texture coordinates per channel.
		/// </summary>
		public void MakeDisplayList() {
			axis = new float[16];
			for (int col = 0; col < 4; col++)
				for (int row = 0; row < 4; row++)
					axis[col * 4 + row] = LocalAxis[row, col];
			displayList = Gl.glGenLists(1);
			Gl.glNewList(displayList, Gl.GL_COMPILE);
			foreach (Face face in Faces) {
				face.Material.Bind();
				enableUnit(Gl.GL_TEXTURE1_ARB, face.Material.Lightmap != null);
				enableUnit(Gl.GL_TEXTURE0_ARB, face.Material.Diffuse != null);
				Gl.glBegin(Gl.GL_POLYGON);
				foreach (VertexIndex corner in face.data) {
					for (int channel = 0; channel < corner.UV.Count; channel++) {
						TextureCoordinate uv = Textures[channel][corner.UV[channel]];
						Gl.glMultiTexCoord2fARB(Gl.GL_TEXTURE0_ARB + channel, uv.U, uv.V);
					}
					Vertex v = Vertices[corner.Vertex];
					Gl.glVertex3f(v.X, v.Y, v.Z);
				}
				Gl.glEnd();
			}
			Gl.glEndList();
		}

		private static void enableUnit(int unit, bool enabled) {
			Gl.glActiveTextureARB(unit);
			if (enabled)
				Gl.glEnable(Gl.GL_TEXTURE_2D);
			else
				Gl.glDisable(Gl.GL_TEXTURE_2D);
		}

		/// <summary>
		/// Draws at time, the 0..1 fraction of the whole animation: the local axis, then its position,
		/// rotation and scale, which are in the file's axes as the vertices are, then the faces.
		/// </summary>
		public void Draw(float time) {
			if (displayList == 0)
				MakeDisplayList();
			Gl.glPushMatrix();
			Gl.glMultMatrixf(axis);
			new Vertex(at(Keyframer.ChannelType.Pos_x, time), at(Keyframer.ChannelType.Pos_y, time), at(Keyframer.ChannelType.Pos_z, time)).glTranslate();
			new Quaternion(at(Keyframer.ChannelType.Rotation_x, time), at(Keyframer.ChannelType.Rotation_y, time),
				at(Keyframer.ChannelType.Rotation_z, time), at(Keyframer.ChannelType.Rotation_w, time)).glMul();
			Gl.glScalef(at(Keyframer.ChannelType.Scale_x, time), at(Keyframer.ChannelType.Scale_y, time), at(Keyframer.ChannelType.Scale_z, time));
			Gl.glCallList(displayList);
			Gl.glPopMatrix();
		}

		private float at(Keyframer.ChannelType channel, float time) {
			return Animation[channel].GetInterpolatedKeyframeNormalized(time);
		}

		public void DestroyInternalDataKeepDisplayList() {
			Vertices.Clear();
			Textures.Clear();
			Faces.Clear();
		}
	}
}
