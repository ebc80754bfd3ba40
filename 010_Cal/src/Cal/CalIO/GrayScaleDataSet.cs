/*
 * Presents a grayscale measurement run as a data set. It wraps a GrayscaleCollection, forwards
 * that collection's summary statistics and the last point's color errors as properties, and
 * publishes a fixed list of property names that is built once in the constructor. Cursor moves set
 * PatternCursor under SyncRoot and then raise OnCursorMoved. Alignment takes two steps:
 * FindMiddleAnchor puts a single derivative zero crossing of the red+blue−green signal into the
 * middle slot of AlignmentPoints. FindPointAlignment then fills every slot around that anchor and
 * makes up positions when the crossings run out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CalAppPlatform;

namespace Cal.CalIO
{
	public class GrayScaleDataSet : XYZ_CalDataSet
	{
		/// <summary>
		/// Built in the constructor in a fixed order: the colorspace names, then DataSetNumbers,
		/// then newPropsArray. PropertyNames hands out this same array instance on each call.
		/// </summary>
		private readonly string[] fullPropertyNames;
		/// <summary>
		/// Statistic names that are appended after the colorspace and data set names; they match
		/// property names declared on this class.
		/// </summary>
		private static readonly string[] newPropsArray = {
			"RedAverage","RedAverageAbsolute", "GreenAverage","GreenAverageAbsolute", "BlueAverage","BlueAverageAbsolute",
			"CCTAverage", "TotalGamma","TotalGammaAbsolute", "OnOffCR", "AmbientBlackRatio",
			"PeakReading_dE76_LUV", "PeakReading_dE76_Lab", "PeakReading_dE94", "PeakReading_dE2000", "PeakReading_dE_ICtCp_240", "PeakReading_dE_ITP",
			"PeakReading_dEuv", "PeakReading_dEMax",
			 "JND_RMS_ERROR", "JND_Max", "AVG_JND_Per_Bit",
			"Max_GSDF_Diff_Percentage", "Avg_GSDF_Diff_Percentage", "Max_GSDF_Diff_Percentage_Point"
		};

		/// <summary>
		/// The same object as Measurements, cast once in the constructor so the forwarding
		/// properties below can read the grayscale statistics directly.
		/// </summary>
		private GrayscaleCollection grayscaleMeasurementCollection;

		/// <summary>
		/// True when the cursor sits on the index that GetBitFromPercent gives for 100% under the
		/// current 8-bit and video-level options.
		/// </summary>
		internal bool At100Percent => Utility.GetBitFromPercent(100, theOptionsProvider.Options.Is8Bit, theOptionsProvider.Options.IsVideoLevels) == PatternCursor;

		public double CCTAverage => grayscaleMeasurementCollection.CCTAverage;
		public double RedAverage => grayscaleMeasurementCollection.RedAverage;
		public double RedAverageAbsolute => grayscaleMeasurementCollection.RedAverageAbsolute;
		public double GreenAverage => grayscaleMeasurementCollection.GreenAverage;
		public double GreenAverageAbsolute => grayscaleMeasurementCollection.GreenAverageAbsolute;
		public double BlueAverage => grayscaleMeasurementCollection.BlueAverage;
		public double BlueAverageAbsolute => grayscaleMeasurementCollection.BlueAverageAbsolute;
		public double TotalGamma => grayscaleMeasurementCollection.TotalGamma;
		public double TotalGammaAbsolute => grayscaleMeasurementCollection.TotalGammaAbsolute;
		public double OnOffCR => grayscaleMeasurementCollection.OnOffCR;

		public double JND_RMS_ERROR => grayscaleMeasurementCollection.JND_RMS_ERROR;
		public double JND_Max => grayscaleMeasurementCollection.JND_Max;
		public double AVG_JND_Per_Bit => grayscaleMeasurementCollection.AVG_JND_Per_Bit;

		public double AmbientBlackRatio => grayscaleMeasurementCollection.AmbientBlackRatio;
		/// <summary>
		/// The PeakReading values come from the last point in the collection, not from an aggregate
		/// over all points.
		/// </summary>
		public double PeakReading_dE76_LUV => grayscaleMeasurementCollection.Last().dE76_LUV;
		public double PeakReading_dE76_Lab => grayscaleMeasurementCollection.Last().dE76_Lab;
		public double PeakReading_dE94 => grayscaleMeasurementCollection.Last().dE94;
		public double PeakReading_dE2000 => grayscaleMeasurementCollection.Last().dE2000;
		public double PeakReading_dE_ICtCp_240 => grayscaleMeasurementCollection.Last().dE_ICtCp_240;
		public double PeakReading_dE_ITP => grayscaleMeasurementCollection.Last().dEITP;
		public double PeakReading_dEuv => grayscaleMeasurementCollection.Last().dEuv;
		public double PeakReading_dEMax => grayscaleMeasurementCollection.Last().dEMax;
		public double PeakReading_dECalibrationMax => grayscaleMeasurementCollection.Last().dECalibrationMax;

		public double Max_GSDF_Diff_Percentage => grayscaleMeasurementCollection.Max_GSDF_Diff_Percentage;
		public double Avg_GSDF_Diff_Percentage => grayscaleMeasurementCollection.Avg_GSDF_Diff_Percentage;
		public string Max_GSDF_Diff_Percentage_Point
		{
			get
			{
				var maxTarget = Max_GSDF_Diff_Percentage;
				// Matches on exact equality with the maximum. On ties the first point wins, and
				// the result is an empty string when no point matches.
				var maxMeasurement = Measurements.FirstOrDefault(point => (point as LuminanceMeasurementDataPoint).GSDF_Diff_Percentage == maxTarget);
				if (maxMeasurement != null)
					return maxMeasurement.Label;
				return "";
			}
		}
		/// <summary>
		/// Hides the base static so that reflection covers this class's forwarding properties;
		/// DataSetProps returns it to the base class.
		/// </summary>
		private static new PropertyInfo[] _DataSetProps = typeof(GrayScaleDataSet).GetProperties();

		protected override PropertyInfo[] DataSetProps
		{
			get { return GrayScaleDataSet._DataSetProps; }
		}

		internal GrayScaleDataSet(Colorspace colorspace, IOptionsProvider options) : base(options, new GrayscaleCollection(colorspace), RunType.GrayScale, typeof(LuminanceMeasurementDataPoint))
		{
			// The mask has to be set before UpdateActiveDataPoints runs at the end of the
			// constructor.
			patternMask = theOptionsProvider.Options.SelectedGrayscaleLevels.PatternMask;
			grayscaleMeasurementCollection = Measurements as GrayscaleCollection;
			var newFullProperties = new List<string>();
			newFullProperties.AddRange(LuminanceMeasurementDataPoint.ColorspacePropertyNames);
			newFullProperties.AddRange(DataSetNumbers);
			newFullProperties.AddRange(newPropsArray);
			fullPropertyNames = newFullProperties.ToArray();
			UpdateActiveDataPoints();
		}

		public bool Is8Bit => theOptionsProvider.Options.Is8Bit;
		public bool IsVideoLevels => theOptionsProvider.Options.IsVideoLevels;

		protected override void myMeasurements_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Refreshes the mask from the collection before the base handler runs, so the base
			// sees the current mask. The no-black snapshot is rebuilt afterwards.
			patternMask = Measurements.PatternMask;
			base.myMeasurements_CollectionChanged(sender, e);
			UpdateNoBlacks();
		}

		protected override void OnMeasurementsChanged()
		{
			base.OnMeasurementsChanged();
			UpdateNoBlacks();
		}

		private void UpdateNoBlacks()
		{
			// Makes a copied snapshot rather than a live view, so it has to be rebuilt on every
			// change to Measurements.
			Measurements_NoBlack = new System.Collections.ObjectModel.ReadOnlyCollection<MeasureDataPoint>(Measurements.Where(point => !point.IsBlack).ToList());
			OnPropertyChanged(nameof(Measurements_NoBlack));
		}

		public System.Collections.ObjectModel.ReadOnlyCollection<MeasureDataPoint> Measurements_NoBlack { get; private set; }

		internal override ISourcePattern GetCurrentPattern()
		{
			RGB_SourcePattern pattern = (RGB_SourcePattern)base.GetCurrentPattern();
			// Bit stimulus units get a localized "LEVEL" prefix; every other unit gets a "%"
			// suffix.
			if (theOptionsProvider.Options.UI_Options.StimulusUnit == StimulusUnits.bit || theOptionsProvider.Options.UI_Options.StimulusUnit == StimulusUnits.bit10 || theOptionsProvider.Options.UI_Options.StimulusUnit == StimulusUnits.bit12)
			{
				pattern.PatternName = CalAppPlatform.Localizer.LOC("LEVEL") + " " + pattern.PatternName;
			}
			else
			{
				pattern.PatternName += "%";
			}
			return pattern;
		}

		/// <summary>
		/// Moves to the middle pattern of the mask and returns it; -1 (cursor unchanged) when the
		/// mask is empty.
		/// </summary>
		internal int GoToMiddlePattern()
		{
			lock (SyncRoot)
			{
				// Picks the upper middle when the count is even. For example, active indices 2, 5,
				// 9, 11 give 4/2 = 2, so the cursor moves to 9.
				var active = Enumerable.Range(0, patternMask.Count).Where(i => patternMask[i]).ToList();
				if (active.Count == 0)
					return -1;
				PatternCursor = active[active.Count / 2];
				OnCursorMoved();
				return PatternCursor;
			}
		}

		/// <summary>
		/// Moves to the next pattern of the search, alternating just above and just below the
		/// patterns already searched, and adds it to search; false when the mask has none left.
		/// </summary>
		internal bool NextSearchPattern(ref List<int> search)
		{
			lock (SyncRoot)
			{
				// search must not be empty, because Max and Min throw on an empty list. Inactive
				// mask entries are skipped on both sides.
				int above = search.Max() + 1, below = search.Min() - 1;
				while (above < patternMask.Count && !patternMask[above]) above++;
				while (below >= 0 && !patternMask[below]) below--;
				// An odd count tries above first and an even count tries below first. Starting
				// with {5} on a full mask gives 6, then 4, then 7.
				bool upFirst = search.Count % 2 == 1;
				// When the preferred side is used up, the other side is tried. When both are used
				// up, next is -1 and the cursor stays where it is.
				int next = upFirst ? (above < patternMask.Count ? above : below) : (below >= 0 ? below : (above < patternMask.Count ? above : -1));
				if (next < 0)
					return false;
				search.Add(next);
				PatternCursor = next;
				OnCursorMoved();
				return true;
			}
		}

		internal bool GoTo100Percent()
		{
			lock (SyncRoot)
			{
				int bitRequired = Utility.GetBitFromPercent(100, theOptionsProvider.Options.Is8Bit, theOptionsProvider.Options.IsVideoLevels);
				// When the 100% level is inactive in the mask, the method returns false and the
				// cursor does not move.
				if (patternMask[bitRequired])
				{
					PatternCursor = bitRequired;
					OnCursorMoved();
					return true;
				}
				return false;
			}
		}

		static internal bool GoTo100Percent(GrayScaleDataSet[] theDataSets)
		{
			// Locks every set for the whole loop. It stops at the first set that cannot reach
			// 100%, and sets earlier in the array have already moved by then.
			CalDataSet.LockData(theDataSets);
			try
			{
				for (int i = 0; i < theDataSets.Length; i++)
				{
					var dataSet = theDataSets[i];
					if (!dataSet.GoTo100Percent())
					{
						return false;
					}
				}
			}
			finally
			{
				CalDataSet.UnlockData(theDataSets);
			}
			return true;
		}

		public void SetExpectedPoints(int pointCount)
		{
			// Does nothing when the count already matches, so existing points are kept. Otherwise
			// every slot is reset to -1.
			if (AlignmentPoints.Count != pointCount)
			{
				// AnchorPoint is read before AlignmentPoints is replaced and written back
				// afterwards, so its value carries over to the new list.
				int anchor = AnchorPoint;
				var list = new List<int>();
				for (int i = 0; i < pointCount; i++)
				{
					list.Add(-1);
				}

				AlignmentPoints = list;
				AnchorPoint = anchor;
			}
		}

		public override bool FindMiddleAnchor()
		{
			// Fewer than 40 set measurements are treated as too few to find an anchor.
			if (Measurements.Count(m => m.IsSet) < 40)
				return false;

			var points = new List<double>();
			int startBit = UInt16.MaxValue;
			var ordMeasurementCopy = Measurements.Where(m => m.IsSet).OrderBy(m => m.RedIndex).ToList();
			startBit = ordMeasurementCopy[0].RedIndex;

			ushort lastBit = 0;
			foreach (var m in ordMeasurementCopy)
			{
				// Walks the points in RedIndex order. A point past a gap is skipped because
				// lastBit stays at the last index that was used, so entry i of points stands for
				// startBit + i.
				if (lastBit == 0 || m.RedIndex == (lastBit + 1))
				{
					var red = m.Percent_Red;
					var blue = m.Percent_Blue;
					var green = m.Percent_Green;

					// Each sample is red% + blue% − green% of the measured point.
					points.Add(red + blue - green);
					lastBit = m.RedIndex;
				}
			}

			var zeroCrossings = Formulas.FindZeroCrossings(Formulas.CalcFirstDerivates(Formulas.SmoothData(points)), 5, 6, AnchorThreshold, AnchorThreshold, true);
			// Shifts each crossing from a position in the list back to a RedIndex.
			zeroCrossings = zeroCrossings.Select(c => c + startBit).ToList();
			var aPoints = new List<int>();
			for (int i = 0; i < AlignmentPoints.Count; i++)
			{
				aPoints.Add(-1);
			}

			// Exactly one crossing counts as the anchor. It goes in slot (Count−1)/2, which is
			// slot 3 for 7 points and slot 2 for 6 points. Any other count clears every slot to
			// -1.
			if (zeroCrossings.Count == 1)
			{
				var numMiddle = (AlignmentPoints.Count - 1) / 2;
				aPoints[numMiddle] = zeroCrossings[0];
				AlignmentPoints = aPoints;
				return true;
			}
			else
			{
				AlignmentPoints = aPoints;
				return false;
			}
		}

		public override bool FindPointAlignment()
		{
			var points = new List<double>();
			int startBit = UInt16.MaxValue;
			ushort endBit = 0;
			// Unlike FindMiddleAnchor, this uses every set point with no gap check and no minimum
			// count.
			foreach (var m in Measurements.Where(m => m.IsSet).OrderBy(m => m.RedIndex))
			{
				if (m.RedIndex < startBit)
				{
					startBit = m.RedIndex;
				}

				if (m.RedIndex > endBit)
				{
					endBit = m.RedIndex;
				}

				var red = m.Percent_Red;
				var blue = m.Percent_Blue;
				var green = m.Percent_Green;

				points.Add(red + blue - green);
			}
			var zeroCrossings = Formulas.FindZeroCrossings(Formulas.CalcFirstDerivates(Formulas.SmoothData(points)), 3, 6, MinThreshold, MaxThreshold, false);
			zeroCrossings = zeroCrossings.Select(c => c + startBit).ToList();
			var aPoints = new List<int>();
			int numMiddle = (AlignmentPoints.Count - 1) / 2;

			// Holds the anchor from FindMiddleAnchor, or -1 when none was found.
			int anchorPoint = AlignmentPoints[numMiddle];
			// Without an anchor, the crossing list is centered on the middle slot. For example, 9
			// slots and 5 crossings give halfWindow 2 and start index 4−2 = 2, the middle
			// crossing.
			int halfWindow = (AlignmentPoints.Count - zeroCrossings.Count) / 2;
			int zeroStartIndex = numMiddle - halfWindow;
			if (anchorPoint > 0)
			{
				// With an anchor, the nearest crossing becomes the middle point, and neighbours
				// are taken outward from its position.
				int closestVal = zeroCrossings.OrderBy(v => Math.Abs(v - anchorPoint)).FirstOrDefault();
				aPoints.Add(closestVal);
				zeroStartIndex = zeroCrossings.IndexOf(closestVal);
			}
			else if (zeroStartIndex >= 0 && zeroStartIndex < zeroCrossings.Count)
			{
				aPoints.Add(zeroCrossings[zeroStartIndex]);
			}
			else
			{
				// Returns without touching AlignmentPoints.
				return false;
			}

			// Fills the slots below the middle with the crossings below the start index, and makes
			// up positions once those run out.
			for (int i = numMiddle - 1, j = zeroStartIndex - 1; i >= 0; i--)
			{
				if (j >= 0)
				{
					int val = zeroCrossings[j];
					aPoints.Add(val);
				}
				else
				{
					// aPoints always holds the middle point here, so Min and Max never see an
					// empty list.
					int currentMin = aPoints.Min();
					if (MissingPeaksToEnd)
					{
						int diff = currentMin - startBit;
						int addend = i + 1;
						// Spreads the remaining slots evenly down to startBit. For example, with
						// startBit 16 and currentMin 100, i = 3 gives 16+3·84/4 = 79. After that
						// come 58, 37 and finally 16.
						int offset = startBit + ((addend - 1) * diff / (addend));
						aPoints.Add(offset);
					}
					else
					{
						// Otherwise steps one below the lowest point, never going below startBit.
						var val = currentMin - 1;
						if (val < startBit)
							val = startBit;
						aPoints.Add(val);
					}
				}
				j--;
			}

			// Fills the slots above the middle in the same way.
			for (int i = numMiddle + 1, j = zeroStartIndex + 1; i < AlignmentPoints.Count; i++)
			{
				if (j < zeroCrossings.Count)
				{
					int val = zeroCrossings[j];
					aPoints.Add(val);
				}
				else
				{
					int currentMax = aPoints.Max();
					if (MissingPeaksToEnd)
					{
						// For 8-bit video levels the fill aims at 235, the video white code, even
						// when no measurement reached it.
						if (IsVideoLevels && (Is8Bit && currentMax < 235))
							endBit = 235;
						int diff = endBit - currentMax;
						int addend = AlignmentPoints.Count - i;
						// For example, with currentMax 200, endBit 235 and two slots left, the
						// result is 200+35/2 = 217, and then 235.
						int offset = currentMax + (diff / (addend));
						aPoints.Add(offset);
					}
					else
					{
						var val = currentMax + 1;
						if (val > endBit)
							val = endBit;
						aPoints.Add(val);
					}
				}
				j++;
			}
			// Sorting is needed because aPoints was built as the middle point, then the downward
			// fill, then the upward fill.
			AlignmentPoints = aPoints.OrderBy(v => v).ToList();

			return true;
		}

		internal override bool AllDataInitialized()
		{
			lock (SyncRoot)
			{
				// An empty collection counts as fully initialized.
				foreach (MeasureDataPoint d in Measurements)
				{
					if (!d.IsSet)
						return false;
				}
			}
			return true;
		}

		internal override bool CurrentDataInitialized()
		{
			lock (SyncRoot)
			{
				int pos = PatternCursor;
				int blackBit = Utility.GetBitFromPercent(0, theOptionsProvider.Options.Is8Bit, theOptionsProvider.Options.IsVideoLevels);
				int whiteBit = Utility.GetBitFromPercent(100, theOptionsProvider.Options.Is8Bit, theOptionsProvider.Options.IsVideoLevels);

				if (pos == -1)
					return false;

				// The black level is required only when UseMeasuredBlack is on. The white level
				// and the cursor's level must always be set.
				var bit0MeasurementSetStatus = !theOptionsProvider.Options.UseMeasuredBlack || Measurements.GetByPatternIndex(blackBit).IsSet;
				return bit0MeasurementSetStatus && Measurements.GetByPatternIndex(pos).IsSet && Measurements.GetByPatternIndex(whiteBit).IsSet;
			}
		}

		protected static List<string> GetDataPointColorspaceNames()
		{
			// Returns a new list, so callers can change it without touching the shared names.
			return LuminanceMeasurementDataPoint.ColorspacePropertyNames.ToList();
		}

		public override string[] PropertyNames
		{
			get
			{
				return fullPropertyNames;
			}
		}
	}
}
