/*
 * Scales a 3x3 matrix so that each of its columns sums to a chosen white value.
 * BalanceMatrixForWhite sets up one equation per column, with one unknown scale per row, and
 * solves them by elimination. SolveForXYZ pairs the first equation with each of the others to
 * remove X, solves the two equations left for Y and Z, and back-substitutes for X. Each
 * elimination step checks that the coefficients it cancelled match within 1e-7 and throws if they
 * do not.
 */
using System;

namespace Cal.CalIO {
    public static class MatrixCalculator {

        /// <summary>
        /// The matrix is changed in place. Example: rows [2,1,1], [1,2,1], [1,1,2] with unityValue
        /// 8 solve to X = Y = Z = 2, so every entry is doubled and each column sums to 8.
        /// </summary>
        public static void BalanceMatrixForWhite(double[,] matrix, double unityValue) {
            if(matrix.GetLength(0) != 3 || matrix.GetLength(1) != 3) {
                throw new Exception("Matrix must be a 3,3 array");
            }
            double outputWhite = unityValue;
            //                            unityValue, unityValue, unityValue,         X0,           X1,         X2,
            //                             0,0     , 0,1        ,0,2        ,            ,             ,  
            //                             1,0, 1,1, 1.2,         ,         X0,           X1,         X2,
            //                             2,0, 2,1, 2.2,         ,         X0,           X1,         X2} 
            //                                                              |             |          |
            //                                                           X0(r)          X1(g)       X2(b)


            double eq1_Sum          = outputWhite;
            // Equation j uses column j: matrix[0,j]*X + matrix[1,j]*Y + matrix[2,j]*Z =
            // unityValue.
            double eq1_X_Factor     = matrix[0,0];
            double eq1_Y_Factor     = matrix[1,0];
            double eq1_Z_Factor     = matrix[2,0];

            double eq2_Sum          = outputWhite;
            double eq2_X_Factor     = matrix[0,1];
            double eq2_Y_Factor     = matrix[1,1];
            double eq2_Z_Factor     = matrix[2,1];

            double eq3_Sum          = outputWhite;
            double eq3_X_Factor     = matrix[0,2];
            double eq3_Y_Factor     = matrix[1,2];
            double eq3_Z_Factor     = matrix[2,2];
                                       
            double X, Y, Z;
            SolveForXYZ(eq1_Sum,  eq1_X_Factor, eq1_Y_Factor, eq1_Z_Factor,
                        eq2_Sum,  eq2_X_Factor, eq2_Y_Factor, eq2_Z_Factor,
                        eq3_Sum,  eq3_X_Factor, eq3_Y_Factor, eq3_Z_Factor,
                 out X, out Y, out Z);

            // Row 0 is scaled by X, row 1 by Y and row 2 by Z, so column j now sums to the left
            // side of equation j, which equals unityValue.
            matrix[0,0] *= X;
            matrix[0,1] *= X;
            matrix[0,2] *= X;

            matrix[1,0] *= Y;
            matrix[1,1] *= Y;
            matrix[1,2] *= Y;

            matrix[2,0] *= Z;
            matrix[2,1] *= Z;
            matrix[2,2] *= Z;

        }

        private static void SolveForXYZ(double eq1_Sum, double eq1_X_Factor, double eq1_Y_Factor, double eq1_Z_Factor, 
                                        double eq2_Sum, double eq2_X_Factor, double eq2_Y_Factor, double eq2_Z_Factor, 
                                        double eq3_Sum, double eq3_X_Factor, double eq3_Y_Factor, double eq3_Z_Factor, out double X, out double Y, out double Z) {
            X = 1.0;
            Y = 1.0;
            Z = 1.0;
            double eq1_Sum1_x, eq1_Y1_x, eq1_Z1_x;

            // Both calls keep the first equation and pair it with the second and then the third,
            // giving two equations in Y and Z only.
            SolveFor_X(eq1_Sum, eq1_X_Factor, eq1_Y_Factor, eq1_Z_Factor, eq2_Sum, eq2_X_Factor, eq2_Y_Factor, eq2_Z_Factor, out eq1_Sum1_x, out eq1_Y1_x, out eq1_Z1_x);

            double eq2_Sum2_x, eq2_Y2_x, eq2_Z2_x;

            SolveFor_X(eq1_Sum, eq1_X_Factor, eq1_Y_Factor, eq1_Z_Factor, eq3_Sum, eq3_X_Factor, eq3_Y_Factor, eq3_Z_Factor, out eq2_Sum2_x, out eq2_Y2_x, out eq2_Z2_x);

            Solve(eq1_Sum1_x, eq1_Y1_x, eq1_Z1_x, eq2_Sum2_x, eq2_Y2_x, eq2_Z2_x, out Y, out Z);
            // X comes from putting the solved Y and Z back into the first equation.
            X = Solve(eq1_Sum, eq1_X_Factor, eq1_Y_Factor, eq1_Z_Factor, Y, Z);
        }

        /// <summary>
        /// Scales eq1 so its X coefficient matches eq2's, then subtracts eq2 to remove X. Example:
        /// 2X+4Y+6Z=10 against X+Y+Z=10 gives scale 2, then X+2Y+3Z=5, and the result Y+2Z=-5. In
        /// double arithmetic a zero X factor in eq2 gives an infinite scale factor rather than an
        /// exception.
        /// </summary>
        private static void SolveFor_X(double eq1_Sum, double eq1_X_Factor, double eq1_Y_Factor, double eq1_Z_Factor,
                               double eq2_Sum, double eq2_X_Factor, double eq2_Y_Factor, double eq2_Z_Factor,
                               out double Sum, out double Y_Factor, out double Z_Factor) {
            double scaleFactor = eq1_X_Factor / eq2_X_Factor;
            double new_eq1_Sum = eq1_Sum / scaleFactor;
            double new_eq1_XFactor = eq1_X_Factor / scaleFactor;
            double new_eq1_YFactor = eq1_Y_Factor / scaleFactor;
            double new_eq1_ZFactor = eq1_Z_Factor / scaleFactor;
            if (Math.Abs(new_eq1_XFactor - eq2_X_Factor) > 0.0000001) {
                throw new Exception("Did my Math wrong");
            }
            Sum = new_eq1_Sum - eq2_Sum;
            Y_Factor = new_eq1_YFactor - eq2_Y_Factor;
            Z_Factor = new_eq1_ZFactor - eq2_Z_Factor;
        }

        /// <summary>
        /// Removes Y to find Z, then, when both equations have a Z term, removes Z in the same way
        /// to find Y.
        /// </summary>
        private static void Solve(double eq1_Sum, double eq1_Y_Factor, double eq1_z_Factor,
                                  double eq2_Sum, double eq2_Y_Factor, double eq2_z_Factor,
                                  out double Y, out double Z) {

            // Dividing eq1 by this ratio makes its Y coefficient equal eq2's, which the check
            // below confirms before the equations are subtracted.
            double scaleFactor = eq1_Y_Factor / eq2_Y_Factor;
            double new_eq1_Sum = eq1_Sum / scaleFactor;
            double new_eq1_YFactor = eq1_Y_Factor / scaleFactor;
            double new_eq1_ZFactor = eq1_z_Factor / scaleFactor;
            double res = new_eq1_YFactor - eq2_Y_Factor;
            if (Math.Abs(res) > 0.0000001) {
                throw new Exception("Did my Math wrong");
            }
            double newSum = new_eq1_Sum - eq2_Sum;
            double new_Z_Factor = new_eq1_ZFactor - eq2_z_Factor;
            Z = newSum / new_Z_Factor;

            // With no Z term in the first equation, Y comes straight from it.
            if (eq1_z_Factor == 0) {
                Y = eq1_Sum / eq1_Y_Factor;
                return;
            }

            // The second pass lines up the Z coefficients instead, so subtracting leaves Y alone.
            scaleFactor = eq1_z_Factor / eq2_z_Factor;
            new_eq1_Sum = eq1_Sum / scaleFactor;
            new_eq1_YFactor = eq1_Y_Factor / scaleFactor;
            new_eq1_ZFactor = eq1_z_Factor / scaleFactor;

            new_Z_Factor = new_eq1_ZFactor - eq2_z_Factor;

            if (Math.Abs(new_Z_Factor) > 0.0000001) {
                throw new Exception("Did my Math wrong");
            }
            newSum = new_eq1_Sum - eq2_Sum;
            double new_Y_factor = new_eq1_YFactor - eq2_Y_Factor;
            Y = newSum / new_Y_factor;
        }

        /// <summary>
        /// Back-substitution: X = (Sum - Y_Factor*Y - Z_Factor*Z) / X_Factor, e.g. (8 - 2 - 2) / 2
        /// = 2 for the balanced example above.
        /// </summary>
        private static double Solve(double Sum, double X_Factor, double Y_Factor, double Z_Factor, double Y, double Z) {
            double x = Y_Factor * Y;
            double y = Z_Factor * Z;
            return (Sum - x - y) / X_Factor;
        }


    }
}
