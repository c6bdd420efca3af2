/*
 * Serializable pair of float texture coordinates, U and V.
 */
using System;

namespace Talnetec.Glue.Mesh {
	[Serializable]
	public class TextureCoordinate {
		public float U;
		public float V;
	}
}
