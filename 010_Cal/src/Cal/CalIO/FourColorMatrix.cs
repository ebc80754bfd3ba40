using System;
using System.Linq;

namespace Cal.CalIO {
    /// <summary>
    /// Builds a 3x3 matrix that maps one meter's XYZ readings onto a reference meter's. It uses
    /// red, green, blue and white read by both meters.
    /// </summary>
    public static class FourColorMatrix {
        /// <summary>
        /// given inputs below, return a meter matrix.
        /// </summary>
        /// <param name="refWhite">xyZ asses white</param>
        /// <param name="refRed">xyZ as read by the reference device</param>
        /// <param name="refGreen">xyZ as read by the reference device</param>
        /// <param name="refBlue">xyZ as read by the reference device</param>
        /// <param name="measWhite">xyZ assess white</param>
        /// <param name="measRed">xyZ as read by the measured device</param>
        /// <param name="measGreen">xyZ as read by the measured device</param>
        /// <param name="measBlue">xyZ as read by the measured device</param>
        /// <returns></returns>
        public static MeterProfile_XYZ CalculateMatrix(IXYZ refWhite, IXYZ refRed, IXYZ refGreen, IXYZ refBlue, IXYZ measWhite, IXYZ measRed, IXYZ measGreen, IXYZ measBlue) {
            double[,] matrixValues = CalculateMatrixDBL(refWhite, refRed, refGreen, refBlue, measWhite, measRed, measGreen, measBlue);

            // Offsets (I) are always 0. Row i of the computed matrix becomes output axis i (X, Y,
            // Z).
            MeterProfile_XYZ newMatrix = new MeterProfile_XYZ() {
                X = { I = 0.0, X = matrixValues[0, 0], Y = matrixValues[0, 1], Z = matrixValues[0, 2] },
                Y = { I = 0.0, X = matrixValues[1, 0], Y = matrixValues[1, 1], Z = matrixValues[1, 2] },
                Z = { I = 0.0, X = matrixValues[2, 0], Y = matrixValues[2, 1], Z = matrixValues[2, 2] }
            };

            return newMatrix;
        }
        public static double[,] CalculateMatrixDBL(IXYZ refWhite, IXYZ refRed, IXYZ refGreen, IXYZ refBlue, IXYZ measWhite, IXYZ measRed, IXYZ measGreen, IXYZ measBlue) {
            // The flip layout puts each primary's chromaticity in a column (0 red, 1 green, 2
            // blue), which is what Gen_RGB_Matrix expects.
            double[,] refMatrix = ConvertTo_xyz_Array_flip(refRed, refGreen, refBlue);
            double[,] measMatrix = ConvertTo_xyz_Array_flip(measRed, measGreen, measBlue);

            return CalculateColor(refMatrix, refWhite, measMatrix, measWhite);
        }
        /// <summary>
        /// takes a sample of xyZ, as passed into the function, and processes it by the given profile
        /// to return an xyZ result.
        /// </summary>
        /// <param name="matrix">2d array of doubles in the pattern [newX][oldX]. NOTE: THIS MATRIX IS ALREADY TRANSPOSED!!! Make sure to create it as such upon generation.</param>
        /// <param name="read">the xyZ reading to process</param>
        /// <returns></returns>
        public static XYZ CorrectXYZ(double[,] matrix, IXYZ read) {
            //Note: matrix has already been transposed for easier calculation
            if (matrix.GetLength(0) != 3 || matrix.GetLength(1) != 3) {
                throw new ArgumentOutOfRangeException("matrix must be a 3x3");
            }

            double x0, y0, z0;

            Formulas.xyz(read.X, read.Y, read.Z, out x0, out y0, out z0);

            // The result is the matrix times raw (X, Y, Z). The returned Y is therefore the
            // corrected Y, not read.Y.
            Tuple<double, double, double> result = Formulas.MultiplyByMatrix(matrix, read.X, read.Y, read.Z);

            Formulas.XZ(result.Item1, result.Item2, read.Y, out double newX, out double newZ);

            return new XYZ(result.Item1, result.Item2, result.Item3);

        }
        public static XnYnZn CorrectXYZ(double[,] matrix, IXnYnZn read) {
            // Same correction as for XYZ, applied to the normalized Xn, Yn, Zn values.
            Tuple<double, double, double> result = CorrectXYZ(matrix, read.Xn, read.Yn, read.Zn);

            return new XnYnZn(result.Item1, result.Item2, result.Item3);
        }
        private static Tuple<double, double, double> CorrectXYZ(double[,] matrix, double X, double Y, double Z) {
            //Note: matrix has already been transposed for easier calculation
            if (matrix.GetLength(0) != 3 || matrix.GetLength(1) != 3) {
                throw new ArgumentOutOfRangeException("matrix must be a 3x3");
            }

            double x0, y0, z0;

            Formulas.xyz(X, Y, Z, out x0, out y0, out z0);

            Tuple<double, double, double> result = Formulas.MultiplyByMatrix(matrix, X, Y, Z);

            Formulas.XZ(result.Item1, result.Item2, Y, out double newX, out double newZ);

            return new Tuple<double, double, double>(result.Item1, result.Item2, result.Item3);

        }
        /// <summary>
        /// Row per primary, the transpose of ConvertTo_xyz_Array_flip.
        /// </summary>
        public static double[,] ConvertTo_xyz_Array(IXYZ Red, IXYZ Green, IXYZ Blue) {
            double[,] matrix = new double[3, 3];

            double x, y, z;

            Formulas.xyz(Red.X, Red.Y, Red.Z, out x, out y, out z);
            matrix[0, 0] = x;
            matrix[0, 1] = y;
            matrix[0, 2] = z;

            Formulas.xyz(Green.X, Green.Y, Green.Z, out x, out y, out z);
            matrix[1, 0] = x;
            matrix[1, 1] = y;
            matrix[1, 2] = z;

            Formulas.xyz(Blue.X, Blue.Y, Blue.Z, out x, out y, out z);
            matrix[2, 0] = x;
            matrix[2, 1] = y;
            matrix[2, 2] = z;

            return matrix;
        }
        /// <summary>
        /// This exists only for matrix array ordering used later in calculations
        /// </summary>
        /// <param name="Red"></param>
        /// <param name="Green"></param>
        /// <param name="Blue"></param>
        /// <returns></returns>
        public static double[,] ConvertTo_xyz_Array_flip(IXYZ Red, IXYZ Green, IXYZ Blue) {
            double[,] matrix = new double[3, 3];

            double x, y, z;

            Formulas.xyz(Red.X, Red.Y, Red.Z, out x, out y, out z);
            matrix[0, 0] = x;
            matrix[1, 0] = y;
            matrix[2, 0] = z;

            Formulas.xyz(Green.X, Green.Y, Green.Z, out x, out y, out z);
            matrix[0, 1] = x;
            matrix[1, 1] = y;
            matrix[2, 1] = z;

            Formulas.xyz(Blue.X, Blue.Y, Blue.Z, out x, out y, out z);
            matrix[0, 2] = x;
            matrix[1, 2] = y;
            matrix[2, 2] = z;

            return matrix;
        }
        /// <summary>
        /// Does the matrix calculation... apparently, as taken from the SDK
        /// </summary>
        /// <param name="ref_xyz"></param>
        /// <param name="refWhite"></param>
        /// <param name="meas_xyz"></param>
        /// <param name="measWhite"></param>
        /// <returns></returns>
        public static double[,] CalculateColor(double[,] ref_xyz, IXYZ refWhite, double[,] meas_xyz, IXYZ measWhite) {
            double[,] refMatrix = Gen_RGB_Matrix(ref_xyz, refWhite);

            double[,] subjectMatrix;

            // The inverse maps measured XYZ to primary weights. Multiplying by the reference
            // matrix then maps those weights to reference XYZ.
            Tuple<double[,], double> measDet = Formulas.CreateInverseMatrix(Gen_RGB_Matrix(meas_xyz, measWhite), out subjectMatrix);

            double[,] resultMatrix = Formulas.MultiplyMatricies(refMatrix, subjectMatrix);

            // Scales the whole matrix so the measured white, once corrected, has the reference
            // white's Y. E.g. if row 1 applied to measured white gives 95 and refWhite.Y is 100,
            // every entry is multiplied by 100/95 ≈ 1.0526. A zero denominator makes every entry
            // infinite or NaN.
            double factor = refWhite.Y / (resultMatrix[1, 0] * measWhite.X + resultMatrix[1, 1] * measWhite.Y + resultMatrix[1, 2] * measWhite.Z);
            for (int i = 0; i < 3; i++) {
                for (int j = 0; j < 3; j++) {
                    resultMatrix[i, j] *= factor;
                }
            }

            return resultMatrix;
        }
        /// <summary>
        /// Scales each primary column so the three columns sum to the white chromaticity. That
        /// weighting is only relative; the absolute level is fixed by the factor in CalculateColor.
        /// </summary>
        private static double[,] Gen_RGB_Matrix(double[,] xyzMatrix, IXYZ white) {
            double[,] matrix;

            Tuple<double[,], double> data = Formulas.CreateInverseMatrix(xyzMatrix, out matrix);

            double x, y, z;
            Formulas.xyz(white.X, white.Y, white.Z, out x, out y, out z);

            // Solves for the per-primary weights s in xyzMatrix * s = white xyz.
            Tuple<double, double, double> st = Formulas.MultiplyByMatrix(matrix, x, y, z);

            double[,] whitePoint = xyzMatrix;

            double[,] vector_Diagonal = new double[3, 3];
            vector_Diagonal[0, 0] = st.Item1;
            vector_Diagonal[1, 1] = st.Item2;
            vector_Diagonal[2, 2] = st.Item3;

            return Formulas.MultiplyMatricies(whitePoint, vector_Diagonal);
        }
    }
}
