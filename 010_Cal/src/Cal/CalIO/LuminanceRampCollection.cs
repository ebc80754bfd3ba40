using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;

using CalAppPlatform;


#pragma warning disable 1591 // disallow warnings for missing comments

namespace Cal.CalIO
{
	public abstract class LuminanceRampCollection : MeasureCollection
	{
		/// <summary>
		/// The pattern to display that will correspond with the result of <see cref="MeasureCollection.GetPartitionMask"/>
		/// </summary>
		/// <returns>The pattern that will be create stimulus in MeasureDataPoint items in <see cref="MeasureCollection.items"/> that
		/// will be one to one with the mask</returns>
		/// <remarks>
		/// this value is not stored and the calculation will happen each time this instance is created.
		/// </remarks>
		protected abstract BitArray GetPatternMask();
		protected abstract void UpdateLabel(MeasureDataPoint dataPoint);

		/// <summary>Contains the luminance targets used in calibration</summary>
		public ReadOnlyCollection<MeasureDataPoint> LuminanceTargetCollection { get; private set; }

		/// <summary>The color channel that is varying in stimuli in this list</summary>
		public GamutColor CurrentColor { get; private set; }

		/// <summary>The properties on types of <see cref="MeasureDataPoint"/> in <see cref="MeasureCollection.items"/> that colorspace information pulls from</summary>
		public override PropertyInfo[] ColorspaceProperties
		{
			get
			{
				return LuminanceMeasurementDataPoint.ColorspaceProperties;
			}
		}

		/// <summary>Create a LuminanceRampCollection for a specific color channel</summary>
		/// <param name="theColorspace">The associated IColorspace</param>
		/// <param name="currentColor">The channel that will be varied between each sample measurement</param>
		internal LuminanceRampCollection(IColorspace theColorspace, GamutColor currentColor, bool treatGrayAsGamut)
			: base(theColorspace, typeof(LuminanceMeasurementDataPoint), true)
		{
			LuminanceTargetCollection = new ReadOnlyCollection<MeasureDataPoint>(new List<MeasureDataPoint>());
			CurrentColor = currentColor;
			PatternMask = GetPatternMask();
			UpdateList();
		}

		protected override void OptionsChanged(string propertyName)
		{
			if (propertyName == "StimulusUnit")
				UpdateLabels();
			else
				base.OptionsChanged(propertyName);
		}

		/// <summary>Creates collection of <see cref="LuminanceMeasurementDataPoint"/> objects</summary>
		/// <remarks>This method is called by the constructor, and when a partition option is changed.</remarks>
		protected override void DoUpdateList()
		{
			List<MeasureDataPoint> newCollection = new List<MeasureDataPoint>();
			LuminanceMeasurementDataPoint temp;
			LuminanceMeasurementDataPoint lastPoint = null;

			int blackPoint = BitSpace.Black(options.Is8Bit, options.IsVideoLevels);
			int whitePoint = BitSpace.White(options.Is8Bit, options.IsVideoLevels);
			int peakPoint = options.Is8Bit ? 255 : 1023;

			// check for non-standard white/peak
			bool usesPeak = false;
			// Peak mode is used only when some selected step lies above the white level and the
			// white level itself is not selected; the highest selected step then becomes the
			// reference instead of the fixed maximum code.
			if (PatternMask.GetActiveBitIndexes().Any() && PatternMask.GetActiveBitIndexes().Max() > whitePoint && !PatternMask[whitePoint])
			{
				usesPeak = true;
				peakPoint = PatternMask.GetActiveBitIndexes().Max();
			}
			// Set before any point is built, so points created in the loop below already see the
			// chosen reference.
			FullColorspace.UsesPeakAsReference = usesPeak;
			FullColorspace.PeakBit = peakPoint;

			for (int i = 0; i < PatternMask.Count; i++)
			{
				if (PatternMask[i])
				{
					// Create the proper color based on setting
					switch (CurrentColor)
					{
						case GamutColor.Red:
							temp = new LuminanceMeasurementDataPoint(FullColorspace, i, (ushort)i, (ushort)blackPoint, (ushort)blackPoint, true);
							break;
						case GamutColor.Green:
							temp = new LuminanceMeasurementDataPoint(FullColorspace, i, (ushort)blackPoint, (ushort)i, (ushort)blackPoint, true);
							break;
						case GamutColor.Blue:
							temp = new LuminanceMeasurementDataPoint(FullColorspace, i, (ushort)blackPoint, (ushort)blackPoint, (ushort)i, true);
							break;
						case GamutColor.Cyan:
							temp = new LuminanceMeasurementDataPoint(FullColorspace, i, (ushort)blackPoint, (ushort)i, (ushort)i, true);
							break;
						case GamutColor.Magenta:
							temp = new LuminanceMeasurementDataPoint(FullColorspace, i, (ushort)i, (ushort)blackPoint, (ushort)i, true);
							break;
						case GamutColor.Yellow:
							temp = new LuminanceMeasurementDataPoint(FullColorspace, i, (ushort)i, (ushort)i, (ushort)blackPoint, true);
							break;
						case GamutColor.Gray:
						default:
							temp = new LuminanceMeasurementDataPoint(FullColorspace, i, (ushort)i, (ushort)i, (ushort)i, true);
							// With video levels the peak step sets the peak reference, and the
							// white step is not checked in that pass. Outside video levels only
							// the white step sets the read maximum. Both happen only for gray or
							// unknown channels.
							if (i == peakPoint && options.IsVideoLevels)
							{
								if (temp.IsSet)
									FullColorspace.SetReadPeakMax(temp.X, temp.Y, temp.Z);
							}
							else if (i == whitePoint)
							{
								if (temp.IsSet)
									FullColorspace.SetReadMax(temp.X, temp.Y, temp.Z);
							}
							break;
					}

					// Label the data point
					UpdateLabel(temp);
					newCollection.Add(temp);

					lastPoint = SetNextPreviousAndSwap(temp, lastPoint);

					temp.MeasurementUpdated += MeasurePointDataUpdated;
					temp.PropertyChanged += OnMeasureDataPropertyChanged;
				}
			}
			// An empty mask would leave the list empty, and UpdateLuminanceTarget and TotalGamma
			// call First and Last on it. A single white step keeps at least one item in the list.
			if (newCollection.Count == 0)
			{
				temp = new LuminanceMeasurementDataPoint(FullColorspace, whitePoint, (ushort)whitePoint, (ushort)whitePoint, (ushort)whitePoint, true);
				temp.MeasurementUpdated += MeasurePointDataUpdated;
				temp.PropertyChanged += OnMeasureDataPropertyChanged;
				UpdateLabel(temp);
				newCollection.Add(temp);
			}

			// The new list is swapped in under the lock first. The old points are then unhooked,
			// unlinked and disposed, so handlers on retired points cannot fire into this
			// collection.
			lock (syncRoot)
			{
				var before = items.ToArray();
				Interlocked.Exchange(ref items, newCollection);
				foreach (LuminanceMeasurementDataPoint point in before)
				{
					point.MeasurementUpdated -= MeasurePointDataUpdated;
					point.PropertyChanged -= OnMeasureDataPropertyChanged;
					point.PreviousPoint = null;
					point.NextPoint = null;
					point.Dispose();
				}
			}
			// Must run after the swap, because the target range is read from the new items.
			UpdateLuminanceTarget();
			OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
		}

		/// <summary>Applies new labeling options to <see cref="MeasureDataPoint"/> objects</summary>
		protected override void UpdateLabels()
		{
			foreach (MeasureDataPoint dataPoint in items)
				UpdateLabel(dataPoint);
			foreach (MeasureDataPoint dataPoint in LuminanceTargetCollection)
				UpdateLabel(dataPoint);
		}

		protected void UpdateLuminanceTarget()
		{
			var newTarget = new List<MeasureDataPoint>();

			lock (syncRoot)
			{
				// Get the min and max of the data
				int startPercent = Utility.GetBitFromPercent(0, options.Is8Bit, options.IsVideoLevels);
				int endPercent = Utility.GetBitFromPercent(100, options.Is8Bit, options.IsVideoLevels);
				// The target range starts at the first measured step or at the 0% code, whichever
				// is higher, and ends at the last measured step, not at the 100% code.
				if (items.First().PatternIndex > startPercent)
					startPercent = items.First().PatternIndex;
				endPercent = items.Last().PatternIndex;
				// Targets are spaced every 3 codes. For example, start 16 and end 235 gives 16,
				// 19, ..., 232, and the last step is then added below.
				int deltaPercent = 3;
				// set up the tools to create the list
				LuminanceMeasurementDataPoint temp = null;
				LuminanceMeasurementDataPoint lastPoint = null;
				// Create the list
				int i;
				for (i = startPercent; i <= endPercent; i += deltaPercent)
				{
					temp = new LuminanceMeasurementDataPoint(FullColorspace, i, (ushort)i, (ushort)i, (ushort)i);
					UpdateLabel(temp);
					newTarget.Add(temp);

					lastPoint = SetNextPreviousAndSwap(temp, lastPoint);
				}
				// After the loop, i - 3 is the last value added. If that is not endPercent, the
				// end step is appended so the targets always reach the last measured step.
				if (i - deltaPercent != endPercent)
				{
					temp = new LuminanceMeasurementDataPoint(FullColorspace, endPercent, (ushort)endPercent, (ushort)endPercent, (ushort)endPercent);
					UpdateLabel(temp);
					newTarget.Add(temp);
					lastPoint = SetNextPreviousAndSwap(temp, lastPoint);
				}
			}

			// The old targets are disposed only after the property points at the new list, so
			// readers never see a disposed collection.
			var old = LuminanceTargetCollection.ToList();
			LuminanceTargetCollection = new ReadOnlyCollection<MeasureDataPoint>(newTarget);
			foreach (MeasureDataPoint power in old)
				power.Dispose();
			OnPropertyChanged("LuminanceTargetCollection");
		}

		/// <summary>
		/// Links the new point behind prevPoint and returns it as the next prevPoint. A null
		/// newDataPoint leaves prevPoint unlinked and returns null.
		/// </summary>
		private static LuminanceMeasurementDataPoint SetNextPreviousAndSwap(LuminanceMeasurementDataPoint newDataPoint, LuminanceMeasurementDataPoint prevPoint)
		{
			if (newDataPoint != null)
			{
				newDataPoint.PreviousPoint = prevPoint;
				if (prevPoint != null)
				{
					prevPoint.NextPoint = newDataPoint;
				}
			}
			prevPoint = newDataPoint;
			return prevPoint;
		}

		protected override void OnMeasuredPointUpdated()
		{
			base.OnMeasuredPointUpdated();
			// we want to update total gamma whenever any point is measured (update a point and see the change)
			OnPropertyChanged("TotalGamma");
			OnPropertyChanged("TotalGammaAbsolute");
			OnPropertyChanged("AmbientBlackRatio");
		}

		/// <summary>Utility method to create a string label for a point.</summary>
		/// <param name="dataPoint">The ramp point, in bits</param>
		/// <param name="unit">Unit type</param>
		/// <param name="is8Bit"><see langword="true"/> if the point type is 8 bit, <see langword="false"/> if 12 bit</param>
		/// <param name="isVideoLevels"><see langword="true"/> if the point type is video levels, <see langword="false"/> if full range</param>
		/// <param name="AddSuffix">Label units will be appended if <see langword="true"/>.</param>
		/// <returns>A string label to let a user understand the number easier</returns>
		public static string GetDataPointString(int dataPoint, StimulusUnits unit, bool is8Bit, bool isVideoLevels, bool AddSuffix)
		{
			string retVal = "";
			switch (unit)
			{
				case StimulusUnits.percent:
					{
						string label = AddSuffix ? "%" : "";
						retVal = Utility.GetPercentRoundedFromBit(dataPoint, is8Bit, isVideoLevels) + label;
					}
					break;
				// All three bit units share one path. ShiftBitToUnit converts from the stored bit
				// depth to the requested one.
				case StimulusUnits.bit12:
				case StimulusUnits.bit10:
				case StimulusUnits.bit:
					{
						string label = AddSuffix ? "Bit Level " : "";
						retVal = label + Utility.ShiftBitToUnit((ushort)dataPoint, unit, is8Bit);
					}
					break;
				// Unknown units fall through to IRE, and any unit other than IRE_NTSC formats as
				// PAL.
				default:
				case StimulusUnits.IRE_NTSC:
				case StimulusUnits.IRE_PAL:
					{
						string label = AddSuffix ? " IRE" : "";
						bool isNTSC = unit == StimulusUnits.IRE_NTSC;
						retVal = Utility.GetIREFromBit(dataPoint, is8Bit, isVideoLevels, isNTSC) + label;
					}
					break;
			}
			return retVal;
		}

		/// <summary>The rough value of gamma for the collection (arithmetic)</summary>
		public double TotalGamma
		{
			get
			{
				double total = 0;
				double count = 0;

				foreach (MeasureDataPoint dataPoint in items)
					if (dataPoint.IsSet && !dataPoint.IsBlack && !dataPoint.IsWhite)
					{
						total += dataPoint.GammaPoint;
						++count;
					}

				// With nothing measured yet, the target gamma of the last step is returned, so the
				// value is never a division by zero.
				if (count == 0)
					return items.Last().Target_GammaPoint;
				return total / count;
			}
		}

		/// <summary>The rough value of gamma for the collection (arithmetic, considering black luminance)</summary>
		public double TotalGammaAbsolute
		{
			get
			{
				double total = 0;
				double count = 0;

				foreach (MeasureDataPoint dataPoint in items)
					if (dataPoint.IsSet && !dataPoint.IsBlack && !dataPoint.IsWhite)
					{
						total += dataPoint.GammaAbsolute;
						++count;
					}

				if (count == 0)
					return items.Last().Target_GammaAbsolute;
				return total / count;
			}
		}

		/// <summary>The ratio of the measured black point luminance above the ambient offset to the ambient offset</summary>
		public double AmbientBlackRatio
		{
			get
			{
				// A zero ambient offset would divide by zero, so the ratio is reported as 0
				// instead.
				if (options.AmbientOffset_Y != 0)
				{
					// Only a step at exactly 0% counts. A ramp without one, or one not yet
					// measured, yields 0.
					MeasureDataPoint blackPoint = items.FirstOrDefault(MeasureDataPoint => MeasureDataPoint.StimulusPercent == 0);
					if (blackPoint != null)
					{
						if (!blackPoint.IsSet)
							return 0;
						// For example, black Y 0.06 with ambient 0.05 gives (0.06 - 0.05) / 0.05 =
						// 0.2.
						return ((blackPoint.Y - options.AmbientOffset_Y) / options.AmbientOffset_Y);
					}
				}
				return 0;
			}
		}


		protected override void DisposeManaged()
		{
			// The target points are owned by this collection, so they are disposed here before the
			// base class releases the measured items.
			var old = LuminanceTargetCollection;
			LuminanceTargetCollection = new ReadOnlyCollection<MeasureDataPoint>(new MeasureDataPoint[0]);
			foreach (MeasureDataPoint power in old)
				power.Dispose();
			base.DisposeManaged();
		}
	}
}
