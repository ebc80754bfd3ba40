/*
 * Derives colorimetric values for a CalGamut and writes them back into it: secondary
 * chromaticities by line intersection, primary and secondary luminances by solving a 3x3 linear
 * system, and a 3x3 matrix from the primaries and the white point. Every public method reads and
 * changes the same target gamut, so the results depend on call order. PopuluateSecondaries sums
 * the primaries' Yn as they stand, while PopulateYn sets all six luminances itself. SolveForXYZ is
 * a hand-written elimination: it removes X twice, solves the remaining pair for Y and Z, then
 * substitutes back.
 */
namespace Cal.CalIO {
    using System;

    public class GamutCalculator {
        private readonly CalGamut TargetGamut;

        public GamutCalculator(CalGamut targetGamut) {
            // Rejects a null target at construction, since every method dereferences it.
            if (targetGamut == null) { throw new Exception("target gamut cannot be null"); }

            this.TargetGamut = targetGamut;
        }

        /// <summary>
        /// Each secondary lies where the line from white through the opposite primary meets the
        /// edge between the other two primaries. Cyan uses the line through red onto green–blue,
        /// magenta the line through green onto blue–red, and yellow the line through blue onto
        /// green–red. The coordinates are written even when an intersection fails, and
        /// SecondariesMiscalculation records whether any of the three failed.
        /// </summary>
        public void PopuluateSecondaries() {
            double cyanSlope;
            double cyanYIntercept;
            Formulas.GetSlopeAndYIntercept(TargetGamut.White.x, TargetGamut.White.y, TargetGamut.Red.x, TargetGamut.Red.y, out cyanSlope, out cyanYIntercept);
            double sCyan_x, sCyan_y;
            var isCyanOK = Formulas.FindIntersection(cyanSlope, cyanYIntercept, TargetGamut.Green.x, TargetGamut.Green.y, TargetGamut.Blue.x, TargetGamut.Blue.y, out sCyan_x, out sCyan_y);
            TargetGamut.Cyan.x = sCyan_x;
            TargetGamut.Cyan.y = sCyan_y;
            // A secondary's luminance is the sum of its two primaries' Yn as currently stored.
            TargetGamut.Cyan.Yn = TargetGamut.Blue.Yn + TargetGamut.Green.Yn;

            double magentaSlope;
            double magentaYIntercept;
            Formulas.GetSlopeAndYIntercept(TargetGamut.White.x, TargetGamut.White.y, TargetGamut.Green.x, TargetGamut.Green.y, out magentaSlope, out magentaYIntercept);
            double s_m_x, s_m_y;
            var isMagentaOK = Formulas.FindIntersection(magentaSlope, magentaYIntercept, TargetGamut.Blue.x, TargetGamut.Blue.y, TargetGamut.Red.x, TargetGamut.Red.y, out s_m_x, out s_m_y);
            TargetGamut.Magenta.x = s_m_x;
            TargetGamut.Magenta.y = s_m_y;
            TargetGamut.Magenta.Yn = TargetGamut.Red.Yn + TargetGamut.Blue.Yn;

            double yellow_Slope;
            double yellow_YIntercept;
            Formulas.GetSlopeAndYIntercept(TargetGamut.White.x, TargetGamut.White.y, TargetGamut.Blue.x, TargetGamut.Blue.y, out yellow_Slope, out yellow_YIntercept);
            double s_yellow_x, s_yellow_y;
            var isYellowOK = Formulas.FindIntersection(yellow_Slope, yellow_YIntercept, TargetGamut.Green.x, TargetGamut.Green.y, TargetGamut.Red.x, TargetGamut.Red.y, out s_yellow_x, out s_yellow_y);
            TargetGamut.Yellow.x = s_yellow_x;
            TargetGamut.Yellow.y = s_yellow_y;
            TargetGamut.Yellow.Yn = TargetGamut.Green.Yn + TargetGamut.Red.Yn;

            if (isCyanOK && isMagentaOK && isYellowOK) {
                TargetGamut.SecondariesMiscalculation = false;
                return;
            }

            TargetGamut.SecondariesMiscalculation = true;
        }

        /// <summary>
        /// Solves for primary luminances that add up to the white point. With x' = x/y and z' =
        /// (1−x−y)/y for each primary, it solves x'r·Yr + x'g·Yg + x'b·Yb = Xw, Yr + Yg + Yb = 1,
        /// and z'r·Yr + z'g·Yg + z'b·Yb = Zw. The unknowns named Xn, Yn and Zn are the red, green
        /// and blue luminances.
        /// </summary>
        public void PopulateYn() {
            XYZ W_XYZ = Convert_xyY_XYZ(TargetGamut.White);
            double eq1_Sum = W_XYZ.X;
            double eq1_X_Factor = TargetGamut.Red.x / TargetGamut.Red.y;
            double eq1_Y_Factor = TargetGamut.Green.x / TargetGamut.Green.y;
            double eq1_Z_Factor = TargetGamut.Blue.x / TargetGamut.Blue.y;
            // The middle equation fixes the three luminances to sum to 1, whatever the white's Yn
            // used for Xw and Zw.
            double eq2_Sum = 1.0;
            double eq2_X_Factor = 1.0;
            double eq2_Y_Factor = 1.0;
            double eq2_Z_Factor = 1.0;
            double eq3_Sum = W_XYZ.Z;
            double eq3_X_Factor = (1.0 - TargetGamut.Red.x - TargetGamut.Red.y) / TargetGamut.Red.y;
            double eq3_Y_Factor = (1.0 - TargetGamut.Green.x - TargetGamut.Green.y) / TargetGamut.Green.y;
            double eq3_Z_Factor = (1.0 - TargetGamut.Blue.x - TargetGamut.Blue.y) / TargetGamut.Blue.y;

            double Yn, Xn, Zn;

            SolveForXYZ(eq1_Sum, eq1_X_Factor, eq1_Y_Factor, eq1_Z_Factor, eq2_Sum, eq2_X_Factor, eq2_Y_Factor, eq2_Z_Factor, eq3_Sum, eq3_X_Factor, eq3_Y_Factor, eq3_Z_Factor, out Xn, out Yn, out Zn);

            TargetGamut.Red.SetYn(Xn);
            TargetGamut.Green.SetYn(Yn);
            TargetGamut.Blue.SetYn(Zn);

            // Secondary luminances are the pairwise sums of the solved primaries.
            TargetGamut.Cyan.SetYn(Zn + Yn);
            TargetGamut.Magenta.SetYn(Zn + Xn);
            TargetGamut.Yellow.SetYn(Xn + Yn);
        }

        /// <summary>
        /// Fills TargetGamut.R, G and B with the rows of the matrix from CalculateXYZ_Matrix, using
        /// the white's XYZ scaled by its stored Yn.
        /// </summary>
        public void UpdateMatrix() {
            XYZ W_XYZ = Convert_xyY_XYZ(TargetGamut.White);

            RGBMatrixRow[] resultArray;
            CalculateXYZ_Matrix(TargetGamut.Red, TargetGamut.Green, TargetGamut.Blue, W_XYZ.X, W_XYZ.Y, W_XYZ.Z, out resultArray);

            TargetGamut.R.CopyXYZ_From(resultArray[0]);
            TargetGamut.G.CopyXYZ_From(resultArray[1]);
            TargetGamut.B.CopyXYZ_From(resultArray[2]);
        }


        /// <summary>
        /// Inverse of a 3x3 matrix given as rows of X, Y, Z.
        /// </summary>
        private static void CreateInverseMatrix(RGBMatrixRow[] m, out RGBMatrixRow[] inverse)
        {
            // Row i of the result holds the inverse's elements [i,0], [i,1] and [i,2] as X, Y and
            // Z.
            double[,] inv;
            Formulas.CreateInverseMatrix(new double[,] { { m[0].X, m[0].Y, m[0].Z }, { m[1].X, m[1].Y, m[1].Z }, { m[2].X, m[2].Y, m[2].Z } }, out inv);
            inverse = new RGBMatrixRow[3];
            for (int row = 0; row < 3; row++)
            {
                inverse[row] = new RGBMatrixRow() { X = inv[row, 0], Y = inv[row, 1], Z = inv[row, 2] };
            }
        }

        /// <summary>
        /// Each primary's XYZ at Y = 1 forms a column of P. S = P⁻¹·W gives the per-primary scales,
        /// and M = P·diag(S) maps linear RGB to XYZ, with RGB (1,1,1) giving white. The out matrix
        /// is M⁻¹, which maps XYZ back to RGB. A primary with y = 0 gives non-finite entries.
        /// </summary>
        internal static void CalculateXYZ_Matrix(IxyYn red, IxyYn green, IxyYn blue, double white_X, double white_Y, double white_Z, out RGBMatrixRow[] resultMatrix) {
            var redPrime_xyz = new RGBMatrixRow();
            redPrime_xyz.X = red.x / red.y;
            redPrime_xyz.Y = 1;
            redPrime_xyz.Z = (1.0 - red.x - red.y) / red.y;

            var greenPrime_xyz = new RGBMatrixRow();
            greenPrime_xyz.X = green.x / green.y;
            greenPrime_xyz.Y = 1;
            greenPrime_xyz.Z = (1.0 - green.x - green.y) / green.y;

            var bluePrime_xyz = new RGBMatrixRow();
            bluePrime_xyz.X = blue.x / blue.y;
            bluePrime_xyz.Y = 1;
            bluePrime_xyz.Z = (1.0 - blue.x - blue.y) / blue.y;

            // The columns are the primaries: row 0 holds the x/y ratios, row 1 the ones, and row 2
            // the z/y ratios.
            var RGB = new RGBMatrixRow[3] { new RGBMatrixRow(), new RGBMatrixRow(), new RGBMatrixRow() };
            RGB[0].X = redPrime_xyz.X;
            RGB[0].Y = greenPrime_xyz.X;
            RGB[0].Z = bluePrime_xyz.X;
            RGB[1].X = redPrime_xyz.Y;
            RGB[1].Y = greenPrime_xyz.Y;
            RGB[1].Z = bluePrime_xyz.Y;
            RGB[2].X = redPrime_xyz.Z;
            RGB[2].Y = greenPrime_xyz.Z;
            RGB[2].Z = bluePrime_xyz.Z;

            RGBMatrixRow[] RGB_inverseArray;
            CreateInverseMatrix(RGB, out RGB_inverseArray);
            // sW = P⁻¹·W, the amount of each primary needed to make white.
            double sWr = white_X * RGB_inverseArray[0].X + white_Y * RGB_inverseArray[0].Y + white_Z * RGB_inverseArray[0].Z;
            double sWg = white_X * RGB_inverseArray[1].X + white_Y * RGB_inverseArray[1].Y + white_Z * RGB_inverseArray[1].Z;
            double sWb = white_X * RGB_inverseArray[2].X + white_Y * RGB_inverseArray[2].Y + white_Z * RGB_inverseArray[2].Z;

            // Each column of P is multiplied by its own primary's scale.
            RGBMatrixRow[] Wrgb = new[] { new RGBMatrixRow(), new RGBMatrixRow(), new RGBMatrixRow() };
            Wrgb[0].X = redPrime_xyz.X * sWr;
            Wrgb[0].Y = greenPrime_xyz.X * sWg;
            Wrgb[0].Z = bluePrime_xyz.X * sWb;
            Wrgb[1].X = redPrime_xyz.Y * sWr;
            Wrgb[1].Y = greenPrime_xyz.Y * sWg;
            Wrgb[1].Z = bluePrime_xyz.Y * sWb;
            Wrgb[2].X = redPrime_xyz.Z * sWr;
            Wrgb[2].Y = greenPrime_xyz.Z * sWg;
            Wrgb[2].Z = bluePrime_xyz.Z * sWb;

            // Inverting M gives the XYZ-to-RGB matrix returned to the caller.
            CreateInverseMatrix(Wrgb, out resultMatrix);
        }


        /// <summary>
        /// Each equation is given as a sum and X, Y, Z coefficients. For example, eq1 2X+4Y+6Z = 10
        /// and eq2 X+Y+Z = 1 give P: Y+2Z = 4. If eq1 with eq3 gives Q: 2Y+Z = 5, then Y = 2 and Z
        /// = 1, and eq1 gives X = (10−8−6)/2 = −2.
        /// </summary>
        public static void SolveForXYZ(double eq1_Sum, double eq1_X_Factor, double eq1_Y_Factor, double eq1_Z_Factor
                          , double eq2_Sum, double eq2_X_Factor, double eq2_Y_Factor, double eq2_Z_Factor
                          , double eq3_Sum, double eq3_X_Factor, double eq3_Y_Factor, double eq3_Z_Factor
                          , out double X, out double Y, out double Z) {
            X = 1;
            Y = 1;
            Z = 1;

            double P_Sum, P_Y_Factor, P_Z_Factor;

            SolveFor_X(eq1_Sum, eq1_X_Factor, eq1_Y_Factor, eq1_Z_Factor, eq2_Sum, eq2_X_Factor, eq2_Y_Factor, eq2_Z_Factor, out P_Sum, out P_Y_Factor, out P_Z_Factor);

            double Q_Sum, Q_Y_Factor, Q_Z_Factor;
            SolveFor_X(eq1_Sum, eq1_X_Factor, eq1_Y_Factor, eq1_Z_Factor, eq3_Sum, eq3_X_Factor, eq3_Y_Factor, eq3_Z_Factor, out Q_Sum, out Q_Y_Factor, out Q_Z_Factor);

            Solve(P_Sum, P_Y_Factor, P_Z_Factor, Q_Sum, Q_Y_Factor, Q_Z_Factor, out Y, out Z);

            X = Solve(eq1_Sum, eq1_X_Factor, eq1_Y_Factor, eq1_Z_Factor, Y, Z);
        }

        /// <summary>
        /// Removes X from two equations by scaling eq1 by 1/div, where div = a1/a2, so that its X
        /// coefficient equals eq2's, then subtracting eq2. For 2X+4Y+6Z = 10 and X+Y+Z = 1, div is
        /// 2 and the result is sum 4, Y 1, Z 2. If either X coefficient is zero, that equation
        /// already lacks X and is returned unchanged, with eq1 checked first.
        /// </summary>
        private static void SolveFor_X(double eq1_Sum, double eq1_X_Factor, double eq1_Y_Factor, double eq1_Z_Factor
                                     , double eq2_Sum, double eq2_X_Factor, double eq2_Y_Factor, double eq2_Z_Factor
                                     , out double Sum, out double Y_Factor, out double Z_Factor) {
            double div;
            if (eq1_X_Factor != 0.0 && eq2_X_Factor != 0.0) {
                div = eq1_X_Factor / eq2_X_Factor;
            }
            else if (eq1_X_Factor == 0.0) {
                Sum = eq1_Sum;
                Y_Factor = eq1_Y_Factor;
                Z_Factor = eq1_Z_Factor;
                return;
            }
            else {
                Sum = eq2_Sum;
                Y_Factor = eq2_Y_Factor;
                Z_Factor = eq2_Z_Factor;
                return;
            }

            var eq2_newSum = eq1_Sum / div;
            var eq2_newYFactor = eq1_X_Factor / div;
            // Throws if the scaled X coefficient differs from eq2's by more than 1e-7; the body
            // throws, so the loop never repeats.
            while (Math.Abs(eq2_newYFactor - eq2_X_Factor) > 0.0000001) {
                throw new Exception("Did my Math wrong");
            }

            Sum = eq2_newSum - eq2_Sum;
            Y_Factor = eq1_Y_Factor / div - eq2_Y_Factor;
            Z_Factor = eq1_Z_Factor / div - eq2_Z_Factor;
        }

        /// <summary>
        /// Removes Y to get Z, then removes Z to get Y. With Y+2Z = 4 and 2Y+Z = 5, div 0.5 gives
        /// 3Z = 3, so Z = 1; then div 2 gives −1.5Y = −3, so Y = 2. An equation with a zero Y
        /// coefficient gives Z directly, and one with a zero Z coefficient gives Y directly.
        /// </summary>
        private static void Solve(double eq1_Sum, double eq1_Y_Factor, double eq1_Z_Factor
                                , double eq2_Sum, double eq2_Y_Factor, double eq2_Z_Factor
                                , out double Y, out double Z) {
            double div;
            if (eq1_Y_Factor != 0.0 && eq2_Y_Factor != 0.0) {
                div = eq1_Y_Factor / eq2_Y_Factor;
                var eq2_newSum = eq1_Sum / div;
                var eq2_newYFactor = eq1_Y_Factor / div;
                var eq2_newZFactor = eq1_Z_Factor / div;
                while (Math.Abs(eq2_newYFactor - eq2_Y_Factor) > 0.0000001) {
                    throw new Exception("Did my Math wrong");
                }

                var newSum = eq2_newSum - eq2_Sum;
                var newZFactor = eq2_newZFactor - eq2_Z_Factor;
                Z = newSum / newZFactor;
            }
            else if (eq1_Y_Factor == 0.0) {
                Z = eq1_Sum / eq1_Z_Factor;
            }
            else {
                Z = eq2_Sum / eq2_Z_Factor;
            }

            if (eq1_Z_Factor != 0.0 && eq2_Z_Factor != 0.0) {
                div = eq1_Z_Factor / eq2_Z_Factor;
                var eq2_newSum = eq1_Sum / div;
                var eq2_newYFactor = eq1_Y_Factor / div;

                while (Math.Abs((eq1_Z_Factor / div) - eq2_Z_Factor) > 0.0000001) // Should equal zero
                {
                    throw new Exception("Did my Math wrong");
                }

                var newSum = eq2_newSum - eq2_Sum;
                var newZFactor = eq2_newYFactor - eq2_Y_Factor;
                // The divisor is the Y coefficient left after Z cancels.
                Y = newSum / newZFactor;
            }
            else if (eq1_Z_Factor == 0.0) {
                Y = eq1_Sum / eq1_Y_Factor;
            }
            else {
                Y = eq2_Sum / eq2_Y_Factor;
            }
        }

        /// <summary>
        /// Back-substitution into one equation: X = (Sum − bY − cZ)/a. With a zero X coefficient
        /// this equation cannot give X, and 1.0 is returned.
        /// </summary>
        private static double Solve(double Sum, double X_Factor, double Y_Factor, double Z_Factor, double Y, double Z) {
            var Y_Stuff = Y_Factor * Y;
            var Z_Stuff = Z_Factor * Z;

            if (X_Factor != 0.0) {
                return (Sum - Y_Stuff - Z_Stuff) / X_Factor;
            }
            else {
                return 1.0;
            }
        }

        /// <summary>
        /// Uses X = x·Y/y and Z = (1−x−y)·Y/y; for example, D65 white (0.3127, 0.3290) with Y = 1
        /// gives X ≈ 0.9505 and Z ≈ 1.0891.
        /// </summary>
        private static XYZ Convert_xyY_XYZ(IxyYn source) {
            return new XYZ {
                X = source.x * source.Yn / source.y,
                Y = source.Yn,
                Z = (1.0 - source.x - source.y) * source.Yn / source.y
            };
        }

        private struct XYZ {
            public double X, Y, Z;
        }
    }
}
