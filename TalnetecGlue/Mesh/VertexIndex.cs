using System;
using System.Collections.Generic;

namespace Talnetec.Glue.Mesh {
	/// <summary>One corner of a face: its vertex and one texture-coordinate index per channel.</summary>
	[Serializable]
	public class VertexIndex {
		public int Vertex;
		public List<int> UV = new List<int>();
	}
}
