/*
 * Builds and maintains eight gamut patterns, pattern indices 0 to 7 cast to GamutColor, each
 * generated at the configured GamutBit with unlit channels held at black. DoUpdateList creates the
 * points and swaps them in under syncRoot. GetRGB supplies the code values, and the same method
 * also backs the labels and colorspace lookups. Collection indices pack a color and a bit as
 * (color + 1) * CIEoffset + bit, and GetColorspaceIndexFromCollectionIndex unpacks them.
 * LastSetHDR records the HDR state of the last rebuild, so a gamma change can skip a rebuild that
 * would change nothing.
 */
using CalAppPlatform;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using System.Threading;
using static System.Math;

namespace Cal.CalIO
{
	public class GamutCollection : MeasureCollection
	{
		/// <summary>
		/// Stride for packed collection indices; the bit part has to stay below 1024 to come back
		/// intact through the modulo when decoded.
		/// </summary>
		private const int CIEoffset = 1024;
		/// <summary>
		/// HDR state seen at the end of the last DoUpdateList, compared against in OptionsChanged.
		/// </summary>
		private bool LastSetHDR;

		public override PropertyInfo[] ColorspaceProperties => MeasureDataPoint.ColorspaceProperties;

		internal GamutCollection(IColorspace theColorspace) : base(theColorspace, typeof (GamutMeasureDataPoint), true)
		{
			UpdateList();
			UpdateLabels();
		}

		protected override void OptionsChanged(string propertyName)
		{
			switch (propertyName)
			{
				case "GamutBit":
					UpdateList();
					break;
				case "Gamma":
				case "DisplaySurround":
					// A gamma or surround change rebuilds only in two cases: a custom set with
					// dynamic gamma is included, or the HDR state differs from the one the current
					// points were built under. Otherwise the points stay as they are.
					if ((!options.CC_IncludeCustom || !options.CC_CustomSet.DynamicGamma) && LastSetHDR == options.GammaController.IsHDR)
						break;
					UpdateList();
					break;
				default:
					base.OptionsChanged(propertyName);
					break;
			}
		}

		protected override void DoUpdateList()
		{
			List<MeasureDataPoint> oldPoints = new List<MeasureDataPoint>();
			lock (syncRoot)
			{
				List<MeasureDataPoint> points = new List<MeasureDataPoint>();

				// All eight bits are set, so every rebuild makes eight points, pattern indices 0
				// to 7.
				PatternMask = new BitArray(8, true);
				Utility.GetBitFromPercent(0.0, options.Is8Bit, options.IsVideoLevels);
				for (int i = 0; i < PatternMask.Length; i++)
				{
					if (PatternMask[i])
					{
						// GamutBit is the level for the lit channels; GetRGB fills the other
						// channels with black.
						GetRGB((GamutColor)i, (ushort)options.GamutBit, out int r, out int g, out int b);
						var newPoint = new GamutMeasureDataPoint(FullColorspace, i, (ushort)r, (ushort)g, (ushort)b, true);
						newPoint.PropertyChanged += OnMeasureDataPropertyChanged;
						newPoint.MeasurementUpdated += MeasurePointDataUpdated;
						UpdateLabel(newPoint);

						points.Add(newPoint);
					}
				}

				// The old list reference is taken before the swap, so its points can be detached
				// and disposed after the lock is released.
				oldPoints = items;
				Interlocked.Exchange(ref items, points);
				// Reset tells listeners that the whole list was replaced rather than edited item
				// by item.
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}

			// Unsubscribing before Dispose stops the discarded points from raising events into
			// this collection.
			foreach (var point in oldPoints)
			{
				point.PropertyChanged -= OnMeasureDataPropertyChanged;
				point.MeasurementUpdated -= MeasurePointDataUpdated;
				point.Dispose();
			}
			// Recorded after the rebuild, so the next gamma or surround change compares against
			// the state these points were built for.
			LastSetHDR = options.GammaController.IsHDR;
		}

		protected override void UpdateLabels()
		{
			foreach (var point in items)
			{
				UpdateLabel(point);
			}
		}

		protected void UpdateLabel(MeasureDataPoint dataPoint)
		{
			dataPoint.Label = GetDataPointString(dataPoint.PatternIndex, false, options.UI_Options.StimulusUnit);
		}

		protected string[] GetDataPointStrings(int[] activeDataPoints, bool AddSuffix, StimulusUnits stimUnit)
		{
			string[] dataPointStrings = new string[activeDataPoints.Length];
			for (int i = 0; i < activeDataPoints.Length; i++)
			{
				dataPointStrings[i] = GetDataPointString(activeDataPoints[i], AddSuffix, stimUnit);
			}

			return dataPointStrings;
		}

		/// <summary>
		/// Builds a label for one pattern in the requested unit. Percent gives the color name, or
		/// 100W for the white box. Bit units give the R G B code values at GamutLevel, converted to
		/// the unit. IRE gives an optional IRE prefix plus the color name, or 100 IRE White. Any
		/// other unit returns an empty string.
		/// </summary>
		protected string GetDataPointString(int patternIndex, bool AddSuffix, StimulusUnits stimUnit)
		{
			string dataPointString = "";
			string prefix;
			GamutColor currentColor = (GamutColor)patternIndex;
			if (stimUnit == StimulusUnits.percent)
			{
				if (AddSuffix)
					prefix = options.GamutLevel + "% ";
				else
					prefix = "";

				if (currentColor != GamutColor.WhiteBox)
					dataPointString = currentColor.ToString();
				else
					dataPointString = "100W";
			}
			if (stimUnit == StimulusUnits.bit || stimUnit == StimulusUnits.bit10 || stimUnit == StimulusUnits.bit12)
			{
				// Here the level comes from the GamutLevel percent, not from GamutBit.
				ushort targetBit = (ushort)Utility.GetBitFromPercent(options.GamutLevel,
					options.Is8Bit, options.IsVideoLevels);

				GetRGB(currentColor, targetBit, out int R, out int G, out int B);

				R = Utility.ShiftBitToUnit((ushort)R, stimUnit, options.Is8Bit);
				G = Utility.ShiftBitToUnit((ushort)G, stimUnit, options.Is8Bit);
				B = Utility.ShiftBitToUnit((ushort)B, stimUnit, options.Is8Bit);

				dataPointString = $"{R} {G} {B}";
			}
			if (stimUnit == StimulusUnits.IRE_NTSC || stimUnit == StimulusUnits.IRE_PAL)
			{
				if (AddSuffix)
					prefix = Utility.GetIREFromBit(options.GamutBit, options.Is8Bit, options.IsVideoLevels, stimUnit == StimulusUnits.IRE_NTSC) + " IRE ";
				else
					prefix = "";

				if (currentColor != GamutColor.WhiteBox)
					dataPointString = prefix + currentColor;
				else
					dataPointString = "100 IRE White";
			}
			return dataPointString;
		}

		/// <summary>
		/// Channels the color lights get bit, and the rest get the black code for the current bit
		/// depth and range. A color with no case leaves all three channels at 0.
		/// </summary>
		internal void GetRGB(GamutColor currentColor, int bit, out int r, out int g, out int b)
		{
			r = 0;
			g = 0;
			b = 0;

			int rampBit = bit;

			int blackBit = BitSpace.Black(options.Is8Bit, options.IsVideoLevels);

			switch (currentColor)
			{
				case GamutColor.White: //For white ramp
					r = rampBit;
					g = rampBit;
					b = rampBit;
					break;
				case GamutColor.Red:
					r = rampBit;
					g = blackBit;
					b = blackBit;
					break;
				case GamutColor.Green:
					r = blackBit;
					g = rampBit;
					b = blackBit;
					break;
				case GamutColor.Blue:
					r = blackBit;
					g = blackBit;
					b = rampBit;
					break;
				case GamutColor.Cyan:
					r = blackBit;
					g = rampBit;
					b = rampBit;
					break;
				case GamutColor.Magenta:
					r = rampBit;
					g = blackBit;
					b = rampBit;
					break;
				case GamutColor.Yellow:
					r = rampBit;
					g = rampBit;
					b = blackBit;
					break;
				// WhiteBox and the reference white ignore the bit argument and are always full white.
				case GamutColor.WhiteBox:
				case GamutColor.ReferenceWhite:
					r = BitSpace.White(options.Is8Bit, options.IsVideoLevels);
					g = BitSpace.White(options.Is8Bit, options.IsVideoLevels);
					b = BitSpace.White(options.Is8Bit, options.IsVideoLevels);
					break;
			}
		}

		public override ulong GetColorspaceIndexFromCollectionIndex(int index)
		{
			GamutColor color;
			int bit = options.GamutBit;
			// Indices up to 8 are plain pattern indices read at the current GamutBit; larger ones
			// are packed. Example: 3252 gives color 3252 / 1024 - 1 = 2 and bit 3252 % 1024 = 180.
			if (index > 8)
			{
				color = (GamutColor)(index / CIEoffset - 1);
				bit = index % CIEoffset;
			}
			else
				color = (GamutColor)index;

			GetRGB(color, bit, out int r, out int g, out int b);
			return Colorspace.EncodeRGB_Index((ushort)r, (ushort)g, (ushort)b);
		}

		/// <summary>
		/// Packs pattern p from 0 to 6 as (p + 1) * CIEoffset + GamutBit; for example, pattern 2 at
		/// bit 180 gives 3252. Pattern 7 packs the 100 percent bit with the first multiplier, so it
		/// decodes as color 0 at full level. Any other pattern gives 0.
		/// </summary>
		public override int GetCollectionIndexFromPatternIndex(int PatternIndex)
		{
			switch (PatternIndex)
			{
				case 0:
					return CIEoffset + options.GamutBit;
				case 1:
					return 2 * CIEoffset + options.GamutBit;
				case 2:
					return 3 * CIEoffset + options.GamutBit;
				case 3:
					return 4 * CIEoffset + options.GamutBit;
				case 4:
					return 5 * CIEoffset + options.GamutBit;
				case 5:
					return 6 * CIEoffset + options.GamutBit;
				case 6:
					return 7 * CIEoffset + options.GamutBit;
				case 7:
					return CIEoffset + Utility.GetBitFromPercent(100, options.Is8Bit, options.IsVideoLevels);
				default:
					return 0;
			}
		}
	}
}
