using Cal.CalIO.ColorSpace.Geometry;
using System;

namespace Cal.CalIO.ColorSpace
{
	/// <summary>
	/// Filter keeps its working buffers in static fields and overwrites them on every call, so
	/// calls must not overlap.
	/// </summary>
	public static class SavGolay
	{
		internal const int NMAX = 2048;
		internal const int NP = 50;
		internal const int MMAX = 6;
		internal const int NMX = 100;

		static float[] signal;
		static float[] ysave;
		static float[] c;
		static int[] index;

		static int i, j, m, ndata, nl, nr;
		static float dt, t, tbegin, temp, tend;

		/// <summary>
		/// Use least-squares to fit successive sets of nlnr + 1 points with a polynomial of degree m
		/// </summary>
		/// <param name="c"> Filter Coefficients c are returned in wrap around order for use by convln.</param>
		/// <param name="np">c[1..np], length which must be odd and <= NMAX.</param>
		/// <param name="nl">The number of left (past) data points to be used, ≥0</param>
		/// <param name="nr">The number of right (future) data points, ≥0</param>
		/// <param name="ld">The order of the derivative desired. ld = 0 gives smoothed function</param>
		/// <param name="m">The order of the smoothing polynomial, also equal to the highest conserved moment; usual value are m=2 or m=4.</param>
		public static void savgol(ref float[] c, int np, int nl, int nr, int ld, int m)
		{
			int d = 0;
			int code = 0;
			int j, k, imj, ipj, kk, mm;
			int[] indx = new int[MMAX + 2];
			float fac, sum;
			MatrixNxN A = new MatrixNxN(MMAX + 2, MMAX + 2);
			float[] b = new float[MMAX + 2];

			// On bad arguments this only prints a message and returns, leaving c unchanged. Arrays
			// are 1-based, so c needs length np + 1.
			if (np < nl + nr + 1 || nl < 0 || nr < 0 || ld > m || m > MMAX || nl + nr < m)
			{ Console.WriteLine("\n Bad args in savgol.\n"); return; }

			for (i = 1; i <= MMAX + 1; i++)
			{
				for (j = 1; j <= MMAX + 1; j++) A[i, j] = 0.0;
				b[i] = 0.0f;
				indx[i] = 0;
			}

			// Fills the normal-equation matrix with A[i,j] = sum over k = -nl..nr of k^(i+j-2).
			// Each ipj value fills one anti-diagonal. For ipj = 2 and m = 4, it sets A[1,3],
			// A[2,2] and A[3,1].
			for (ipj = 0; ipj <= 2 * m; ipj++)
			{
				sum = 0f;
				if (ipj == 0) sum = 1.0f;
				for (k = 1; k <= nr; k++) sum += (float)Math.Pow(k, ipj);
				for (k = 1; k <= nl; k++) sum += (float)Math.Pow(-k, ipj);
				mm = IMin(ipj, 2 * m - ipj);
				imj = -mm;
				do
				{
					A[1 + (ipj + imj) / 2, 1 + (ipj - imj) / 2] = sum;
					imj += 2;
				} while (imj <= mm);
			}
			LUDCMP(ref A, m + 1, MMAX + 1, ref indx, ref d, ref code);

			for (j = 1; j <= m + 1; j++) b[j] = 0.0f;
			// Selecting row ld + 1 of the inverse yields the coefficients for derivative order ld.
			b[ld + 1] = 1.0f;
			LUBKSB(ref A, m + 1, MMAX + 1, ref indx, ref b);

			for (kk = 1; kk <= np; kk++) c[kk] = 0.0f;
			for (k = -nl; k <= nr; k++)
			{
				sum = b[1];
				fac = 1.0f;
				for (mm = 1; mm <= m; mm++)
				{
					fac *= k;
					sum += b[mm + 1] * fac;
				}
				// Wrap-around order. For np = 11, offset 0 goes to c[1], offsets -1..-5 to
				// c[2..6], and offsets 5..1 to c[7..11].
				kk = (np - k) % np + 1;
				c[kk] = sum;
			}
		}

		/// <summary>
		///Given a matrix A[1..N][1..N], this routine replaces it by the LU decomposition of
		///a rowwise permutation of itself. A and N are input. INDX is an output vector
		///which records the row permutation effected by the partial pivoting; D is output as
		///±1 depending on whether the number of row interchanges was even or odd,
		///respectively. This routine is used in combination with LUBKSB to solve linear
		///equations or invert a matrix.
		/// </summary>
		/// <param name="A">input and output: A matrix is replaced by the LU decomposition of a rowwise permutation of itself.</param>
		/// <param name="N">input: rows and columns of A</param>
		/// <param name="INDX">output: A vector which records the row permutation effected by the partial pivoting.</param>
		/// <param name="D">output: parity; +/- 1 depending on whether the number of row interchanges was even or odd.</param>
		/// <param name="CODE">output: is set to 1 if A is singular, 0 otherwise.</param>
		public static void LUDCMP(ref MatrixNxN A, int N, int np, ref int[] INDX, ref int D, ref int CODE)
		{

			float aamax, dum, sum, TINY;
			// VV holds NMX entries, so N must be below 100.
			float[] VV = new float[NMX];
			int j, i, k;
			int imax = 0;

			TINY = Convert.ToSingle(1.0e-12);
			D = 1;
			CODE = 0;

			for (i = 1; i <= N; i++)
			{
				aamax = 0.0f;
				for (j = 1; j <= N; j++) { if (Math.Abs(A[i, j]) > aamax) aamax = (float)Math.Abs(A[i, j]); }
				// A row with no entry of magnitude 1e-12 or more sets CODE = 1 and returns with A
				// partly processed.
				if (aamax < TINY) { CODE = 1; return; }
				VV[i] = 1.0f / aamax;
			}
			for (j = 1; j <= N; j++)
			{
				for (i = 1; i < j; i++)
				{
					sum = (float)A[i, j];
					for (k = 1; k < i; k++) sum -= (float)(A[i, k] * A[k, j]);
					A[i, j] = sum;
				}
				aamax = 0.0f;
				for (i = j; i <= N; i++)
				{
					sum = (float)A[i, j];
					for (k = 1; k < j; k++) sum -= (float)(A[i, k] * A[k, j]);
					A[i, j] = sum;
					dum = VV[i] * (float)Math.Abs(sum);
					if (dum >= aamax) { imax = i; aamax = dum; }
				}
				if (j != imax)
				{
					for (k = 1; k <= N; k++)
					{
						dum = (float)A[imax, k];
						A[imax, k] = A[j, k];
						A[j, k] = dum;
					}
					D = -D;
					VV[imax] = VV[j];
				}
				INDX[j] = imax;

				// A zero pivot is replaced by TINY so the divisions below and in LUBKSB stay
				// finite.
				if ((float)Math.Abs(A[j, j]) < TINY) A[j, j] = TINY;
				if (j != N)
				{
					dum = (float)(1.0 / A[j, j]);
					for (i = j + 1; i <= N; i++) A[i, j] *= dum;
				}
			}
		}

		/// <summary>
		/// Solves the set of N linear equations A⋅X = B.
		/// </summary>
		/// <param name="A">input: LU decomposition of A, not as the original matrix A.</param>
		/// <param name="N">input: number of rows and columns of A</param>
		/// <param name="INDX">input: the permutation vector returned by LUDCMP.</param>
		/// <param name="B">input: the right-hand side vector B; output: the solution vector X of the original set of equations.</param>
		public static void LUBKSB(ref MatrixNxN A, int N, int np, ref int[] INDX, ref float[] B)
		{
			float sum;
			int i, ii, ll, j;

			ii = 0;
			for (i = 1; i <= N; i++)
			{
				ll = INDX[i];
				sum = B[ll];
				B[ll] = B[i];
				// ii marks the first nonzero entry of B, so leading zeros are skipped. INDX must
				// come from LUDCMP on the same A.
				if (ii != 0)
				{
					for (j = ii; j < i; j++) sum -= (float)(A[i, j] * B[j]);
				}
				else if (sum != 0.0) ii = i;
				B[i] = sum;
			}
			for (i = N; i > 0; i--)
			{
				sum = B[i];
				if (i < N)
				{
					for (j = i + 1; j <= N; j++) sum -= (float)(A[i, j] * B[j]);
				}
				B[i] = (float)(sum / A[i, i]);
			}
		}

		/// <summary>
		/// Smooths the data with a Savitzky-Golay filter (5 points left, 5 points right, polynomial of order 4).
		/// The first 30% of the data is replaced by a linear ramp before smoothing.
		/// </summary>
		/// <param name="domain">wavelength, nm</param>
		/// <param name="range">values to be smoothed.</param>
		/// <param name="smoothedRange">output: the smoothed values.</param>
		public static void Filter(double[] domain, double[] range, ref double[] smoothedRange)
		{
			signal = new float[NMAX + 1];
			ysave = new float[NMAX + 1];
			c = new float[NP + 1];
			index = new int[NP + 1];

			ndata = domain.Length;

			for (i = 1; i <= NMAX; i++)
			{
				signal[i] = 0.0f;
				ysave[i] = 0.0f;
			}

			// ndata must not exceed NMAX, and nEnvelope must index within range. With 100 points,
			// samples 1..30 become a ramp that starts at 0.
			int nEnvelope = (int)Math.Round(ndata * 0.3);
			double slope = (range[nEnvelope]) / nEnvelope;
			for (int ix = 1; ix <= nEnvelope; ix++)
			{
				signal[ix] = (float)(slope * (ix - 1));
			}

			for (i = 1; i <= ndata; i++)
			{
				if (i > nEnvelope) { signal[i] = (float)range[i - 1]; }
				if (i == 1) { tbegin = (float)domain[i - 1]; }
				if (i == ndata) { tend = (float)domain[i - 1]; }
			}

			for (i = 1; i <= NMAX; i++)
			{
				ysave[i] = signal[i];
			}


			nl = 5; nr = 5; m = 4;

			// index[j] is the sample offset matching c[j] in wrap-around order: 0, -1..-5, then
			// 5..1.
			index[1] = 0;
			j = 3;
			for (i = 2; i <= nl + 1; i++)
			{
				index[i] = i - j;
				j = j + 2;
			}
			j = 2;
			for (i = nl + 2; i <= nl + nr + 1; i++)
			{
				index[i] = i - j;
				j = j + 2;
			}

			savgol(ref c, nl + nr + 1, nl, nr, 0, m);
			// Offsets before the first sample are skipped without renormalising. The last nr
			// points keep their unsmoothed values.
			for (i = 1; i <= ndata - nr; i++)
			{
				signal[i] = 0.0f;
				for (j = 1; j <= nl + nr + 1; j++)
				{
					if (i + index[j] > 0) { signal[i] = signal[i] + c[j] * ysave[i + index[j]]; }
				}
			}


			for (int ix = 1; ix <= ndata; ix++)
			{
				if (ix == 1)
				{
					// The first output value is always 0.
					smoothedRange[0] = 0;
				}
				else
				{
					smoothedRange[ix - 1] = signal[ix];
				}
			}
		} // Filter


		/// <summary> Finds the lower of two integers.
		///</summary>
		private static int IMin(int ia, int ib)
		{
			if (ia <= ib) { return ia; }
			else { return ib; }
		}
	}
}
