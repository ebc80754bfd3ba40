/*
 * Keeps a grid of RGB patch measurements keyed by packed red, green and blue indexes, lets a
 * viewer pick a slice of that grid, and computes colour-volume percentages from the measured
 * patches. Setting a channel index or an active flag rebuilds FilteredPoints through
 * UpdateFilteredPoints, unless FreezeFilteredPoints has set pauseUpdate. ThawFilteredPoints only
 * clears that flag. UpdateVolumes takes the set patches that lie on the faces of the cube and
 * scales them to target points. It turns both into XYZ, then Lab and ICtCp vertices, and sums the
 * Delaunay tetrahedra for each. This runs for the options gamut and for Rec709, P3 and Rec2020,
 * and the results go into the Percent properties with change notifications.
 */
using ExtensionMethods = CalAppPlatform.ExtensionMethods;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml.Linq;
using CalAppPlatform;
using LorneBex.ConvexHull;
using AppLogger = CalAppPlatform.AppLogger;

namespace Cal.CalIO
{
	public class AMSDataSet : XYZ_CalDataSet, IIndexedColorDataSet, INotifyPropertyChanged, IFilterableDataset
	{
		/// <summary>
		/// Built once in the constructor from the colorspace property names, DataSetNumbers and
		/// newPropsArray, in that order, and returned unchanged by PropertyNames.
		/// </summary>
		private readonly string[] fullPropertyNames;

        /// <summary>
        /// Cursor backing fields. The public setters write them only when the resulting patch
        /// exists, but the PatternCursor setter writes them directly with no such check.
        /// </summary>
        private ushort _RedIndex;
		private ushort _GreenIndex;
		private ushort _BlueIndex;
		/// <summary>
		/// Starts with only red active. An inactive channel pins filtered points to that channel's
		/// cursor index, and two or more active channels are forced to equal each other.
		/// </summary>
		private bool _RedActive = true;
		private bool _GreenActive;
		private bool _BlueActive;
		private ushort[] _AvailableIndexes;
		/// <summary>
		/// Set by FreezeFilteredPoints and cleared by ThawFilteredPoints. While true,
		/// UpdateFilteredPoints returns at once, so a frozen FilteredPoints list survives index and
		/// flag changes.
		/// </summary>
		private bool pauseUpdate;

		private MeasureCollection _FilteredPoints;
		/// <summary>
		/// Reflection over every public property of this type, cached once for all instances and
		/// served through the DataSetProps override.
		/// </summary>
		private static PropertyInfo[] _DataSetProps = typeof(AMSDataSet).GetProperties();
		/// <summary>
		/// Appended to PropertyNames. The Coverage properties are not in this list, so they are not
		/// among the names this data set exposes.
		/// </summary>
		private static readonly string[] newPropsArray = new[] { "Percent_Lab", "Percent709_Lab", "PercentP3_Lab", "Percent2020_Lab", "Percent_ICtCp", "Percent709_ICtCp", "PercentP3_ICtCp", "Percent2020_ICtCp", "ICtCp_Volume" };

		protected override PropertyInfo[] DataSetProps
		{
			get { return _DataSetProps; }
		}

		/// <summary>
		/// The `as` cast gives null when Measurements is some other collection type.
		/// </summary>
		private ColorCheckerCollection colorCheckerMeasurementCollection {
			get { return Measurements as ColorCheckerCollection; }
		}

		/// <summary>
		/// UpdateActiveDataPoints already ends with UpdateFilteredPoints, so the filtered list is
		/// built twice here. Both calls rely on the base constructor having set Measurements.
		/// </summary>
		internal AMSDataSet(Colorspace colorspace, IOptionsProvider options)
			: base(options, new ColorCheckerCollection(colorspace), RunType.AMS, typeof(MeasureDataPoint))
		{
			var propList = new List<string>();
			propList.AddRange(MeasureDataPoint.ColorspacePropertyNames);
			propList.AddRange(DataSetNumbers);
			propList.AddRange(newPropsArray);

			fullPropertyNames = propList.ToArray();

			UpdateActiveDataPoints();
			UpdateFilteredPoints();
		}
        /// <summary>
        /// A new value is stored only if the patch (value, GreenIndex, BlueIndex) exists. Change
        /// notifications and the cursor-move event still fire when it is refused. For example, with
        /// green and blue at 0 and no patch at (128,0,0), RedIndex stays where it was. The filtered
        /// list is rebuilt only while red is inactive, because only then does a filter read
        /// RedIndex.
        /// </summary>
        public ushort RedIndex
		{
			get { return _RedIndex; }
			set
			{
				if (value != _RedIndex)
				{
					if (CheckExists(value, GreenIndex, BlueIndex))
					{
						_RedIndex = value;
					}
					if (!RedActive)
					{
						UpdateFilteredPoints();
					}
					OnPropertyChanged("RedIndex");
					UpdateSingleMeasureFromIndexChange();
				}
			}
		}

		/// <summary>
		/// Same rules as RedIndex: stored only if (RedIndex, value, BlueIndex) exists, and the list
		/// is rebuilt only while green is inactive.
		/// </summary>
		public ushort GreenIndex
		{
			get { return _GreenIndex; }
			set
			{
				if (value != _GreenIndex)
				{
					if (CheckExists(RedIndex, value, BlueIndex))
					{
						_GreenIndex = value;
					}
					if (!GreenActive)
					{
						UpdateFilteredPoints();
					}
					OnPropertyChanged("GreenIndex");
					UpdateSingleMeasureFromIndexChange();
				}
			}
		}
		
		/// <summary>
		/// Same rules as RedIndex: stored only if (RedIndex, GreenIndex, value) exists, and the
		/// list is rebuilt only while blue is inactive.
		/// </summary>
		public ushort BlueIndex
		{
			get { return _BlueIndex; }
			set
			{
				if (value != _BlueIndex)
				{
					if (CheckExists(RedIndex, GreenIndex, value))
					{
						_BlueIndex = value;
					}
					if (!BlueActive)
					{
						UpdateFilteredPoints();
					}
					OnPropertyChanged("BlueIndex");
					UpdateSingleMeasureFromIndexChange();
				}
			}
		}

		/// <summary>
		/// Packs the three indexes the same way PatternCursor does and treats a null lookup as a
		/// missing patch.
		/// </summary>
		private bool CheckExists(ushort redIndex, ushort greenIndex, ushort blueIndex)
		{
			var point = CubeCollection.PackTo32Bit(redIndex, greenIndex, blueIndex);
			return Measurements.GetByPatternIndex(point) != null;
		}

		public ushort[] AvailableIndexes
		{
			get { return _AvailableIndexes; }
			protected set
			{
				// This is a reference comparison, so assigning a new array with the same contents
				// still raises the notification.
				if (value != _AvailableIndexes)
				{
					_AvailableIndexes = value;
					OnPropertyChanged("AvailableIndexes");
				}
			}
		}
		
		/// <summary>
		/// Inactive channels are pinned to their cursor index, and active channels must match each
		/// other. With only red active (mask 1), green and blue are pinned, giving a red ramp at
		/// fixed G and B. With green and blue active (mask 6), red is pinned and green must equal
		/// blue. With no channel active (mask 0), only the cursor patch remains.
		/// </summary>
		private void UpdateFilteredPoints()
		{
			if (pauseUpdate)
				return;

			// The Where lambdas read the index properties whenever the sequence is enumerated, not
			// when they are added.
			var points = Measurements.AsEnumerable();

			if (!RedActive)
			{
				points = points.Where(point => point.RedIndex == RedIndex);
			}

			if (!GreenActive)
			{
				points = points.Where(point => point.GreenIndex == GreenIndex);
			}

			if (!BlueActive)
			{
				points = points.Where(point => point.BlueIndex == BlueIndex);
			}

            // Bit mask of active channels: red 1, green 2, blue 4. A single active channel (1, 2
            // or 4) adds no equality filter, so that channel ranges freely.
            var activeChannels = (ushort)0;
			if(RedActive) activeChannels += (ushort)1;
			if(GreenActive) activeChannels += (ushort)2;
			if(BlueActive) activeChannels += (ushort)4;

			if(activeChannels == 7)
			{
				points = points.Where(point => point.RedIndex == point.GreenIndex && point.GreenIndex == point.BlueIndex);
			}
			if(activeChannels == 6)
			{
				points = points.Where(point => point.BlueIndex == point.GreenIndex);
			}
			if(activeChannels == 5)
			{
				points = points.Where(point => point.RedIndex == point.BlueIndex);
			}
			if(activeChannels == 3)
			{
				points = points.Where(point => point.RedIndex == point.GreenIndex);
			}

			// Sorting by ColorspaceIndex gives the new collection a stable order whatever order
			// Measurements yields.
			var measures = points.OrderBy(point => point.ColorspaceIndex);
			FilteredPoints = new FilteredCollection(ColorSpace, measures);
		}

		/// <summary>
		/// Shared by all three index setters and PatternCursor, so listeners see the cursor move
		/// even when an index was refused.
		/// </summary>
		protected void UpdateSingleMeasureFromIndexChange()
		{
			OnCursorMoved();
			OnPropertyChanged("CurrentCursorPosition");
			OnPropertyChanged("CurrentSingleMeasure");
		}

		public override int PatternCursor
		{
			get { return CubeCollection.PackTo32Bit(RedIndex, GreenIndex, BlueIndex); }
			// Unpacks the value into the three index fields with no existence check. It then
			// notifies each index and rebuilds the filter whatever the active flags are, unless
			// the update is paused.
			protected set
			{
                var index = value;

				ushort redIndex, greenIndex, blueIndex;
				CubeCollection.Unpack32Bit(index, out redIndex, out greenIndex, out blueIndex);

				_RedIndex = redIndex;
				_GreenIndex = greenIndex;
				_BlueIndex = blueIndex;

				base.PatternCursor = index;

				OnPropertyChanged("RedIndex");
				OnPropertyChanged("GreenIndex");
				OnPropertyChanged("BlueIndex");

				UpdateSingleMeasureFromIndexChange();
				UpdateFilteredPoints();
			}
		}

		/// <summary>
		/// The field is swapped at once, but the notification and the disposal of the old
		/// collection are posted to the UI sync. The old collection therefore stays usable until
		/// that posted action runs.
		/// </summary>
		public MeasureCollection FilteredPoints
		{
			get { return _FilteredPoints; }
            set
			{
				var oldPoints = _FilteredPoints;
				_FilteredPoints = value;
				CalUISync.Instance.DoPostAsync_(
					a =>
					{
						OnPropertyChanged("FilteredPoints");
						if (oldPoints != null)
						{
							oldPoints.Dispose();
						}
					});
			}
		}

		/// <summary>
		/// Moves all three indexes to the lowest available index, then picks which channels sweep.
		/// Enumerable.Min throws on an empty array. Each index setter checks existence against the
		/// other two current indexes, so setting red first can be refused if (min, G, B) is
		/// missing. For Cyan, green and blue sweep together while red stays pinned at that minimum.
		/// An unlisted colour leaves the flags as they were.
		/// </summary>
		public void SetToRamp(GamutColor color)
		{
			var value = AvailableIndexes.Min();
			RedIndex = value;
			GreenIndex = value;
			BlueIndex = value;
			switch (color)
			{
				default:
					break;
				case GamutColor.Red:
					RedActive = true;
					GreenActive = false;
					BlueActive = false;
					break;
				case GamutColor.Green:
					RedActive = false;
					GreenActive = true;
					BlueActive = false;
					break;
				case GamutColor.Blue:
					RedActive = false;
					GreenActive = false;
					BlueActive = true;
					break;
				case GamutColor.Cyan:
					RedActive = false;
					GreenActive = true;
					BlueActive = true;
					break;
				case GamutColor.Magenta:
					RedActive = true;
					GreenActive = false;
					BlueActive = true;
					break;
				case GamutColor.Yellow:
					RedActive = true;
					GreenActive = true;
					BlueActive = false;
					break;
				case GamutColor.White:
				case GamutColor.Black:
					RedActive = true;
					GreenActive = true;
					BlueActive = true;
					break;

			}

		}

		internal override bool CurrentDataInitialized()
		{
			return true;
		}

		/// <summary>
		/// Holds SyncRoot for the whole scan and returns false at the first measurement not yet
		/// set. An empty collection counts as initialised.
		/// </summary>
		internal override bool AllDataInitialized()
		{
			lock (SyncRoot)
			{
				foreach (var measure in Measurements)
				{
					if (!measure.IsSet)
					{
						return false;
					}
				}
				return true;
			}
		}

		public override string[] PropertyNames
		{
			get { return fullPropertyNames; }
		}

		/// <summary>
		/// The base call comes first so that patternMask is current. Its active bits are then
		/// turned into the index list before the filter is rebuilt.
		/// </summary>
		internal override void UpdateActiveDataPoints()
		{
			base.UpdateActiveDataPoints();
			AvailableIndexes = CalAppPlatform.ExtensionMethods.GetActiveBitIndexesAsShorts(patternMask);
			UpdateFilteredPoints();
		}

		public BitArray LuminanceRamps
		{
			get { return Measurements.PatternMask; }
		}

		public BitArray ChromaRamps
		{
			get { return (Measurements as CubeCollection).ChromaPoints; }
		}

		/// <summary>
		/// Notifies first, then rebuilds, so the filter sees the new flag. An unchanged value does
		/// nothing.
		/// </summary>
		public bool RedActive
		{
			get { return _RedActive; }
            set
			{
				if (value != _RedActive)
				{
					_RedActive = value;
					OnPropertyChanged("RedActive");
					UpdateFilteredPoints();
				}
			}
		}
		
		public bool GreenActive
		{
			get { return _GreenActive; }
            set
			{
				if (value != _GreenActive)
				{
					_GreenActive = value;
					OnPropertyChanged("GreenActive");
					UpdateFilteredPoints();
				}
			}
		}

		public bool BlueActive
		{
			get { return _BlueActive; }
            set
			{
				if (value != _BlueActive)
				{
					_BlueActive = value;
					OnPropertyChanged("BlueActive");
					UpdateFilteredPoints();
				}
			}
		}

		/// <summary>
		/// Volume results, stored as percentages of the target volume. UpdateVolumes fills them and
		/// ResetVolumes zeroes them.
		/// </summary>
		public double Percent_Lab { get; private set; }
		public double Percent709_Lab { get; private set; }
		public double PercentP3_Lab { get; private set; }
		public double Percent2020_Lab { get; private set; }
		public double Percent_ICtCp { get; private set; }
		public double Percent709_ICtCp { get; private set; }
		public double PercentP3_ICtCp { get; private set; }
		public double Percent2020_ICtCp { get; private set; }
		public double PercentCoverage_Lab { get; private set; }
		public double Percent709Coverage_Lab { get; private set; }
		public double PercentP3Coverage_Lab { get; private set; }
		public double Percent2020Coverage_Lab { get; private set; }
		public double PercentCoverage_ICtCp { get; private set; }
		public double Percent709Coverage_ICtCp { get; private set; }
		public double PercentP3Coverage_ICtCp { get; private set; }
		public double Percent2020Coverage_ICtCp { get; private set; }
		public double ICtCp_Volume { get; private set; }
		/// <summary>
		/// Sets pauseUpdate before building the list, so later index or flag changes cannot replace
		/// it. Points keep the order of the given indexes, with no sorting and no null filtering.
		/// </summary>
		public void FreezeFilteredPoints(IEnumerable<ulong> colorspacePoints)
		{
			pauseUpdate = true;
			var points = new List<MeasureDataPoint>();
			foreach (var colorspaceIndex in colorspacePoints)
			{
				points.Add(Measurements.GetByColorspaceIndex(colorspaceIndex));
			}

			FilteredPoints = new FilteredCollection(ColorSpace, points);
		}

		/// <summary>
		/// Does not rebuild the list; the frozen points stay until the next index, flag or cursor
		/// change triggers UpdateFilteredPoints.
		/// </summary>
		public void ThawFilteredPoints()
		{
			pauseUpdate = false;
		}

		/// <summary>
		/// Zeroes all seventeen volume results and raises a change for each one.
		/// </summary>
		public void ResetVolumes()
		{
				Percent_Lab = 0;
				Percent_ICtCp = 0;
				PercentCoverage_Lab = 0;
				PercentCoverage_ICtCp = 0;
				ICtCp_Volume = 0;

				Percent709_Lab = 0;
				Percent709_ICtCp = 0;
				Percent709Coverage_Lab = 0;
				Percent709Coverage_ICtCp = 0;

				PercentP3_Lab = 0;
				PercentP3_ICtCp = 0;
				PercentP3Coverage_Lab = 0;
				PercentP3Coverage_ICtCp = 0;

				Percent2020_Lab = 0;
				Percent2020_ICtCp = 0;
				Percent2020Coverage_Lab = 0;
				Percent2020Coverage_ICtCp = 0;

				OnPropertyChanged("ICtCp_Volume");
				OnPropertyChanged("Percent_ICtCp");
				OnPropertyChanged("Percent_Lab");
				OnPropertyChanged("PercentCoverage_Lab");
				OnPropertyChanged("PercentCoverage_ICtCp");

				OnPropertyChanged("Percent709_ICtCp");
				OnPropertyChanged("Percent709_Lab");
				OnPropertyChanged("Percent709Coverage_ICtCp");
				OnPropertyChanged("Percent709Coverage_Lab");

				OnPropertyChanged("PercentP3_ICtCp");
				OnPropertyChanged("PercentP3_Lab");
				OnPropertyChanged("PercentP3Coverage_ICtCp");
				OnPropertyChanged("PercentP3Coverage_Lab");

				OnPropertyChanged("Percent2020_ICtCp");
				OnPropertyChanged("Percent2020_Lab");
				OnPropertyChanged("Percent2020Coverage_ICtCp");
				OnPropertyChanged("Percent2020Coverage_Lab");

		}
		/// <summary>
		/// Both bits default to the code value for 100%, which depends on 8-bit and video-level
		/// options. Only a fixed-luminance EOTF can move them. The overload called at the end
		/// repeats that adjustment, starting from the peakY already adjusted here.
		/// </summary>
		public void UpdateVolumes(double peakY)
		{
			var options = theOptionsProvider.Options;
			ushort peakMeasuredBit;
			ushort peakTargetBit = peakMeasuredBit = (ushort)Utility.GetBitFromPercent(100, options.Is8Bit, options.IsVideoLevels);

			if (options.GammaController is IFixedLuminanceEOTF)
			{
				AdjustTargetsForFixedEOTF(ref peakY, out peakMeasuredBit, out peakTargetBit);
			}

			var measuredPoints = GetMeasuredPoints(peakMeasuredBit);

			UpdateVolumes(peakY, measuredPoints);
		}

		/// <summary>
		/// Finds the highest grey patch that was actually measured and derives the target peak bit
		/// from maxLuminance. On return, maxLuminance is replaced by the nits of that target bit,
		/// rounded to a whole code value.
		/// </summary>
		private void AdjustTargetsForFixedEOTF(ref double maxLuminance, out ushort peakMeasuredBit, out ushort peakTargetBit)
		{
			peakMeasuredBit = (ushort)theOptionsProvider.Options.WhiteLevel;

			var index = CubeCollection.PackTo32Bit(peakMeasuredBit, peakMeasuredBit, peakMeasuredBit);
			var value = GetSingleMeasure(index);
			// When the WhiteLevel patch is not set, steps down from WhiteLevel-1 and stops above
			// BlackLevel. The first grey whose measurement is set becomes the measured peak. If
			// none is found, peakMeasuredBit stays at WhiteLevel and value stays on the WhiteLevel patch.
			for (ushort i = (ushort)(peakMeasuredBit - 1); !value.IsSet && i > theOptionsProvider.Options.BlackLevel; i--) {
				index = CubeCollection.PackTo32Bit(i, i, i);
				MeasureDataPoint next;
				if (TryGetSingleMeasure(index, out next) && next.IsSet)
				{
					peakMeasuredBit = i;
					value = next;
					break;
				}
			}

			// The measured white patch is used as the peak luminance only when the caller gave NaN
			// and the WhiteLevel patch itself was set. If the search fell to a lower grey,
			// maxLuminance stays NaN.
			if(value.IsSet && peakMeasuredBit == (ushort)theOptionsProvider.Options.WhiteLevel && Double.IsNaN(maxLuminance))
			{
				maxLuminance = value.Y;
			}

			// A known peak luminance sets the target bit to the code for that brightness. With
			// NaN, the target equals the measured peak, so no scaling happens later.
			if (!Double.IsNaN(maxLuminance))
			{
				var fixedEOTF = theOptionsProvider.Options.GammaController as IFixedLuminanceEOTF;
				var maxSignal = fixedEOTF.NitsToSignalPerc(maxLuminance)*100;
				peakTargetBit = (ushort)Utility.GetBitFromPercent(maxSignal, theOptionsProvider.Options.Is8Bit,
					theOptionsProvider.Options.IsVideoLevels, RoundBitType.Round, false);

			}
			else
			{
				peakTargetBit = peakMeasuredBit;
			}

			maxLuminance = (theOptionsProvider.Options.GammaController as IFixedLuminanceEOTF).SignalPercToNits(Utility.GetPercentActualFromBit(peakTargetBit, theOptionsProvider.Options.Is8Bit, theOptionsProvider.Options.IsVideoLevels) / 100);

		}


		/// <summary>
		/// Keeps set patches with any channel at the peak or black bit, which is the outer shell of
		/// the cube. If peak is 255 and black is 0, (255,10,40) is kept and (128,128,128) is not.
		/// </summary>
		private List<ulong> GetMeasuredPoints(ushort peakMeasuredBit)
		{
			var blackBit = (ushort)theOptionsProvider.Options.BlackLevel;
			var result = new List<ulong>();
			foreach (var measure in Measurements)
			{
				if (measure.IsSet)
				{
					if (measure.RedIndex == peakMeasuredBit || measure.GreenIndex == peakMeasuredBit || measure.BlueIndex == peakMeasuredBit ||
						measure.RedIndex == blackBit || measure.GreenIndex == blackBit || measure.BlueIndex == blackBit)
					{
						result.Add(measure.ColorspaceIndex);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// When the bits match, the same list instance is returned. Otherwise every channel is
		/// scaled by target percent over measured peak percent and re-encoded. For example, with a
		/// measured peak of 50% and a target of 75%, the ratio is 1.5, so a channel at 40% becomes
		/// 60%.
		/// </summary>
		public static List<ulong> GetColorVolumeTargetPoints(List<ulong> measuredPoints, ushort peakMeasuredBit, ushort peakTargetBit, bool is8Bit, bool isVideo)
		{
			if (peakMeasuredBit == peakTargetBit)
			{
				return measuredPoints;
			}
			else
			{
				var targetPoints = new List<ulong>();
				ushort r, g, b;
				var maxMeasuredVal = Utility.GetPercentActualFromBit(peakMeasuredBit, is8Bit, isVideo);
				var ratio = Utility.GetPercentActualFromBit(peakTargetBit, is8Bit, isVideo) / maxMeasuredVal;

				foreach (var measuredPoint in measuredPoints)
				{
					Colorspace.DecodeIndexRGB(measuredPoint, out r, out g, out b);
					double red = Utility.GetPercentActualFromBit(r, is8Bit, isVideo);
					double green = Utility.GetPercentActualFromBit(g, is8Bit, isVideo);
					double blue = Utility.GetPercentActualFromBit(b, is8Bit, isVideo);

					red *= ratio;
					green *= ratio;
					blue *= ratio;

					r = (ushort)Utility.GetBitFromPercent(red, is8Bit, isVideo);
					g = (ushort)Utility.GetBitFromPercent(green, is8Bit, isVideo);
					b = (ushort)Utility.GetBitFromPercent(blue, is8Bit, isVideo);

					targetPoints.Add(Colorspace.EncodeRGB_Index(r, g, b));
				}

				return targetPoints;
			}
		}

		/// <summary>
		/// Runs four independent passes: the options gamut, then Rec709, P3 and Rec2020 with the
		/// options white point. A pass that throws is logged and keeps its previous values. Its
		/// notifications are still raised.
		/// </summary>
		public void UpdateVolumes(double peakY, List<ulong> measuredPoints)
		{
			var options = theOptionsProvider.Options;
			ushort peakMeasuredBit;
			ushort peakTargetBit = peakMeasuredBit = (ushort)Utility.GetBitFromPercent(100, options.Is8Bit, options.IsVideoLevels);

			if (options.GammaController is IFixedLuminanceEOTF)
			{
				AdjustTargetsForFixedEOTF(ref peakY, out peakMeasuredBit, out peakTargetBit);
			}

			var targetPoints = GetColorVolumeTargetPoints(measuredPoints, peakMeasuredBit, peakTargetBit, options.Is8Bit, options.IsVideoLevels);

			var gamut = theOptionsProvider.Options.GamutCoordinates;
			// NaN means no peak is known, so the colour space's own maximum Y is used as the
			// scale.
			var maxY = double.IsNaN(peakY) ? ColorSpace.MaxY : peakY;

            CalcResult result;
			try
			{
				result = CalcVolPerctange(gamut, maxY, measuredPoints, targetPoints);
				Percent_Lab = (result.Lab_Vol / result.Lab_TargetVol) * 100;
				Percent_ICtCp = (result.ICtCp_Vol / result.ICtCp_TargetVol) * 100;
				PercentCoverage_Lab = (result.Lab_CoverageVol / result.Lab_TargetVol) * 100;
				PercentCoverage_ICtCp = (result.ICtCp_CoverageVol / result.ICtCp_TargetVol) * 100;
				// Only the options-gamut pass reports an absolute ICtCp volume, divided by one
				// million.
				ICtCp_Volume = result.ICtCp_Vol / 1000000;
			}
			catch (Exception e)
			{
				AppLogger.WriteExceptionMessage(e);
			}
			OnPropertyChanged("ICtCp_Volume");
			OnPropertyChanged("Percent_ICtCp");
			OnPropertyChanged("Percent_Lab");
			OnPropertyChanged("PercentCoverage_Lab");
			OnPropertyChanged("PercentCoverage_ICtCp");


			try
			{
				// Measured and target points are the same as in the first pass. Only the primaries
				// and white used to build target vertices and the Lab reference change.
				gamut = GetGamut(GamutPrimarySet.Rec709_sRGB, theOptionsProvider.Options.GamutCoordinates.White);
				result = CalcVolPerctange(gamut, maxY, measuredPoints, targetPoints);
				Percent709_Lab = (result.Lab_Vol / result.Lab_TargetVol) * 100;
				Percent709_ICtCp = (result.ICtCp_Vol / result.ICtCp_TargetVol) * 100;
				Percent709Coverage_Lab = (result.Lab_CoverageVol / result.Lab_TargetVol) * 100;
				Percent709Coverage_ICtCp = (result.ICtCp_CoverageVol / result.ICtCp_TargetVol) * 100;
			}
			catch (Exception e)
			{
				AppLogger.WriteExceptionMessage(e);
			}
			OnPropertyChanged("Percent709_ICtCp");
			OnPropertyChanged("Percent709_Lab");
			OnPropertyChanged("Percent709Coverage_ICtCp");
			OnPropertyChanged("Percent709Coverage_Lab");

			try
			{
				gamut = GetGamut(GamutPrimarySet.DCI_P3, theOptionsProvider.Options.GamutCoordinates.White);
				result = CalcVolPerctange(gamut, maxY, measuredPoints, targetPoints);
				PercentP3_Lab = (result.Lab_Vol / result.Lab_TargetVol) * 100;
				PercentP3_ICtCp = (result.ICtCp_Vol / result.ICtCp_TargetVol) * 100;
				PercentP3Coverage_Lab = (result.Lab_CoverageVol / result.Lab_TargetVol) * 100;
				PercentP3Coverage_ICtCp = (result.ICtCp_CoverageVol / result.ICtCp_TargetVol) * 100;
			}
			catch (Exception e)
			{
				AppLogger.WriteExceptionMessage(e);
			}
			OnPropertyChanged("PercentP3_ICtCp");
			OnPropertyChanged("PercentP3_Lab");
			OnPropertyChanged("PercentP3Coverage_ICtCp");
			OnPropertyChanged("PercentP3Coverage_Lab");

			try
			{
				gamut = GetGamut(GamutPrimarySet.Rec2020, theOptionsProvider.Options.GamutCoordinates.White);
				result = CalcVolPerctange(gamut, maxY, measuredPoints, targetPoints);
				Percent2020_Lab = (result.Lab_Vol / result.Lab_TargetVol) * 100;
				Percent2020_ICtCp = (result.ICtCp_Vol / result.ICtCp_TargetVol) * 100;
				Percent2020Coverage_Lab = (result.Lab_CoverageVol / result.Lab_TargetVol) * 100;
				Percent2020Coverage_ICtCp = (result.ICtCp_CoverageVol / result.ICtCp_TargetVol) * 100;
			}
			catch (Exception e)
			{
				AppLogger.WriteExceptionMessage(e);
			}
			OnPropertyChanged("Percent2020_ICtCp");
			OnPropertyChanged("Percent2020_Lab");
			OnPropertyChanged("Percent2020Coverage_ICtCp");
			OnPropertyChanged("Percent2020Coverage_Lab");
		}

		/// <summary>
		/// The six volumes for one gamut: measured, coverage and target, each in Lab and ICtCp. The
		/// percentages divide by the target volume.
		/// </summary>
		private struct CalcResult
		{
			public double Lab_Vol;
			public double ICtCp_Vol;
			public double Lab_CoverageVol;
			public double ICtCp_CoverageVol;
			public double Lab_TargetVol;
			public double ICtCp_TargetVol;

		}

		/// <summary>
		/// Copies the white point type, and copies x,y only for a custom white, so standard whites
		/// come from their type alone.
		/// </summary>
		private CalGamut GetGamut(GamutPrimarySet primaries, WhitePointTarget white)
		{
			var gamut = new CalGamut("temp", true, true, null)
			{
				Primaries = primaries
			};
			gamut.White.WhitePointType = white.WhitePointType;
			if (white.WhitePointType == WhitePointTargets.Custom)
			{
				gamut.White.SetAll(white.x, white.y);
			}

			return gamut;
		}

		private enum ColorVolType
		{
			Lab = 0, ICtCp = 1
		}

		/// <summary>
		/// Builds the vertex lists once and measures each of them in both colour models.
		/// </summary>
		private CalcResult CalcVolPerctange(CalGamut gamut, double maxY, List<ulong> mesuredPoints, List<ulong> targetPoints)
		{
			CalcResult result = new CalcResult();

			List<Point3D> measuredVerticies, targetVerticies, coverageVerticies;
			Get_XYZ_point3D(gamut, maxY, mesuredPoints, targetPoints, out measuredVerticies,
				out targetVerticies, out coverageVerticies);


			result.Lab_Vol = CalcVolume(measuredVerticies, gamut, ColorVolType.Lab, maxY);
			result.ICtCp_Vol = CalcVolume(measuredVerticies, gamut, ColorVolType.ICtCp, maxY);


			result.Lab_TargetVol = CalcVolume(targetVerticies, gamut, ColorVolType.Lab, maxY);
			result.ICtCp_TargetVol = CalcVolume(targetVerticies, gamut, ColorVolType.ICtCp, maxY);

			result.Lab_CoverageVol = CalcVolume(coverageVerticies, gamut, ColorVolType.Lab, maxY);
			result.ICtCp_CoverageVol = CalcVolume(coverageVerticies, gamut, ColorVolType.ICtCp, maxY);

			return result;
		}

		/// <summary>
		/// A Delaunay tetrahedralisation fills the convex hull of the points, so summing its
		/// tetrahedra gives the hull volume in the chosen model.
		/// </summary>
		private double CalcVolume(List<Point3D> verticies, CalGamut gamut, ColorVolType type, double maxY)
		{
			var result = Triangulation.CreateDelaunay(ConvertForCalc(verticies, type, gamut.White, maxY)).Cells;

			var volume = 0.0;
			foreach (var tetrahedron in result)
			{
				volume += Triangulation.VolumeOfTetrahedron((tetrahedron.Vertices[0]), (tetrahedron.Vertices[1]), (tetrahedron.Vertices[2]), (tetrahedron.Vertices[3]));
			}

			return volume;
		}

		/// <summary>
		/// For Lab, XYZ is normalised by maxY against the gamut white and stored as (a, b, L). For
		/// ICtCp, each LMS value is PQ-encoded from nits and multiplied by 2048 before conversion,
		/// and Ct is halved.
		/// </summary>
		private List<VolumeVertex> ConvertForCalc(List<Point3D> vertecies, ColorVolType type, IXnYnZn white, double maxY)
		{
			var result = new List<VolumeVertex>();
			foreach (var point3D in vertecies)
			{
				var xyz = new XYZ(point3D.X, point3D.Y, point3D.Z);
				VolumeVertex verticy = null;
				switch (type)
				{
					case ColorVolType.Lab:
						var lab = Formulas.LabCH(new XnYnZn(xyz, maxY), white);
						verticy = new VolumeVertex(lab.a, lab.b, lab.L);
						break;
					case ColorVolType.ICtCp:
						var lms = Formulas.XYZtoLMS(xyz);
						var ictcp = Formulas.LMStoICtCp(new StimulusLMS(Gamma_ST2084.NitsToPQPerc(lms.L) * 2048,
							Gamma_ST2084.NitsToPQPerc(lms.M) * 2048,
							Gamma_ST2084.NitsToPQPerc(lms.S) * 2048));
						verticy = new VolumeVertex(ictcp.I, ictcp.Ct * 0.5, ictcp.Cp);
						break;
					default:
						throw new ArgumentOutOfRangeException("type");
				}
				result.Add(verticy);

			}
			return result;
		}

		/// <summary>
		/// Measured vertices come from the colour space's calculation points. Target vertices come
		/// from converting each decoded RGB through the gamut and gamma, scaled by maxY. The
		/// coverage list is returned as created.
		/// </summary>
		private void Get_XYZ_point3D(CalGamut gamut, double maxY, List<ulong> measuredPoints, List<ulong> targetPoints, out List<Point3D> measuredVerticies, out List<Point3D> targetVerticies, out List<Point3D> coverageVerticies)
		{
			measuredVerticies = new List<Point3D>();
			targetVerticies = new List<Point3D>();
			coverageVerticies = new List<Point3D>();

			foreach (var point in measuredPoints)
			{
				measuredVerticies.Add(XYZ_Measured_ToPoint(ColorSpace.GetCalculationPoint(point)));
			}

			//add a central point
			var minPoint = XYZ_Measured_ToPoint(ColorSpace.GetCalculationPoint(measuredPoints.Min()));
			var maxPoint = XYZ_Measured_ToPoint(ColorSpace.GetCalculationPoint(measuredPoints.Max()));
			measuredVerticies.Add(new Point3D((minPoint.X + maxPoint.X) / 2, (minPoint.Y + maxPoint.Y) / 2, (minPoint.Z + maxPoint.Z) / 2));

			var gammaFormula = theOptionsProvider.Options.GammaController;
			var minY = ColorSpace.MinY;
			bool isVideo = theOptionsProvider.Options.IsVideoLevels;
			bool is8Bit = theOptionsProvider.Options.Is8Bit;

			ushort r, g, b;

			foreach (var target in targetPoints)
			{
				Colorspace.DecodeIndexRGB(target, out r, out g, out b);
				targetVerticies.Add(GetTargetPoint3D_XYZ(Formulas.RGBtoXYZ_(new StimulusRGB(r, g, b, is8Bit, isVideo),
					gamut, gammaFormula, minY, maxY), maxY));
			}
			//add a central point

			var zeroBlack = GetTargetPoint3D_XYZ(Formulas.RGBtoXYZ_(new StimulusRGB(0, 0, 0), gamut, gammaFormula, minY, maxY), maxY);
			var hundredWhite = GetTargetPoint3D_XYZ(Formulas.RGBtoXYZ_(new StimulusRGB(100, 100, 100), gamut, gammaFormula, minY, maxY), maxY);

			targetVerticies.Add(new Point3D((zeroBlack.X + hundredWhite.X) / 2, (zeroBlack.Y + hundredWhite.Y) / 2, (zeroBlack.Z + hundredWhite.Z) / 2));
		}


		/// <summary>
		/// Chromaticity x,y with luminance Y as the third axis.
		/// </summary>
		private Point3D xyYMeasured_ToPoint(CalculationPoint point)
		{
			return new Point3D(point.x, point.y, point.Y);
		}

		private Point3D XYZ_Measured_ToPoint(CalculationPoint point)
		{
			return new Point3D(point.X, point.Y, point.Z);
		}


		private PointD GetTargetPointD_xy(XnYnZn point)
		{
			double x, y, z;
			Formulas.xyz(point.Xn, point.Yn, point.Zn, out x, out y, out z);
			return new PointD(x, y);
		}

		/// <summary>
		/// Chromaticity from the normalised XYZ, with luminance scaled to absolute units by maxY.
		/// </summary>
		private Point3D GetTargetPoint3D_xyY(XnYnZn point, double maxY)
		{
			double x, y, z;
			Formulas.xyz(point.Xn, point.Yn, point.Zn, out x, out y, out z);
			return new Point3D(x, y, point.Yn * maxY);
		}

		/// <summary>
		/// Scales normalised XYZ to absolute units; for example, Yn 0.5 with maxY 100 gives Y 50.
		/// </summary>
		private Point3D GetTargetPoint3D_XYZ(XnYnZn point, double maxY)
		{
			return new Point3D(point.Xn * maxY, point.Yn * maxY, point.Zn * maxY);
		}

		/// <summary>
		/// Disposes the filtered collection directly rather than through the UI post used by the
		/// FilteredPoints setter, then lets the base release the rest.
		/// </summary>
		protected override void DisposeManaged()
		{
			if (_FilteredPoints != null)
			{
				_FilteredPoints.Dispose();
			}
			_FilteredPoints = null;
			base.DisposeManaged();
		}
	}

}
