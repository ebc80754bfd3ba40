using MathNet.Numerics.Interpolation;
using System;
using System.Collections.ObjectModel;

namespace Cal.CalIO
	{
	/// <summary>
	/// Color matching curves exposed as X, Y, Z functions over [Min_nm, Max_nm], together with
	/// curve tables sampled at display and calculation widths.
	/// </summary>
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
		
	}
}
