/*
 * Builds a 3x3 correction matrix from reference and measured XYZ readings of white, red, green and
 * blue, and applies it to later readings. Each primary set is turned into a matrix of Formulas.xyz
 * values with one primary per column. Gen_RGB_Matrix then scales each column so the set reproduces
 * its own white. The reference matrix is multiplied by the inverse of the measured one, and the
 * result is scaled so the measured white's corrected Y equals the reference white's Y. CorrectXYZ
 * multiplies a reading by the resulting matrix.
 */
using System;


namespace Cal.CalIO
{
	public static class FourColorMatrixNist
	{
		public static MeterProfile_XYZ CalculateMatrix(IXYZ refWhite, IXYZ refRed, IXYZ refGreen, IXYZ refBlue, IXYZ measWhite, IXYZ measRed, IXYZ measGreen, IXYZ measBlue)
		{
			double[,] rt = CalculateMatrixDBL(refWhite, refRed, refGreen, refBlue, measWhite, measRed, measGreen, measBlue);

			return new MeterProfile_XYZ()
			{
				X = { I = 0, X = rt[0, 0], Y = rt[0, 1], Z = rt[0, 2] },
				Y = { I = 0, X = rt[1, 0], Y = rt[1, 1], Z = rt[1, 2] },
				Z = { I = 0, X = rt[2, 0], Y = rt[2, 1], Z = rt[2, 2] }
			};
		}

		public static double[,] CalculateMatrixDBL(IXYZ refWhite, IXYZ refRed, IXYZ refGreen, IXYZ refBlue, IXYZ measWhite, IXYZ measRed, IXYZ measGreen, IXYZ measBlue)
		{
			double[,] ref_xyz = ConvertTo_xyz_Array_flip(refRed, refGreen, refBlue);
			double[,] meas_xyz = ConvertTo_xyz_Array_flip(measRed, measGreen, measBlue);
			return CalculateColor(ref_xyz, refWhite, meas_xyz, measWhite);
		}

		public static double[,] ConvertTo_xyz_Array(IXYZ Red, IXYZ Green, IXYZ Blue)
		{
			double x, y, z;
			double[,] xyzArr = new double[3, 3];
			Formulas.xyz(Red.X, Red.Y, Red.Z, out x, out y, out z);
			xyzArr[0, 0] = x;
			xyzArr[0, 1] = y;
			xyzArr[0, 2] = z;

			Formulas.xyz(Green.X, Green.Y, Green.Z, out x, out y, out z);
			xyzArr[1, 0] = x;
			xyzArr[1, 1] = y;
			xyzArr[1, 2] = z;

			Formulas.xyz(Blue.X, Blue.Y, Blue.Z, out x, out y, out z);
			xyzArr[2, 0] = x;
			xyzArr[2, 1] = y;
			xyzArr[2, 2] = z;

			return xyzArr;
		}

		/// <summary>
		/// Same values as ConvertTo_xyz_Array, but transposed: Red fills column 0, Green column 1
		/// and Blue column 2, the layout Gen_RGB_Matrix expects.
		/// </summary>
		public static double[,] ConvertTo_xyz_Array_flip(IXYZ Red, IXYZ Green, IXYZ Blue)
		{
			double x, y, z;
			double[,] xyzArr = new double[3, 3];
			Formulas.xyz(Red.X, Red.Y, Red.Z, out x, out y, out z);
			xyzArr[0, 0] = x;
			xyzArr[1, 0] = y;
			xyzArr[2, 0] = z;

			Formulas.xyz(Green.X, Green.Y, Green.Z, out x, out y, out z);
			xyzArr[0, 1] = x;
			xyzArr[1, 1] = y;
			xyzArr[2, 1] = z;

			Formulas.xyz(Blue.X, Blue.Y, Blue.Z, out x, out y, out z);
			xyzArr[0, 2] = x;
			xyzArr[1, 2] = y;
			xyzArr[2, 2] = z;

			return xyzArr;
		}

		public static double[,] CalculateColor(double[,] ref_xyz, IXYZ refWhite, double[,] meas_xyz, IXYZ measWhite)
		{
			double[,] ref_RGB_Matrix = Gen_RGB_Matrix(ref_xyz, refWhite);
			double[,] meas_RGB_Matrix_Inv;
			// Inverting the measured matrix gives Ref·Meas⁻¹, which maps measured values onto the
			// reference.
			Formulas.CreateInverseMatrix(Gen_RGB_Matrix(meas_xyz, measWhite), out meas_RGB_Matrix_Inv);

			double[,] outXYZ = Formulas.MultiplyMatricies(ref_RGB_Matrix, meas_RGB_Matrix_Inv);

			double normalize;

			// Row 1 yields the corrected Y. If the measured white corrects to Y = 95 and
			// refWhite.Y is 100, every entry is scaled by 100/95 so that white lands at Y = 100.
			normalize = refWhite.Y / (outXYZ[1, 0] * measWhite.X + outXYZ[1, 1] * measWhite.Y + outXYZ[1, 2] * measWhite.Z);
			for (int x = 0; x < 3; x++)
			{
				for (int y = 0; y < 3; y++)
				{
					outXYZ[x, y] *= normalize;
				} // for
			} // for

			return outXYZ;
		}


		private static double[,] Gen_RGB_Matrix(double[,] xyzMatrix, IXYZ white)
		{
			double[,] xyzMatrixInv;
			// S solves xyzMatrix·S = white's xyz values, giving one weight per primary column.
			Formulas.CreateInverseMatrix(xyzMatrix, out xyzMatrixInv);

			double whiteX, whiteY, whiteZ;
			Formulas.xyz(white.X, white.Y, white.Z, out whiteX, out whiteY, out whiteZ);
			Tuple<double, double, double> S = Formulas.MultiplyByMatrix(xyzMatrixInv, whiteX, whiteY, whiteZ);

			double[,] dia = new double[3, 3];
			dia[0, 0] = S.Item1;
			dia[1, 1] = S.Item2;
			dia[2, 2] = S.Item3;

			// Multiplying by the diagonal scales column i by S[i], so the columns add up to the
			// white's xyz values.
			return Formulas.MultiplyMatricies(xyzMatrix, dia);
		}

		public static XYZ CorrectXYZ(double[,] matrix, IXYZ read)
		{
			Tuple<double, double, double> t = CorrectXYZ(matrix, read.X, read.Y, read.Z);
			return new XYZ(t.Item1, t.Item2, t.Item3);
		}

		public static XnYnZn CorrectXYZ(double[,] matrix, IXnYnZn read)
		{
			Tuple<double, double, double> t = CorrectXYZ(matrix, read.Xn, read.Yn, read.Zn);
			return new XnYnZn(t.Item1, t.Item2, t.Item3);
		}

		private static Tuple<double, double, double> CorrectXYZ(double[,] matrix, double X, double Y, double Z)
		{
			// Any matrix that is not 3x3 is rejected before multiplying.
			if (matrix.GetLength(0) != 3 || matrix.GetLength(1) != 3) { throw new ArgumentOutOfRangeException("matrix must be a 3x3"); }

			double x, y, z;
			Formulas.xyz(X, Y, Z, out x, out y, out z);



			// The corrected triple is the matrix times the raw X, Y and Z, returned as is.
			var xYZ = Formulas.MultiplyByMatrix(matrix, X, Y, Z);

			double Xfrom0, Zfrom0;
			Formulas.XZ(xYZ.Item1, xYZ.Item2, Y, out Xfrom0, out Zfrom0);//calculate X and Z temporary values from calculated XYZ and Luv v Yuv cordinates

			return new Tuple<double, double, double>(xYZ.Item1, xYZ.Item2, xYZ.Item3);
		}
	}
}
