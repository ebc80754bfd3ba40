/*
 * Turns measured spectra into X, Y, Z tristimulus totals by weighting each reading with
 * colour-matching curves and, in CalculateXYZ, an illuminant. CalculateXYZ first sums illuminant
 * times the Y curve over the wavelengths both tables cover to get a normalization factor. It then
 * walks the readings, adds each reading's share onto that reading and into the returned totals,
 * and finally has the spectrum refresh its chart data. GetWeightingFactors builds the same
 * normalized per-wavelength products as a list, IntegralAttempt integrates on a fixed 5 nm grid,
 * and the private helpers look up or fit readings by wavelength.
 */
using CalAppPlatform;
using MathNet.Numerics.Interpolation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO
	{
	public static class ColorMatching
	{
		/// <summary>
		/// Fits an Akima spline through every reading's (NM, Intensity) pair, with both sequences
		/// turned into lists before the fit.
		/// </summary>
		private static CubicSpline InitIntesitySpline(SpectrumReadData spectrumData)
		{
			CubicSpline cubicSpline = null;
			IEnumerable<double> _NMs = spectrumData.Readings.Select(read => read.NM);
			IEnumerable<double> _Intesities = spectrumData.Readings.Select(read => read.Intensity);

			cubicSpline = CubicSpline.InterpolateAkima(_NMs.ToList(), _Intesities.ToList());

			return cubicSpline;
		}

		/// <summary>
		/// Scans in list order for the reading whose band [NM, NM + ReadWidth) holds nm.
		/// Wavelengths at or below the first reading map to the first and ones past every band to
		/// the last: with readings at 400 and 410 and width 10, 405 gives 400, 395 gives 400 and
		/// 430 gives 410. Readings must be non-empty.
		/// </summary>
		private static WaveLengthData GetCurrentReadPoint(double nm, SpectrumReadData data)
		{
			if (nm <= data.Readings.First().NM)
				return data.Readings.First();

			foreach (WaveLengthData iData in data.Readings)
			{
				if ((nm >= iData.NM) && (nm < iData.NM + data.ReadWidth))
					return iData;
			}

			return data.Readings.Last();
		}

		

		/// <summary>
		/// Returns one SpectrumXYZ per step from startWaveLength to endWaveLength, each curve value
		/// times illuminant intensity times stepSize, scaled so the y column sums to 100; stepSize
		/// must be positive or the loops never end.
		/// </summary>
		public static List<SpectrumXYZ> GetWeightingFactors(IColorMatchingFunction functionData,
			Illuminant illuminant, double startWaveLength, double endWaveLength, double stepSize)
		{
			List<SpectrumXYZ> weightingFactors = new List<SpectrumXYZ>();

			// k is the sum of illuminant times Y over the grid: a flat illuminant of 100 with Y =
			// 1 at 31 points of step 10 gives k = 31000, so k2 = 100/31000, each y weight is about
			// 3.23 and the 31 weights add to 100.
			double k = 0.0;
			for (double iNm = startWaveLength; iNm <= endWaveLength; iNm += stepSize)
			{
				k += illuminant.Func_Intesity(iNm) * functionData.Func_Y(iNm) * stepSize;
			}

			// If illuminant times Y is zero everywhere in the range, k is 0 and k2 becomes
			// infinity.
			double k2 = 100.0 / k;

			double X = 0;
			double Y = 0;
			double Z = 0;
			double x;
			double y;
			double z;
			for (double iNm = startWaveLength; iNm <= endWaveLength; iNm += stepSize)
			{
				x = functionData.Func_X(iNm) * illuminant.Func_Intesity(iNm) * stepSize * k2;
				y = functionData.Func_Y(iNm) * illuminant.Func_Intesity(iNm) * stepSize * k2;
				z = functionData.Func_Z(iNm) * illuminant.Func_Intesity(iNm) * stepSize * k2;
				weightingFactors.Add(new SpectrumXYZ(iNm, x, y, z));
				X += x;
				Y += y;
				Z += z;
			}

			k = 0.0;
			for (double iNm = startWaveLength; iNm <= endWaveLength; iNm += stepSize)
			{
				k += functionData.Func_Y(iNm);
			}
			
			return weightingFactors;
		}

		/// <summary>
		/// Integrates the spectrum against the curves on a 5 nm grid from the first reading's NM to
		/// just below the last NM + ReadWidth, without an illuminant, then scales the sums by 683.
		/// </summary>
		public static void IntegralAttempt(IColorMatchingFunction functionData, SpectrumReadData spectrumData,
			out double X, out double Y, out double Z, bool isCentered)
		{
			X = 0;
			Y = 0;
			Z = 0;

			int spliceWidth = 1;
			if (spliceWidth < 2)
				spliceWidth = 2;
			if (spliceWidth.IsOdd())
				spliceWidth++;

			double halfWidth = spectrumData.ReadWidth / 2.0;

			double start = spectrumData.Readings.First().NM;
			double stop = spectrumData.Readings.Last().NM + spectrumData.ReadWidth;

			// The spectrum is sampled along straight lines between readings, at the left edge of
			// each 5 nm step.
			LinearSpline linSpline = LinearSpline.Interpolate
				(spectrumData.Readings.Select(t => t.NM).ToArray(), spectrumData.Readings.Select(t => t.Intensity).ToArray());

			for (double x_nm = start; x_nm < stop; x_nm += 5.0)
			{
				// Each curve's slice is its trapezoid area over [x_nm, x_nm + 5]: Func_X of 0.2 at
				// 500 and 0.4 at 505 gives (0.2 + 0.4) / 2 * 5 = 1.5.
				double i_x_nm = ((functionData.Func_X(x_nm)) + (functionData.Func_X(x_nm + 5.0))) / 2.0 * 5.0;
				double i_y_nm = ((functionData.Func_Y(x_nm)) + (functionData.Func_Y(x_nm + 5.0))) / 2.0 * 5.0;
				double i_z_nm = ((functionData.Func_Z(x_nm)) + (functionData.Func_Z(x_nm + 5.0))) / 2.0 * 5.0;

				X += linSpline.Interpolate(x_nm) * i_x_nm;
				Y += linSpline.Interpolate(x_nm) * i_y_nm;
				Z += linSpline.Interpolate(x_nm) * i_z_nm;
			}

			X *= 683;
			Y *= 683;
			Z *= 683;
		}

		/// <summary>
		/// Writes each reading's weighted X, Y, Z onto that reading and returns their sums; only
		/// wavelengths inside both the curves' range and the illuminant's table count.
		/// </summary>
		public static void CalculateXYZ(IColorMatchingFunction functionData, ISpectralData spectrumData, 
			out double X, out double Y, out double Z)
		{
			X = 0;
			Y = 0;
			Z = 0;
			spectrumData.ClearXYZ();

			double _X; 
			double _Y; 
			double _Z;

			double readWidth = spectrumData.ReadWidth;
			Illuminant illuminant = spectrumData.MeasurementIlluminant;
			
			// start and stop are the overlap of the two ranges: curves from 360 to 830 and a table
			// from 380 to 780 give 380 to 780.
			double start = Math.Max(functionData.Min_nm, illuminant.Distribution.First().NM);
			double stop = Math.Min(functionData.Max_nm, illuminant.Distribution.Last().NM);

			double intesitySum = 0.0;
			// This sum steps by ReadWidth rather than by the readings' own wavelengths, so
			// ReadWidth must be positive.
			for (double nm = start; nm <= stop; nm += readWidth)
			{
				double y_nm = illuminant.Func_Intesity(nm);
				double cy = (functionData.Func_Y(nm));
				intesitySum += (y_nm * cy);
			}

			intesitySum *= readWidth;   // Just a constant multiplier to the final intesity sum
			double k = 100.0 / intesitySum; // The normalization factor

			// Only for the shared Illuminants.E instance is k fixed at 0.01 instead of the
			// computed factor.
			if (illuminant == Illuminants.E)
			{
				k = 0.01;
			}

			foreach (WaveLengthData iReadData in spectrumData.Readings)
			{
				double nm = iReadData.NM;
				// Readings outside the overlap add nothing and keep what ClearXYZ left on them.
				if (nm < start || nm > stop)
					continue;

				// Example: illuminant 100, intensity 0.5, k = 100/31000 and width 10 give r = 100
				// * 0.5 * 683 * 0.003226 * 10, about 1101.6.
				double r = illuminant.Func_Intesity(nm) * iReadData.Intensity * 683.0 * k * readWidth;

				_X = (functionData.Func_X(nm)) * r;
				_Y = (functionData.Func_Y(nm)) * r;
				_Z = (functionData.Func_Z(nm)) * r;

				iReadData.X += _X;
				iReadData.Y += _Y;
				iReadData.Z += _Z;
				X += _X;
				Y += _Y;
				Z += _Z;
			}

			// Runs after every reading has been updated, so chart data sees the final per-reading
			// values.
			spectrumData.SetChartingReads();
		}

		/// <summary>
		/// Returns the intensity of the reading whose band [NM, NM + ReadWidth) holds waveLength,
		/// or 0 below the first reading or past the last band; unlike GetCurrentReadPoint it does
		/// not clamp to the end readings.
		/// </summary>
		private static double GetIntestiy(double waveLength, SpectrumReadData data)
		{
			if (waveLength < data.Readings.First().NM)
				return 0;

			foreach (WaveLengthData iData in data.Readings)
			{
				if ((waveLength >= iData.NM) && (waveLength < iData.NM + data.ReadWidth))
					return iData.Intensity;
			}

			return 0;
		}
	}
}
