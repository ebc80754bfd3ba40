/*
 * Derives a 3×3 correction matrix from paired reference and measured XYZ readings of white, red,
 * green and blue, and applies such a matrix to single readings. CalculateMatrix and CalculateColor
 * take the four readings of each set as rows of a 4×3 array and pass both arrays to
 * CreateCorrectionMatrix, which chains transpose, multiply and inv. CalculateColor then repacks
 * the result column by column into a MeterProfile_XYZ. The CorrectXYZ overloads multiply a
 * reading, taken as a row vector, by such a matrix.
 */
using System;
using System.Windows.Media;

namespace Cal.CalIO
{
    public static partial class FourColorMatrixDepracated
    {

        public static double[,] CalculateMatrix(IXYZ refWhite, IXYZ refRed, IXYZ refGreen, IXYZ refBlue,
                                                IXYZ measWhite, IXYZ measRed, IXYZ measGreen, IXYZ measBlue)
        {
            double[,] refArray = (ConvertToArray(refWhite, refRed, refGreen, refBlue));
            double[,] measArray = (ConvertToArray(measWhite, measRed, measGreen, measBlue));

            return CreateCorrectionMatrix(refArray, measArray);
        }

        /// <summary>
        /// Rows are white, red, green, blue and columns are X, Y, Z; CreateCorrectionMatrix relies
        /// on both arrays sharing this layout.
        /// </summary>
        public static double[,] ConvertToArray(IXYZ White, IXYZ Red, IXYZ Green, IXYZ Blue)
        {
            return new double[,] { { White.X, White.Y, White.Z },
                                  { Red.X, Red.Y, Red.Z },
                                  { Green.X, Green.Y, Green.Z },
                                  { Blue.X, Blue.Y, Blue.Z } };
        }

        public static MeterProfile_XYZ CalculateColor(double[,] ref_XYZ, double[,] target_XYZ)
        {
            double[,] refArray = ref_XYZ;
            double[,] measArray = target_XYZ;

            double[,] correctionMatrix = CreateCorrectionMatrix(refArray, measArray);

            return new MeterProfile_XYZ()
            {
                X = { I = 0, X = correctionMatrix[0, 0], Y = correctionMatrix[1, 0], Z = correctionMatrix[2, 0] },
                Y = { I = 0, X = correctionMatrix[0, 1], Y = correctionMatrix[1, 1], Z = correctionMatrix[2, 1] },
                Z = { I = 0, X = correctionMatrix[0, 2], Y = correctionMatrix[1, 2], Z = correctionMatrix[2, 2] }
            };
        }

        /// <summary>
        /// With T the measured array and R the reference array, both 4×3, this computes
        /// inv(TᵀT)·(RᵀT)ᵀ, which is inv(TᵀT)·TᵀR in normal-equation form, giving a 3×3 result. inv
        /// works on the freshly built product array, so the caller's arrays are not overwritten.
        /// </summary>
        private static double[,] CreateCorrectionMatrix(double[,] refMatrix, double[,] targetMatrix)
        {
            double[,] inverseNormalMatrix;
            inverseNormalMatrix = inv(multiply(transpose(targetMatrix), targetMatrix));
            return multiply(inverseNormalMatrix, transpose(multiply(transpose(refMatrix), targetMatrix)));
        }

        static double[,] transpose(double[,] m)
        {
            // Rows and columns swap, so a 4×3 input gives a 3×4 result.
            int r = m.GetLength(1);
            int c = m.GetLength(0);

            double[,] t = new double[r, c];

            for (int i = 0; i < r; i++)
            {
                for (int j = 0; j < c; j++)
                {
                    t[i, j] = m[j, i];
                }
            }
            return t;
        }

        static double[,] multiply(double[,] a, double[,] b)
        {
            // Inner sizes must agree: a 3×4 times a 4×3 passes and yields 3×3, while two 4×3
            // arrays throw here.
            if (a.GetLength(1) != b.GetLength(0))
                throw new ArgumentOutOfRangeException("b", "Dimensions aren't transpose of a");
            double sum;
            int n = a.GetLength(0), p = a.GetLength(1), m = b.GetLength(1);
            double[,] c = new double[n, m];
            for (long i = 0; i < n; ++i)
                for (long j = 0; j < m; ++j)
                {
                    sum = 0;
                    for (long k = 0; k < p; ++k)
                        sum += a[i, k] * b[k, j];
                    c[i, j] = sum;
                }
            return c;
        }

        static double[,] inv(double[,] a)
        {
            double n = a.GetLength(0);
            if (a.GetLength(1) != n)
                throw new
                  InvalidOperationException
                  ("INVERSE: matrix a not square\n");
            // b refers to the same array as a, and sweep works in place, so the argument itself is
            // overwritten and returned.
            double[,] b = a;
            b = sweep(0, b.GetLength(0) - 1, b);
            return b;
        }

        /// <summary>
        /// Sweep operator over pivots k1..k2, in place; sweeping every pivot leaves the inverse.
        /// </summary>
        static double[,] sweep(long k1, long k2, double[,] a)
        {
            long n = a.GetLength(0);
            for (long k = k1; k <= k2; ++k)
            {
                // Each pivot is read from the array as already updated by earlier pivots; an exact
                // zero throws, while any nonzero value, however small, is divided by.
                double d = a[k, k];
                if (d == 0)
                    throw new InvalidOperationException("SWEEP: singular matrix\n");
                for (long i = 0; i < n; ++i)
                    for (long j = 0; j < n; ++j)
                        if (i != k && j != k)
                            a[i, j] -= a[i, k] * a[k, j] / d;
                for (long i = 0; i < n; ++i)
                    if (i != k)
                        a[i, k] = -a[i, k] / d;
                for (long j = 0; j < n; ++j)
                    if (j != k)
                        a[k, j] = a[k, j] / d;
                // A 1×1 array [[4]] ends as [[0.25]].
                a[k, k] = 1.0 / d;
            }
            return a;
        }

        /// <summary>
        /// Correct XYZ values with provided Matrix
        /// </summary>
        public static XYZ CorrectXYZ(double[,] matrix, IXYZ read)
        {
            if (matrix.GetLength(0) != 3 || matrix.GetLength(1) != 3)
            {
                throw new ArgumentOutOfRangeException("matrix must be a 3x3");
            }
            // Each output uses one matrix column, so this is the reading as a row vector times the
            // matrix; an identity matrix returns the reading unchanged.
            double x = (matrix[0, 0] * read.X) + (matrix[1, 0] * read.Y) + (matrix[2, 0] * read.Z);
            double y = (matrix[0, 1] * read.X) + (matrix[1, 1] * read.Y) + (matrix[2, 1] * read.Z);
            double z = (matrix[0, 2] * read.X) + (matrix[1, 2] * read.Y) + (matrix[2, 2] * read.Z);
            return(new XYZ(x, y, z));
        }

        /// <summary>
        /// Same column-wise product as the XYZ overload, applied to normalized components and
        /// returning an XnYnZn.
        /// </summary>
        public static XnYnZn CorrectXYZ(double[,] matrix, IXnYnZn read)
        {
            if (matrix.GetLength(0) != 3 || matrix.GetLength(1) != 3)
            {
                throw new ArgumentOutOfRangeException("matrix must be a 3x3");
            }
            double x = (matrix[0, 0] * read.Xn) + (matrix[1, 0] * read.Yn) + (matrix[2, 0] * read.Zn);
            double y = (matrix[0, 1] * read.Xn) + (matrix[1, 1] * read.Yn) + (matrix[2, 1] * read.Zn);
            double z = (matrix[0, 2] * read.Xn) + (matrix[1, 2] * read.Yn) + (matrix[2, 2] * read.Zn);
            return (new XnYnZn(x, y, z));
        }
    }

}
