using System;

namespace ClientPlatform
{
    /// <summary>
    /// 3x3 colour matrix; row i holds the linear R, G, B drive of primary i (red, green, blue).
    /// A new instance is the identity.
    /// </summary>
    public class MatrixCMS
    {
        public double[,] Matrix { get; private set; }

        public MatrixCMS()
        {
            Matrix = new double[3, 3] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
        }

        /// <summary>
        /// Copies the values, so later edits of either matrix do not reach the other.
        /// </summary>
        public MatrixCMS(double[,] matrix) : this()
        {
            if (matrix != null)
                Array.Copy(matrix, Matrix, 9);
        }

        /// <summary>
        /// Scales each row so that full drive of all three primaries (1,1,1) gives (1,1,1) again,
        /// keeping each primary's direction (chromaticity). Solves M^T s = (1,1,1) for the row
        /// scales s; a singular matrix is left as it is.
        /// </summary>
        public void BalanceMatrixWhite()
        {
            var m = Matrix;
            // Cramer's rule on the transpose.
            double det = Det(m[0, 0], m[1, 0], m[2, 0], m[0, 1], m[1, 1], m[2, 1], m[0, 2], m[1, 2], m[2, 2]);
            if (Math.Abs(det) < 1e-12)
                return;
            double s0 = Det(1, m[1, 0], m[2, 0], 1, m[1, 1], m[2, 1], 1, m[1, 2], m[2, 2]) / det;
            double s1 = Det(m[0, 0], 1, m[2, 0], m[0, 1], 1, m[2, 1], m[0, 2], 1, m[2, 2]) / det;
            double s2 = Det(m[0, 0], m[1, 0], 1, m[0, 1], m[1, 1], 1, m[0, 2], m[1, 2], 1) / det;
            double[] s = { s0, s1, s2 };
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 3; c++)
                    m[r, c] *= s[r];
        }

        private static double Det(double a, double b, double c, double d, double e, double f, double g, double h, double i)
        {
            return a * (e * i - f * h) - b * (d * i - f * g) + c * (d * h - e * g);
        }
    }
}
