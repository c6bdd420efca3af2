using System;
using Tao.OpenGl;

namespace Talnetec.Glue.Math3d {
	public class Quaternion {
		public float X;
		public float Y;
		public float Z;
		public float W;

		/**
		 * Empty constructor. Initializes all pararameters to 0.
		 */
		public Quaternion() {
		}

		public Quaternion Normalize() {
			float norm = (float)Math.Sqrt(this.X * this.X + this.Y * this.Y + this.Z * this.Z + this.W * this.W);
			if (norm != 0) {
				this.X /= norm;
				this.Y /= norm;
				this.Z /= norm;
				this.W /= norm;
			}
			return this;
		}

		/**
		 * Convenience constructor for creating a new Quaternion.
		 * @param x
		 * @param y
		 * @param z
		 * @param w
		 */
		public Quaternion(float x, float y, float z, float w) {
			this.X = x;
			this.Y = y;
			this.Z = z;
			this.W = w;
		}

		/** multiply two quaternions */
		public static Quaternion operator *(Quaternion q1, Quaternion q2) {
			Quaternion q = new Quaternion();
			q.W = q1.W * q2.W - q1.X * q2.X - q1.Y * q2.Y - q1.Z * q2.Z;
			q.X = q1.W * q2.X + q1.X * q2.W + q1.Y * q2.Z - q1.Z * q2.Y;
			q.Y = q1.W * q2.Y + q1.Y * q2.W + q1.Z * q2.X - q1.X * q2.Z;
			q.Z = q1.W * q2.Z + q1.Z * q2.W + q1.X * q2.Y - q1.Y * q2.X;
			return q;
		}

		/** convert a quaternion into a rotation matrix */
		public Matrix ToMatrix() {
			Matrix m = new Matrix();
			m[0, 0] = 1 - 2 * Y * Y - 2 * Z * Z;
			m[1, 0] = 2 * X * Y - 2 * W * Z;
			m[2, 0] = 2 * X * Z + 2 * W * Y;

			m[0, 1] = 2 * X * Y + 2 * W * Z;
			m[1, 1] = 1 - 2 * X * X - 2 * Z * Z;
			m[2, 1] = 2 * Y * Z - 2 * W * X;

			m[0, 2] = 2 * X * Z - 2 * W * Y;
			m[1, 2] = 2 * Y * Z + 2 * W * X;
			m[2, 2] = 1 - 2 * X * X - 2 * Y * Y;

			return m;
		}

		public Vertex Euler {
			get {
				Vertex retval = new Vertex();
				retval.X = (float)Math.Atan(2.0 * (W * Z - X * Y)
						/ (W * W + X * X - Y * Y - Z * Z));
				retval.Y = (float)Math.Asin(2.0 * (W * Y + X * Z));
				retval.Z = (float)Math.Atan(2.0 * (W * X - Y * Z)
						/ (W * W - X * X - Y * Y + Z * Z));
				return retval;
			}
			set {
				throw new Exception("Not implemented");
			}
		}

		/**
		 * <p>Loads pitch, yaw and roll into this Quaternion.</p>
		*/
		public void LoadEuler(float yaw, float pitch, float roll) {
			float z_d2 = (float)Math.Cos(yaw / 2.0);
			float y_d2 = (float)Math.Cos(pitch / 2.0);
			float x_d2 = (float)Math.Cos(roll / 2.0);
			float z_s2 = (float)Math.Sin(yaw / 2.0);
			float y_s2 = (float)Math.Sin(pitch / 2.0);
			float x_s2 = (float)Math.Sin(roll / 2.0);

			/** quad for x rotation */
			Quaternion q1 =  new Quaternion(z_s2, 0, 0, z_d2);
			/** quad for y rotation */
			Quaternion q2 = new Quaternion(0, y_s2, 0, y_d2);
			/** quad for z rotation */
			Quaternion q3 = new Quaternion(0, 0, x_s2, x_d2);

			/** overall orientation is x followed by y followed by z */
			Quaternion q = q1 * q2 * q3;

			this.X = q.X;
			this.Y = q.Y;
			this.Z = q.Z;
			this.W = q.W;
		}

		/**
		 * Loads this Quaternion in OpenGL
		 */
		public void glMul() {
			Normalize();
			float n = this.X * this.X + this.Y * this.Y + this.Z * this.Z;
			if (n == 0) {
				return;
			}
			Gl.glRotated(Math.Acos(this.W) * 2 * 360 / (Math.PI * 2), this.X / n, this.Y / n, this.Z / n);
		}
	}
}
