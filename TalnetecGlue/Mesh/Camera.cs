using System;
using Talnetec.Glue.Math3d;

namespace Talnetec.Glue.Mesh {
	/// <summary>
	/// Target camera: Path holds its position, look-at and roll keys.
	/// </summary>
	[Serializable]
	public class Camera {
		public string Name;
		public float ClipNear;
		public float ClipFar;
		/// <summary>Vertical field of view in degrees.</summary>
		public float Fov;
		public Keyframer Path = new Keyframer();
		public Vertex Position = new Vertex();

		public bool FogEnabled;
		public float[] FogColor = new float[3];
		/// <summary>Not 0: exponential fog; 0: linear from FogNear to FogFar.</summary>
		public int FogExponential;
		public float FogNear;
		public float FogFar;
	}
}
