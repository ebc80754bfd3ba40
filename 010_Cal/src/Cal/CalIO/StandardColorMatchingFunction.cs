/*
 * Turns a tabulated set of X, Y, Z colour-matching curves into smooth functions plus a copy
 * resampled every 5 nm for display. The constructor fits one Akima spline per curve to the
 * ascending table and exposes each through Curve, which gives 0 outside the table's span and clips
 * negative values to 0. It then samples those functions to build the display list. The calculation
 * list is the input table itself, unchanged.
 */
using MathNet.Numerics.Interpolation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Cal.CalIO
	{
	public class StandardColorMatchingFunction : IColorMatchingFunction
	{

		public double CalcWidth
		{
			get { return _CalcWidth; }
		}

		public double Min_nm { get; private set; }

		public double Max_nm { get; private set; }

		public Func<double, double> Func_X { get; private set; }
		public Func<double, double> Func_Y { get; private set; }
		public Func<double, double> Func_Z { get; private set; }

		public ReadOnlyCollection<SpectrumXYZ> ColorMatchingCurvesDisplayWidth { get; private set; }
		public ReadOnlyCollection<SpectrumXYZ> ColorMatchingCurvesCalcWidth { get; private set; }

		private readonly double _CalcWidth;
		private CubicSpline spline_X;
		private CubicSpline spline_Y;
		private CubicSpline spline_Z;

		/// <summary>
		/// Builds the X, Y, Z curve functions from a table in ascending wavelength order; outside
		/// the table the curves are 0.
		/// </summary>
		public StandardColorMatchingFunction(ReadOnlyCollection<SpectrumXYZ> curves)
		{
			Min_nm = curves[0].nm;
			Max_nm = curves[curves.Count - 1].nm;
			// CalcWidth is fixed at 1 whatever the table's actual spacing.
			_CalcWidth = 1.0;

			var nms = new double[curves.Count];
			var xs = new double[curves.Count];
			var ys = new double[curves.Count];
			var zs = new double[curves.Count];
			for (int i = 0; i < curves.Count; i++)
			{
				nms[i] = curves[i].nm;
				xs[i] = curves[i].X;
				ys[i] = curves[i].Y;
				zs[i] = curves[i].Z;
			}
			spline_X = CubicSpline.InterpolateAkimaSorted(nms, xs);
			spline_Y = CubicSpline.InterpolateAkimaSorted(nms, ys);
			spline_Z = CubicSpline.InterpolateAkimaSorted(nms, zs);

			Func_X = nm => Curve(spline_X, nm);
			Func_Y = nm => Curve(spline_Y, nm);
			Func_Z = nm => Curve(spline_Z, nm);

			ColorMatchingCurvesCalcWidth = curves;
			var display = new List<SpectrumXYZ>();
			// Display points sit on multiples of 5 inside the span: a table from 362 to 830 gives
			// 365, 370 and so on up to 830.
			for (double nm = Math.Ceiling(Min_nm / 5.0) * 5.0; nm <= Max_nm; nm += 5.0)
			{
				display.Add(new SpectrumXYZ(nm, Func_X(nm), Func_Y(nm), Func_Z(nm)));
			}
			ColorMatchingCurvesDisplayWidth = new ReadOnlyCollection<SpectrumXYZ>(display);
		}

		/// <summary>
		/// Clipping keeps the curves from turning negative where the spline dips below zero between
		/// table points.
		/// </summary>
		private double Curve(CubicSpline spline, double nm)
		{
			if (nm < Min_nm || nm > Max_nm)
				return 0.0;
			return Math.Max(0.0, spline.Interpolate(nm));
		}
	}
}
