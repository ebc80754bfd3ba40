/*
 * Models the white grayscale ramp, where each collection index is a code level sent equally to R,
 * G and B. The levels present follow the selected grayscale levels in options, and changing them
 * refreshes PatternMask and rebuilds the list. The Grayscale Only properties derive summary
 * figures from the current points on every read. Color averages use measured non-black points, and
 * the JND and GSDF figures use points with nonzero stimulus. Each measurement update raises change
 * notifications for most of them, so bound views recompute.
 */
using CalAppPlatform;
using System;
using System.Collections;
using System.Linq;
using System.Reflection;

namespace Cal.CalIO
{
	public class GrayscaleCollection : LuminanceRampCollection
	{
		private int updatedPatternMask;

		public override PropertyInfo[] ColorspaceProperties => LuminanceMeasurementDataPoint.ColorspaceProperties;

		internal GrayscaleCollection(IColorspace theColorspace) : base(theColorspace, GamutColor.White, false)
		{
		}

		protected override void OptionsChanged(string propertyName)
		{
			if (propertyName == "SelectedGrayscaleLevels")
			{
				updatedPatternMask++;
				PatternMask = GetPatternMask();
				UpdateList();
			}
			else
				base.OptionsChanged(propertyName);
		}

		/// <summary>
		/// Example: index 128 encodes as (128, 128, 128).
		/// </summary>
		public override ulong GetColorspaceIndexFromCollectionIndex(int index)
		{
			return Colorspace.EncodeRGB_Index((ushort)index, (ushort)index, (ushort)index);
		}

		protected override BitArray GetPatternMask()
		{
			// Returns the options' own BitArray, not a copy, so this collection shares the
			// instance with the options.
			return options.SelectedGrayscaleLevels.PatternMask;
		}

		protected override void OnMeasuredPointUpdated()
		{
			base.OnMeasuredPointUpdated();
			OnPropertyChanged("CCTAverage");
			OnPropertyChanged("RedAverage");
			OnPropertyChanged("RedAverageAbsolute");
			OnPropertyChanged("GreenAverage");
			OnPropertyChanged("GreenAverageAbsolute");
			OnPropertyChanged("BlueAverage");
			OnPropertyChanged("BlueAverageAbsolute");
			OnPropertyChanged("OnOffCR");
			OnPropertyChanged("JND_RMS_ERROR");
			OnPropertyChanged("JND_Max");
			OnPropertyChanged("AVG_JND_Per_Bit");
			OnPropertyChanged("Max_GSDF_Diff_Percentage");
		}

		protected override void UpdateLabel(MeasureDataPoint dataPoint)
		{
			dataPoint.Label = GetDataPointString(dataPoint.PatternIndex, options.UI_Options.StimulusUnit, options.Is8Bit, options.IsVideoLevels, false);
		}

		#region Grayscale Only
		/// <summary>
		/// Taken from the full colorspace rather than from the points in this list.
		/// </summary>
		public double OnOffCR => FullColorspace.OnOffCR;

		/// <summary>
		/// Mean CCT over measured, non-black points; with none, 0 / 0 gives NaN. The red, green and
		/// blue averages below use the same filter and mean on their own fields.
		/// </summary>
		public double CCTAverage
		{
			get
			{
				var totalCCT = 0.0;
				double ptCnt = 0;
				foreach (var pt in items)
				{
					if (pt.IsSet && !pt.IsBlack)
					{
						totalCCT += pt.CCT;
						ptCnt++;
					}
				}
				return totalCCT / ptCnt;
			}
		}

		public double RedAverage
		{
			get
			{
				var totalRed = 0.0;
				double ptCnt = 0;
				foreach (var pt in items)
				{
					if (pt.IsSet && !pt.IsBlack)
					{
						totalRed += pt.Percent_Red;
						ptCnt++;
					}
				}
				return totalRed / ptCnt;
			}
		}

		public double RedAverageAbsolute
		{
			get
			{
				var totalRed = 0.0;
				double ptCnt = 0;
				foreach (var pt in items)
				{
					if (pt.IsSet && !pt.IsBlack)
					{
						totalRed += pt.RedAbsolute;
						ptCnt++;
					}
				}
				return totalRed / ptCnt;
			}
		}

		public double GreenAverage
		{
			get
			{
				var totalGreen = 0.0;
				double ptCnt = 0;
				foreach (var pt in items)
				{
					if (pt.IsSet && !pt.IsBlack)
					{
						totalGreen += pt.Percent_Green;
						ptCnt++;
					}
				}
				return totalGreen / ptCnt;
			}
		}

		public double GreenAverageAbsolute
		{
			get
			{
				var totalGreen = 0.0;
				double ptCnt = 0;
				foreach (var pt in items)
				{
					if (pt.IsSet && !pt.IsBlack)
					{
						totalGreen += pt.GreenAbsolute;
						ptCnt++;
					}
				}
				return totalGreen / ptCnt;
			}
		}

		public double BlueAverage
		{
			get
			{
				var totalBlue = 0.0;
				double ptCnt = 0;
				foreach (var pt in items)
				{
					if (pt.IsSet && !pt.IsBlack)
					{
						totalBlue += pt.Percent_Blue;
						ptCnt++;
					}
				}
				return totalBlue / ptCnt;
			}
		}

		public double BlueAverageAbsolute
		{
			get
			{
				var totalBlue = 0.0;
				double ptCnt = 0;
				foreach (var pt in items)
				{
					if (pt.IsSet && !pt.IsBlack)
					{
						totalBlue += pt.BlueAbsolute;
						ptCnt++;
					}
				}
				return totalBlue / ptCnt;
			}
		}

		/// <summary>
		/// Root mean square of the gap between measured and target average JND per level, taken
		/// over points with nonzero stimulus; 0 when there are none. Example: gaps of 0.1 and 0.3
		/// give sqrt((0.01 + 0.09) / 2), about 0.224. Each such point is read as a
		/// LuminanceMeasurementDataPoint; any other type makes the as-cast null and the read
		/// throws.
		/// </summary>
		public double JND_RMS_ERROR
		{
			get
			{
				var qualifyingPoints = items.Where(point => point.StimulusPercent != 0).ToList();
				return qualifyingPoints.Count > 0
					? Math.Sqrt(qualifyingPoints.Sum(point =>
						Math.Pow((point as LuminanceMeasurementDataPoint).AVG_JNDperDDL - (point as LuminanceMeasurementDataPoint).Target_AVG_JNDperDDL, 2))
						/ qualifyingPoints.Count)
					: 0;
			}
		}

		/// <summary>
		/// Largest absolute gap between measured and target average JND per level among
		/// nonzero-stimulus points, or 0 when there are none.
		/// </summary>
		public double JND_Max
		{
			get
			{
				var qualifyingPoints = items.Where(point => point.StimulusPercent != 0).ToList();
				return qualifyingPoints.Count > 0
					? qualifyingPoints.Max(point =>
						Math.Abs((point as LuminanceMeasurementDataPoint).AVG_JNDperDDL - (point as LuminanceMeasurementDataPoint).Target_AVG_JNDperDDL))
					: 0;
			}
		}

		/// <summary>
		/// Span of target JND divided by span of red code level across all points, black included.
		/// Example: targets from 50 to 650 over levels 16 to 235 give 600 / 219, about 2.74.
		/// </summary>
		public double AVG_JND_Per_Bit
		{
			get
			{
				double minRedBit = items.Min(point => point.RedIndex);
				double maxRedBit = items.Max(point => point.RedIndex);
				var minJND = items.Min(point => point.Target_JND);
				return (items.Max(point => point.Target_JND) - minJND) / (maxRedBit - minRedBit);
			}
		}

		/// <summary>
		/// Largest GSDF difference percentage among nonzero-stimulus points, or 0 when there are
		/// none. Avg_GSDF_Diff_Percentage below takes the mean instead and is not in the
		/// notification list.
		/// </summary>
		public double Max_GSDF_Diff_Percentage
		{
			get
			{
				var qualifyingPoints = items.Where(point => point.StimulusPercent != 0).ToList();
				return qualifyingPoints.Count > 0
					? qualifyingPoints.Max(point =>
						(point as LuminanceMeasurementDataPoint).GSDF_Diff_Percentage)
					: 0;
			}
		}

		public double Avg_GSDF_Diff_Percentage
		{
			get
			{
				var qualifyingPoints = items.Where(point => point.StimulusPercent != 0).ToList();
				return qualifyingPoints.Count > 0
					? qualifyingPoints.Average(point =>
						(point as LuminanceMeasurementDataPoint).GSDF_Diff_Percentage)
					: 0;
			}
		}
		#endregion
	}
}
