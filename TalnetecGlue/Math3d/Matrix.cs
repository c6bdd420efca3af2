using System;

namespace Talnetec.Glue.Math3d {
	/// <summary>
	/// 4 by 4 matrix indexed [row, col], identity when new. It works on column vectors: the
	/// translation is column 3.
	/// </summary>
	[Serializable]
	public class Matrix {
		private float[,] m = new float[4, 4];

		public Matrix() {
			for (int i = 0; i < 4; i++)
				m[i, i] = 1;
		}

		public float this[int row, int col] {
			get { return m[row, col]; }
			set { m[row, col] = value; }
		}

		public void Transpose() {
			for (int row = 0; row < 4; row++) {
				for (int col = row + 1; col < 4; col++) {
					float swap = m[row, col];
					m[row, col] = m[col, row];
					m[col, row] = swap;
				}
			}
		}

		/// <summary>
		/// Axis change from 3ds Max (Z up) to OpenGL (Y up): (x, y, z) becomes (x, z, -y).
		/// </summary>
		public void Load3dsToOpenGL() {
			m = new float[4, 4];
			m[0, 0] = 1;
			m[1, 2] = 1;
			m[2, 1] = -1;
			m[3, 3] = 1;
		}

		public static Matrix operator *(Matrix a, Matrix b) {
			Matrix product = new Matrix();
			for (int row = 0; row < 4; row++) {
				for (int col = 0; col < 4; col++) {
					float sum = 0;
					for (int i = 0; i < 4; i++)
						sum += a[row, i] * b[i, col];
					product[row, col] = sum;
				}
			}
			return product;
		}

		/// <summary>Transforms v as a point: the translation is applied.</summary>
		public static Vertex operator *(Matrix a, Vertex v) {
			return new Vertex(
				a[0, 0] * v.X + a[0, 1] * v.Y + a[0, 2] * v.Z + a[0, 3],
				a[1, 0] * v.X + a[1, 1] * v.Y + a[1, 2] * v.Z + a[1, 3],
				a[2, 0] * v.X + a[2, 1] * v.Y + a[2, 2] * v.Z + a[2, 3]);
		}

		public override string ToString() {
			string s = "";
			for (int row = 0; row < 4; row++)
				s += "[" + m[row, 0] + " " + m[row, 1] + " " + m[row, 2] + " " + m[row, 3] + "]\n";
			return s;
		}
	}
}
