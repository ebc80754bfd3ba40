using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows;

namespace Cal.CalIO
{
	/// <summary>
	/// Controls how units are labeled when BrightnessBaseNorm is not a real value (nan)
	/// </summary>
	public enum HistoryLabelTypes
	{
		/// <summary>
		/// Sequence number
		/// </summary>
		ReadCount,
		/// <summary>
		/// Time this measurement was made
		/// </summary>
		ReadTime,
		/// <summary>
		/// Size of the pattern that was measured
		/// </summary>
		PatternSize,
	}

	/// <summary>
	/// Colour matching function tabulated from Min_nm to Max_nm.
	/// </summary>
	public interface IColorMatchingFunction
	{
		/// <summary>
		/// Sampling density - distance between data points
		/// </summary>
		double CalcWidth { get; }

		/// <summary>
		/// Minimum wavelength value in nm
		/// </summary>
		double Min_nm { get; }

		/// <summary>
		/// Maximum wavelength value in nm
		/// </summary>
		double Max_nm { get; }

		/// <summary>
		/// X, Y and Z curve functions taking a wavelength in nm.
		/// </summary>
		Func<double, double> Func_X { get; }
		Func<double, double> Func_Y { get; }
		Func<double, double> Func_Z { get; }

		/// <summary>
		/// Curve samples at display spacing and at CalcWidth spacing.
		/// </summary>
		ReadOnlyCollection<SpectrumXYZ> ColorMatchingCurvesDisplayWidth { get; }
		ReadOnlyCollection<SpectrumXYZ> ColorMatchingCurvesCalcWidth { get; }
	}
}
