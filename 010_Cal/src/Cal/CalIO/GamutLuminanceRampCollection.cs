/*
 * Models a luminance ramp of one gamut color, where each collection index is itself the code level
 * of the lit channels. The selected gamut ramp levels in options decide which levels are present
 * through PatternMask, and a change to them refreshes the mask and rebuilds the list. Levels
 * become colorspace indices with unlit channels at black. The averages and contrast ratio below
 * are recomputed from the current points on every read, so each measurement update raises change
 * notifications for them.
 */
using CalAppPlatform;
using System.Collections;
using System.Linq;

namespace Cal.CalIO
{
	public class GamutLuminanceRampCollection : LuminanceRampCollection
	{
		internal GamutLuminanceRampCollection(IColorspace theColorspace, GamutColor rampColor) : base(theColorspace, rampColor, false)
		{
		}

		/// <summary>
		/// Replaces the mask from options and then rebuilds; any other option name goes to the base
		/// class.
		/// </summary>
		protected override void OptionsChanged(string propertyName)
		{
			if (propertyName == "SelectedGamutRampLevels")
			{
				PatternMask = GetPatternMask();
				UpdateList();
			}
			else
				base.OptionsChanged(propertyName);
		}

		public override ulong GetColorspaceIndexFromCollectionIndex(int index)
		{
			int level = index;
			ulong colorspaceIndex;
			ushort black = (ushort)BitSpace.Black(options.Is8Bit, options.IsVideoLevels);
			// The level fills the channels the ramp color lights, and black fills the rest.
			// Example: a Cyan ramp at level 200, with black at 16, encodes (16, 200, 200). A color
			// without a case, such as White, sets all three channels to the level.
			switch (CurrentColor)
			{
				case GamutColor.Red:
					colorspaceIndex = Colorspace.EncodeRGB_Index((ushort)level, black, black);
					break;
				case GamutColor.Green:
					colorspaceIndex = Colorspace.EncodeRGB_Index(black, (ushort)level, black);
					break;
				case GamutColor.Blue:
					colorspaceIndex = Colorspace.EncodeRGB_Index(black, black, (ushort)level);
					break;
				case GamutColor.Cyan:
					colorspaceIndex = Colorspace.EncodeRGB_Index(black, (ushort)level, (ushort)level);
					break;
				case GamutColor.Magenta:
					colorspaceIndex = Colorspace.EncodeRGB_Index((ushort)level, black, (ushort)level);
					break;
				case GamutColor.Yellow:
					colorspaceIndex = Colorspace.EncodeRGB_Index((ushort)level, (ushort)level, black);
					break;
				default: //White or White Box
					colorspaceIndex = Colorspace.EncodeRGB_Index((ushort)level, (ushort)level, (ushort)level);
					break;
			}

			return colorspaceIndex;
		}

		protected override BitArray GetPatternMask()
		{
			// Wraps the options mask in a new BitArray, which copies its bits, so later edits to
			// the options mask leave this collection's mask alone until the next refresh.
			return new BitArray(options.SelectedGamutRampLevels.PatternMask);
		}

		protected override void OnMeasuredPointUpdated()
		{
			// These properties are computed on read, so listeners see new values only when
			// notified here.
			base.OnMeasuredPointUpdated();
			OnPropertyChanged("CCTAverage");
			OnPropertyChanged("RedAverage");
			OnPropertyChanged("RedAverageAbsolute");
			OnPropertyChanged("GreenAverage");
			OnPropertyChanged("GreenAverageAbsolute");
			OnPropertyChanged("BlueAverage");
			OnPropertyChanged("BlueAverageAbsolute");
			OnPropertyChanged("OnOffCR");
		}

		protected override void UpdateLabel(MeasureDataPoint dataPoint)
		{
			dataPoint.Label = GetDataPointString(dataPoint.PatternIndex, options.UI_Options.StimulusUnit, options.Is8Bit, options.IsVideoLevels, false);
		}
		#region Ramp Averages
		/// <summary>
		/// Mean CCT over measured, non-black points. Example: 6400 K and 6600 K give 6500 K. With
		/// no qualifying point both the sum and the count stay 0, and the result is NaN.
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

		/// <summary>
		/// Same filter and mean as CCTAverage, applied to Percent_Red; the green and blue averages
		/// and the Absolute variants below follow the same pattern on their own fields.
		/// </summary>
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
		/// Ratio of Y at the 100 percent point to Y at the 0 percent point, computed only when both
		/// points exist and are measured, and 0 otherwise. Example: Y 120 over Y 0.06 gives 2000.
		/// </summary>
		public double OnOffCR => items.FirstOrDefault(MeasureDataPoint => MeasureDataPoint.StimulusPercent == 0.0)?.IsSet == true
			&& items.FirstOrDefault(MeasureDataPoint => MeasureDataPoint.StimulusPercent == 100.0)?.IsSet == true
			? items.FirstOrDefault(MeasureDataPoint => MeasureDataPoint.StimulusPercent == 100.0).Y
			/ items.FirstOrDefault(MeasureDataPoint => MeasureDataPoint.StimulusPercent == 0.0).Y
			: 0;
		#endregion Ramp Averages

	}
}
