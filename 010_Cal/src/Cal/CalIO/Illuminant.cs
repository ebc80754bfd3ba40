/*
 * Builds a fixed set of named illuminant spectra once, when the Illuminants class is first used,
 * and exposes each as a shared Illuminant instance. Each Illuminant keeps its
 * wavelength-to-intensity table read-only and turns it into an intensity function that draws
 * straight lines between table points. Most tables share one 380 to 780 nm grid at 5 nm steps, D65
 * has its own wider grid, and E is generated as a flat 100 from 360 to 830 nm in 1 nm steps.
 * GetIlluminant maps a type value to its shared instance, so callers comparing illuminants by
 * reference get the same objects.
 */
using MathNet.Numerics.Interpolation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Cal.CalIO
{
	public class Illuminants
	{
		/// <summary>
		/// Shared wavelength grid, 380 to 780 in steps of 5, 81 points. The tables from A_Data
		/// through F11_Data are read against it index by index, so each must hold at least as many
		/// values, in the same order.
		/// </summary>
		private static readonly double[] NMs = new double[] { 380, 385, 390, 395, 400, 405, 410, 415, 420, 425, 430, 435, 440, 445, 450, 455, 460, 465, 470, 475, 480, 485, 490, 495, 500, 505, 510, 515, 520, 525, 530, 535, 540, 545, 550, 555, 560, 565, 570, 575, 580, 585, 590, 595, 600, 605, 610, 615, 620, 625, 630, 635, 640, 645, 650, 655, 660, 665, 670, 675, 680, 685, 690, 695, 700, 705, 710, 715, 720, 725, 730, 735, 740, 745, 750, 755, 760, 765, 770, 775, 780 };
		private static readonly double[] A_Data = new double[] { 9.8, 10.9, 12.09, 13.35, 14.71, 16.15, 17.68, 19.29, 20.99, 22.79, 24.67, 26.64, 28.7, 30.85, 33.09, 35.41, 37.81, 40.3, 42.87, 45.52, 48.24, 51.04, 53.91, 56.85, 59.86, 62.93, 66.06, 69.25, 72.5, 75.79, 79.13, 82.52, 85.95, 89.41, 92.91, 96.44, 100, 103.58, 107.18, 110.8, 114.44, 118.08, 121.73, 125.39, 129.04, 132.7, 136.35, 139.99, 143.62, 147.24, 150.84, 154.42, 157.98, 161.52, 165.03, 168.51, 171.96, 175.38, 178.77, 182.12, 185.43, 188.7, 191.93, 195.12, 198.26, 201.36, 204.41, 207.41, 210.36, 213.27, 216.12, 218.92, 221.67, 224.36, 227, 229.59, 232.12, 234.59, 237.01, 239.37, 241.68 };
		private static readonly double[] C_Data = new double[] {33,39.92,47.4,55.17,63.3,71.81,80.6,89.53,98.1,105.8,112.4,117.75,121.5,123.45,124,123.6,123.1,123.3,123.8,124.09,123.9,122.92,120.7,116.9,112.1,106.98,102.3,98.81,96.9,96.78,98,99.94,102.1,103.95,105.2,105.67,105.3,104.11,102.3,100.15,97.8,95.43,93.2,91.22,89.7,88.83,88.4,88.19,88.1,88.06,88,87.86,87.8,87.99,88.2,88.2,87.9,87.22,86.3,85.3,84,82.21,80.2,78.24,76.3,74.36,72.4,70.4,68.3,66.3,64.4,62.8,61.5,60.2,59.2,58.5,58.1,58,58.2,58.5,59.1 };
		private static readonly double[] D50_Data = new double[] {24.49,27.18,29.87,39.59,49.31,52.91,56.51,58.27,60.03,58.93,57.82,66.32,74.82,81.04,87.25,88.93,90.61,90.99,91.37,93.24,95.11,93.54,91.96,93.84,95.72,96.17,96.61,96.87,97.13,99.61,102.1,101.43,100.75,101.54,102.32,101.16,100,98.87,97.74,98.33,98.92,96.21,93.5,95.59,97.69,98.48,99.27,99.16,99.04,97.38,95.72,97.29,98.86,97.26,95.67,96.93,98.19,100.6,103,101.07,99.13,93.26,87.38,89.49,91.6,92.25,92.89,84.87,76.85,81.68,86.51,89.55,92.58,85.4,78.23,67.96,57.69,70.31,82.92,80.6,78.27 };
		private static readonly double[] D55_Data = new double[] {32.58,35.34,38.09,49.52,60.95,64.75,68.55,70.07,71.58,69.75,67.91,76.76,85.61,91.8,97.99,99.23,100.46,100.19,99.91,101.33,102.74,100.41,98.08,99.38,100.68,100.69,100.7,100.34,99.99,102.1,104.21,103.16,102.1,102.53,102.97,101.48,100,98.61,97.22,97.48,97.75,94.59,91.43,92.93,94.42,94.78,95.14,94.68,94.22,92.33,90.45,91.39,92.33,90.59,88.85,89.59,90.32,92.13,93.95,91.95,89.96,84.82,79.68,81.26,82.84,83.84,84.84,77.54,70.24,74.77,79.3,82.15,84.99,78.44,71.88,62.34,52.79,64.36,75.93,73.87,71.82 };
		private static readonly double[] D75_Data = new double[] {66.7,68.33,69.96,85.95,101.93,106.91,111.89,112.35,112.8,107.94,103.09,112.14,121.2,127.1,133.01,132.68,132.36,129.84,127.32,127.06,126.8,122.29,117.78,117.19,116.59,115.15,113.7,111.18,108.56,109.55,110.44,108.37,106.29,105.6,104.9,102.45,100,97.81,95.62,94.91,94.21,90.6,87,87.11,87.23,86.68,86.14,84.86,83.58,81.16,78.75,78.59,78.43,76.61,74.8,74.56,74.32,74.87,75.42,73.5,71.58,67.71,63.85,64.46,65.08,66.57,68.07,62.26,56.44,60.34,64.24,66.7,69.15,63.89,58.63,50.62,42.62,51.98,61.35,59.84,58.32 };
		private static readonly double[] F2_Data = new double[] { 1.18, 1.48, 1.84, 2.15, 3.44, 15.69, 3.85, 3.74, 4.19, 4.62, 5.06, 34.98, 11.81, 6.27, 6.63, 6.93, 7.19, 7.4, 7.54, 7.62, 7.65, 7.62, 7.62, 7.45, 7.28, 7.15, 7.05, 7.04, 7.16, 7.47, 8.04, 8.88, 10.01, 24.88, 16.64, 14.59, 16.16, 17.56, 18.62, 21.47, 22.79, 19.29, 18.66, 17.73, 16.54, 15.21, 13.8, 12.36, 10.95, 9.65, 8.4, 7.32, 6.31, 5.43, 4.68, 4.02, 3.45, 2.96, 2.55, 2.19, 1.89, 1.64, 1.53, 1.27, 1.1, 0.99, 0.88, 0.76, 0.68, 0.61, 0.56, 0.54, 0.51, 0.47, 0.47, 0.43, 0.46, 0.47, 0.4, 0.33, 0.27 };
		private static readonly double[] F7_Data = new double[] { 2.56, 3.18, 3.84, 4.53, 6.15, 19.37, 7.37, 7.05, 7.71, 8.41, 9.15, 44.14, 17.52, 11.35, 12, 12.58, 13.08, 13.45, 13.71, 13.88, 13.95, 13.93, 13.82, 13.64, 13.43, 13.25, 13.08, 12.93, 12.78, 12.6, 12.44, 12.33, 12.26, 29.52, 17.05, 12.44, 12.58, 12.72, 12.83, 15.46, 16.75, 12.83, 12.67, 12.45, 12.19, 11.89, 11.6, 11.35, 11.12, 10.95, 10.76, 10.42, 10.11, 10.04, 10.02, 10.11, 9.87, 8.65, 7.27, 6.44, 5.83, 5.41, 5.04, 4.57, 4.12, 3.77, 3.46, 3.08, 2.73, 2.47, 2.25, 2.06, 1.9, 1.75, 1.62, 1.54, 1.45, 1.32, 1.17, 0.99, 0.81 };
		private static readonly double[] F11_Data = new double[] { 0.91, 0.63, 0.46, 0.37, 1.29, 12.68, 1.59, 1.79, 2.46, 3.38, 4.49, 33.94, 12.13, 6.95, 7.19, 7.12, 6.72, 6.13, 5.46, 4.79, 5.66, 14.29, 14.96, 8.97, 4.72, 2.33, 1.47, 1.1, 0.89, 0.83, 1.18, 4.9, 39.59, 72.84, 32.61, 7.52, 2.83, 1.96, 1.67, 4.43, 11.28, 14.76, 12.73, 9.74, 7.33, 9.72, 55.27, 42.58, 13.18, 13.16, 12.26, 5.11, 2.07, 2.34, 3.58, 3.01, 2.48, 2.14, 1.54, 1.33, 1.46, 1.94, 2, 1.2, 1.35, 4.1, 5.58, 2.51, 0.57, 0.27, 0.23, 0.21, 0.24, 0.24, 0.2, 0.24, 0.32, 0.26, 0.16, 0.12, 0.09 };

		/// <summary>
		/// D65 has its own grid, 300 to 830 in steps of 5, and D65_Data pairs with it index by
		/// index.
		/// </summary>
		private static readonly double[] D65_NMs = new double[] { 300, 305, 310, 315, 320, 325, 330, 335, 340, 345, 350, 355, 360, 365, 370, 375, 380, 385, 390, 395, 400, 405, 410, 415, 420, 425, 430, 435, 440, 445, 450, 455, 460, 465, 470, 475, 480, 485, 490, 495, 500, 505, 510, 515, 520, 525, 530, 535, 540, 545, 550, 555, 560, 565, 570, 575, 580, 585, 590, 595, 600, 605, 610, 615, 620, 625, 630, 635, 640, 645, 650, 655, 660, 665, 670, 675, 680, 685, 690, 695, 700, 705, 710, 715, 720, 725, 730, 735, 740, 745, 750, 755, 760, 765, 770, 775, 780, 785, 790, 795, 800, 805, 810, 815, 820, 825, 830 };
		private static readonly double[] D65_Data = new double[] { 0.0341, 1.6643, 3.2945, 11.7652, 20.236, 28.6447, 37.0535, 38.5011, 39.9488, 42.4302, 44.9117, 45.775, 46.6383, 49.3637, 52.0891, 51.0323, 49.9755, 52.3118, 54.6482, 68.7015, 82.7549, 87.1204, 91.486, 92.4589, 93.4318, 90.057, 86.6823, 95.7736, 104.865, 110.936, 117.008, 117.41, 117.812, 116.336, 114.861, 115.392, 115.923, 112.367, 108.811, 109.082, 109.354, 108.578, 107.802, 106.296, 104.79, 106.239, 107.689, 106.047, 104.405, 104.225, 104.046, 102.023, 100, 98.1671, 96.3342, 96.0611, 95.788, 92.2368, 88.6856, 89.3459, 90.0062, 89.8026, 89.5991, 88.6489, 87.6987, 85.4936, 83.2886, 83.4939, 83.6992, 81.863, 80.0268, 80.1207, 80.2146, 81.2462, 82.2778, 80.281, 78.2842, 74.0027, 69.7213, 70.6652, 71.6091, 72.979, 74.349, 67.9765, 61.604, 65.7448, 69.8856, 72.4863, 75.087, 69.3398, 63.5927, 55.0054, 46.4182, 56.6118, 66.8054, 65.0941, 63.3828, 63.8434, 64.304, 61.8779, 59.4519, 55.7054, 51.959, 54.6998, 57.4406, 58.8765, 60.3125 };

		/// <summary>
		/// Set only by the static constructor, so every caller gets the same instance for a given
		/// name.
		/// </summary>
		public static Illuminant E { get; private set; }
		public static Illuminant A { get; private set; }
		public static Illuminant C { get; private set; }
		public static Illuminant D50 { get; private set; }
		public static Illuminant D55 { get; private set; }
		public static Illuminant D65 { get; private set; }
		public static Illuminant D75 { get; private set; }
		public static Illuminant F2 { get; private set; }
		public static Illuminant F7 { get; private set; }
		public static Illuminant F11 { get; private set; }

		/// <summary>
		/// Runs once before any member of Illuminants is used; all lists are filled first and
		/// wrapped in Illuminant objects at the end.
		/// </summary>
		static Illuminants()
		{
			List<WaveLengthData> _E = new List<WaveLengthData>();
			List<WaveLengthData> _A = new List<WaveLengthData>();
			List<WaveLengthData> _C = new List<WaveLengthData>();
			List<WaveLengthData> _D50 = new List<WaveLengthData>();
			List<WaveLengthData> _D55 = new List<WaveLengthData>();
			List<WaveLengthData> _D65 = new List<WaveLengthData>();
			List<WaveLengthData> _D75 = new List<WaveLengthData>();
			List<WaveLengthData> _F2 = new List<WaveLengthData>();
			List<WaveLengthData> _F7 = new List<WaveLengthData>();
			List<WaveLengthData> _F11 = new List<WaveLengthData>();

			// One pass over the shared grid fills the eight tables that use it; a table shorter
			// than NMs throws here, and the type initializer failure then makes every later use of
			// Illuminants throw as well.
			for (int i = 0; i < NMs.Length; i++)
			{
				_A.Add(new WaveLengthData(NMs[i], A_Data[i]));
				_C.Add(new WaveLengthData(NMs[i], C_Data[i]));
				_D50.Add(new WaveLengthData(NMs[i], D50_Data[i]));
				_D55.Add(new WaveLengthData(NMs[i], D55_Data[i]));
				_D75.Add(new WaveLengthData(NMs[i], D75_Data[i]));
				_F2.Add(new WaveLengthData(NMs[i], F2_Data[i]));
				_F7.Add(new WaveLengthData(NMs[i], F7_Data[i]));
				_F11.Add(new WaveLengthData(NMs[i], F11_Data[i]));
			}

			for (int i = 0; i < D65_NMs.Length; i++)
			{
				_D65.Add(new WaveLengthData(D65_NMs[i], D65_Data[i]));
			}

			// E is flat: intensity 100 at every whole nanometre from 360 to 830 inclusive, 471
			// points.
			for (int i = 360; i <= 830; i++)
			{
				_E.Add(new WaveLengthData(i, 100));
			}

            // Each list becomes that Illuminant's Distribution without being copied, so these
            // lists must not be changed afterwards.
            Illuminants.E = new Illuminant(_E, IlluminatTypes.E);
            Illuminants.A = new Illuminant(_A, IlluminatTypes.A);
			Illuminants.C = new Illuminant(_C, IlluminatTypes.C);
			Illuminants.D50 = new Illuminant(_D50, IlluminatTypes.D50);
			Illuminants.D55 = new Illuminant(_D55, IlluminatTypes.D55);
			Illuminants.D65 = new Illuminant(_D65, IlluminatTypes.D65);
			Illuminants.D75 = new Illuminant(_D75, IlluminatTypes.D75);
			Illuminants.F2 = new Illuminant(_F2, IlluminatTypes.F2);
			Illuminants.F7 = new Illuminant(_F7, IlluminatTypes.F7);
			Illuminants.F11 = new Illuminant(_F11, IlluminatTypes.F11);
		}

		/// <summary>
		/// Returns the shared instance for a type; IlluminatTypes.E and any value without its own
		/// case fall to the default and return E.
		/// </summary>
		public static Illuminant GetIlluminant(IlluminatTypes type)
		{
			switch (type)
			{
				case IlluminatTypes.A:
					return Illuminants.A;
				case IlluminatTypes.C:
					return Illuminants.C;
				case IlluminatTypes.D50:
					return Illuminants.D50;
				case IlluminatTypes.D55:
					return Illuminants.D55;
				case IlluminatTypes.D65:
					return Illuminants.D65;
				case IlluminatTypes.D75:
					return Illuminants.D75;
				case IlluminatTypes.F2:
					return Illuminants.F2;
				case IlluminatTypes.F7:
					return Illuminants.F7;
				case IlluminatTypes.F11:
					return Illuminants.F11;
				default:
					return Illuminants.E;
			}
		}

	}
	public partial class Illuminant
	{
		public IlluminatTypes IlluminantType { get; private set; }

		/// <summary>
		/// Wraps the constructor's list without copying it, while the interpolant behind
		/// Func_Intesity is built from arrays copied out of it, so later edits to that list would
		/// show here but not in the function.
		/// </summary>
		public ReadOnlyCollection<WaveLengthData> Distribution { get; private set; }
		/// <summary>
		/// Called at arbitrary wavelengths, including points that fall between table entries.
		/// </summary>
		public Func<double, double> Func_Intesity { get; private set; }
		
		/// <summary>
		/// Straight-line interpolant over the table, captured by the Func_Intesity lambda.
		/// </summary>
		private LinearSpline cubicSpline;

		/// <summary>
		/// The intensity function interpolates linearly between the table points and is 0 outside
		/// the table.
		/// </summary>
		public Illuminant(List<WaveLengthData> distribution, IlluminatTypes type)
		{
			IlluminantType = type;
			Distribution = new ReadOnlyCollection<WaveLengthData>(distribution);
			// The table is copied into parallel arrays; InterpolateSorted expects the wavelengths
			// already ascending and does not sort them.
			var nms = new double[distribution.Count];
			var intensities = new double[distribution.Count];
			for (int i = 0; i < distribution.Count; i++)
			{
				nms[i] = distribution[i].NM;
				intensities[i] = distribution[i].Intensity;
			}
			cubicSpline = LinearSpline.InterpolateSorted(nms, intensities);
			// An empty distribution throws here. min and max are captured so the lambda returns 0
			// outside the table rather than the spline's value there: for D65, 299 and 831 give 0,
			// while 302.5 gives the midpoint of 0.0341 and 1.6643, which is 0.8492.
			double min = nms[0];
			double max = nms[nms.Length - 1];
			Func_Intesity = nm => (nm < min || nm > max) ? 0.0 : cubicSpline.Interpolate(nm);
		}
	}
}
