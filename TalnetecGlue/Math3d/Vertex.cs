/*
 * A 3D point or vector of floats. Its operators and Normalize return new instances and leave their
 * operands unchanged. glTranslate applies it as a translation to the current OpenGL matrix. The
 * default constructor gives (0, 0, 0).
 */
using System;
using Tao.OpenGl;

namespace Talnetec.Glue.Math3d {
	[Serializable]
	public class Vertex {
		public float X;
		public float Y;
		public float Z;

		public Vertex() {
		}

		public Vertex(float x, float y, float z) {
			X = x;
			Y = y;
			Z = z;
		}

		/// <summary>Returns the unit vector of this one; a zero vector stays zero.</summary>
		public Vertex Normalize() {
			float length = (float)Math.Sqrt(X * X + Y * Y + Z * Z);
			if (length == 0)
				return new Vertex();
			return new Vertex(X / length, Y / length, Z / length);
		}

		public static Vertex operator +(Vertex a, Vertex b) {
			return new Vertex(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		/// <summary>
		/// The product is computed in double, then each component is narrowed to float.
		/// </summary>
		public static Vertex operator *(Vertex v, double scale) {
			return new Vertex((float)(v.X * scale), (float)(v.Y * scale), (float)(v.Z * scale));
		}

		public void glTranslate() {
			Gl.glTranslatef(X, Y, Z);
		}

		public override string ToString() {
			return "(" + X + ", " + Y + ", " + Z + ")";
		}
	}
}
