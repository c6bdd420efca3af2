/*
 * Checks Matrix and Vertex against hand-worked vectors, comparing each coordinate to four decimal
 * places.
 */
using Talnetec.Glue;
using Talnetec.Glue.Math3d;
using Xunit;

namespace Talnetec.Tests {
	public class MathTests {
		private static void assertVertex(float x, float y, float z, Vertex v) {
			Assert.Equal(x, v.X, 4);
			Assert.Equal(y, v.Y, 4);
			Assert.Equal(z, v.Z, 4);
		}

		[Fact]
		public void AxisChangeTurns3dsZUpIntoOpenGlYUp() {
			Matrix axis = new Matrix();
			axis.Load3dsToOpenGL();
			// (x, y, z) becomes (x, z, -y), so (1, 2, 3) gives (1, 3, -2).
			assertVertex(1, 3, -2, axis * new Vertex(1, 2, 3));
		}

		[Fact]
		public void FileRowsTransposedPutTheLastRowInAsTranslation() {
			// as the loaders fill it: rows 0 to 3 of columns 0 to 2, then transpose
			Matrix m = new Matrix();
			float[,] rows = { { 0, 1, 0 }, { -1, 0, 0 }, { 0, 0, 1 }, { 10, 20, 30 } };
			for (int row = 0; row < 4; row++)
				for (int col = 0; col < 3; col++)
					m[row, col] = rows[row, col];
			// Transposing turns row 3, (10, 20, 30), into column 3, where the product adds it as
			// translation.
			m.Transpose();
			// a row-vector file: (1, 0, 0) times the rows is (0, 1, 0), then translated
			assertVertex(10, 21, 30, m * new Vertex(1, 0, 0));
		}

		[Fact]
		public void ProductAppliesTheRightMatrixFirst() {
			Matrix axis = new Matrix();
			axis.Load3dsToOpenGL();
			Matrix move = new Matrix();
			move[1, 3] = 5;
			// move adds 5 to y. move * axis turns first, giving (1, 3, -2), then moves to (1, 8,
			// -2). axis * move moves first, giving (1, 7, 3), then turns to (1, 3, -7).
			assertVertex(1, 8, -2, (move * axis) * new Vertex(1, 2, 3));
			assertVertex(1, 3, -7, (axis * move) * new Vertex(1, 2, 3));
		}

		[Fact]
		public void NormalizeGivesTheUnitVectorAndKeepsZero() {
			assertVertex(0.6f, 0, 0.8f, new Vertex(3, 0, 4).Normalize());
			assertVertex(0, 0, 0, new Vertex().Normalize());
		}
	}
}
