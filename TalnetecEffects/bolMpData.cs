/*
 * Mesh that bolmp draws: a placeholder octahedron of radius 40 around the origin, which bolmp's
 * own transform (85 units in front of its perspective) shows whole. Face indices are 1-based.
 */
namespace Talnetec.Effects {
	public static class bolMpData {
		public static double[,] vertices = {
			{ 40, 0, 0 }, { -40, 0, 0 }, { 0, 40, 0 }, { 0, -40, 0 }, { 0, 0, 40 }, { 0, 0, -40 }
		};
		public static double[,] normals = {
			{ 1, 0, 0 }, { -1, 0, 0 }, { 0, 1, 0 }, { 0, -1, 0 }, { 0, 0, 1 }, { 0, 0, -1 }
		};
		public static double[,] texcoords = {
			{ 1, 0.5 }, { 0, 0.5 }, { 0.5, 1 }, { 0.5, 0 }, { 0.5, 0.5 }, { 0, 0 }
		};
		public static int[,] facesv = {
			{ 1, 3, 5 }, { 2, 5, 3 }, { 1, 5, 4 }, { 2, 4, 5 }, { 1, 6, 3 }, { 2, 3, 6 }, { 1, 4, 6 }, { 2, 6, 4 }
		};
		public static int[,] facest = facesv;
	}
}
