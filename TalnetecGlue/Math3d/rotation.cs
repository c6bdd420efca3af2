/*
 * Holds rotation angles plus roll and an up value, applies them to the current OpenGL matrix, and
 * supports componentwise negation, scaling, addition and subtraction.
 */
using Tao.OpenGl;
using Talnetec.Glue.Math3d;

namespace Talnetec.Glue.Math3d {
	public class Rotation {
		public float UpVector;
		public float X;
		public float Y;
		public float Z;
		public float Roll;

		public Rotation() {
		}

		public Rotation(float roll, float upVector, float x, float y, float z) {
			this.UpVector = upVector;
			this.X = x;
			this.Y = y;
			this.Z = z;
			this.Roll = roll;
		}

		/// <summary>
		/// Each glRotated post-multiplies the matrix, so vertices turn by Roll first, then by Z, Y
		/// and finally X. UpVector is not used here.
		/// </summary>
		public void glLoad() {
			Gl.glRotated(X, 1, 0, 0);
			Gl.glRotated(Y, 0, 1, 0);
			Gl.glRotated(Z, 0, 0, 1);
			Gl.glRotated(Roll, 0, 0, 1);
		}

		public static Rotation operator -(Rotation v) {
			return new Rotation(-v.Roll, -v.UpVector, -v.X, -v.Y, -v.Z);
		}

		public static Rotation operator *(Rotation v, float scale) {
			return new Rotation(v.Roll * scale, v.UpVector * scale, v.X * scale,
					v.Y * scale, v.Z * scale);
		}

		public static Rotation operator *(float scale, Rotation v) {
			return new Rotation(v.Roll * scale, v.UpVector * scale, v.X * scale,
					v.Y * scale, v.Z * scale);
		}

		public static Rotation operator -(Rotation v1, Rotation v2) {
			return new Rotation(v1.Roll - v2.Roll, v1.UpVector - v2.UpVector, v1.X - v2.X, v1.Y - v2.Y, v1.Z - v2.Z);
		}

		public static Rotation operator +(Rotation v1, Rotation v2) {
			return new Rotation(v1.Roll + v2.Roll, v1.UpVector + v2.UpVector, v1.X + v2.X, v1.Y + v2.Y, v1.Z + v2.Z);
		}

		/// <summary>
		/// Roll and UpVector are left out of the text.
		/// </summary>
		public override string ToString() {
			return "x:" + X + "y:" + Y + "z:" + Z + "\n";
		}
	}
}
