/*
 * Builds a dense 3D colour lookup table from a sparse set of fixed points. It first fits splines
 * along the grayscale diagonal and the twelve cube edges. It then fills the remaining calibrated
 * grid by natural neighbour interpolation, and runs the above-white, below-black and
 * grayscale-smoothing passes. The constructor pads the supplied grid with end points, builds the
 * table into the inherited InterpolatedLUT, and only then sets AllFixedPointsCalculated; from that
 * point, lookups use trilinear interpolation between the eight surrounding grid points. Resize
 * reruns only the edge stage on a new grid.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using CalAppPlatform;
using MathNet.Numerics;
using MathNet.Numerics.Interpolation;

namespace Cal.CalIO
{
	class NaturalNeighbor3DSpline : Adaptive3dSpline
	{
		/// <summary>
		/// Distance from MaxActivePointIndex down to the second-to-last supplied grid point; for
		/// example, 255 and 224 give 31.
		/// </summary>
		protected readonly ushort Interval;
		/// <summary>
		/// Supplied grid plus the end points added by AddChannelsEndPoints, sorted ascending;
		/// SetupInterpolation brackets each lookup channel within this grid.
		/// </summary>
		protected readonly ushort[] FinalLutPoints;
		/// <summary>
		/// The grid exactly as supplied, without the added end points; the grayscale smoothing pass
		/// uses this instead of FinalLutPoints.
		/// </summary>
		protected readonly ushort[] RawHardwarePoints;
		/// <summary>
		/// False while the constructor runs, so DoGetInterpolateTriplet defers to the base
		/// implementation until FinalLutPoints and the table have been built.
		/// </summary>
		private bool AllFixedPointsCalculated = false;

		/// <summary>
		/// Per-instance timer around Resize, unlike the static stage timers below.
		/// </summary>
		internal Stopwatch resizeTimer = new Stopwatch();
		
		public NaturalNeighbor3DSpline()
		{
		}

		/// <summary>
		/// Static timers are shared by every instance. BuildInterpolatedLUT restarts
		/// BuildLuminanceRampsTimer and NNTimer on each build, so they hold the latest build's
		/// times.
		/// </summary>
		public static Stopwatch BuildLuminanceRampsTimer = new Stopwatch();
		public static Stopwatch BuildSatRampsTimer = new Stopwatch();
		public static Stopwatch NNTimer = new Stopwatch();
		/// <summary>
		/// Only started and stopped, never reset, so it accumulates the time of every
		/// FillOutInterior call.
		/// </summary>
		internal static Stopwatch fillOutTrilinearTimer = new Stopwatch();

		/// <summary>
		/// The base receives the lowest active grid point above the 0% code and the last grid point
		/// as its range. The derived grid and table are built afterwards, in this body.
		/// </summary>
		public NaturalNeighbor3DSpline(IEnumerable<I3D_LUT_Point> assignedLutVals, ushort[] finalLutPoints, bool is8Bit, bool isVideo, GrayscalePriorityInterpolationMethod method, String ioMessage)
			: base(assignedLutVals, Utility.GetClosestActivePointAbove(finalLutPoints, (UInt16)Utility.GetBitFromPercent(0, is8Bit, isVideo)), finalLutPoints[finalLutPoints.Length - 1], is8Bit, isVideo, method, ioMessage)
		{
			if (finalLutPoints == null)
				throw new ArgumentNullException("luminancePoints");
			if (finalLutPoints.Length < 2)
				throw new ArgumentOutOfRangeException("luminancePoints", "Luminance Point Ramp must have a length of at least two.");
			// The cast to UInt16 keeps the difference in the field's type; see the field for a
			// worked value.
			Interval = (UInt16)(Description.MaxActivePointIndex - finalLutPoints[finalLutPoints.Length - 2]);

			// BuildInterpolatedLUT reads FinalLutContainsBlack: the edge splines are built only
			// when the supplied grid contains the 0% code.
			Description.FinalLutContainsBlack = finalLutPoints.Contains(Description.Perc0_Bit);
			Description.FinalLutContainsWhite = finalLutPoints.Contains(Description.bit_100_Perc);

			// ToList().ToArray() makes an independent array, so later writes to the caller's array
			// do not reach RawHardwarePoints.
			RawHardwarePoints = finalLutPoints.ToList().ToArray();
			// For example, grid {16, 128, 235} with black 16, calibrated max 235 and max 255
			// becomes {0, 16, 128, 235, 255}.
			FinalLutPoints = AddChannelsEndPoints(finalLutPoints, Description.MaxCalibratedPointIndex, Description.MaxIndex, Description.Perc0_Bit, true);
			// Works on whatever points InterpolatedLUT already holds and adds the interpolated
			// ones to the same dictionary.
			BuildInterpolatedLUT(InterpolatedLUT, FinalLutPoints, Description, true);
			
			// Set last, so that virtual lookups made during construction never reach the trilinear
			// path with FinalLutPoints still null.
			AllFixedPointsCalculated = true;
		}
		
		/// <summary>
		/// Returns a sorted copy of luminancePoints that contains blackLevel, maxVal and, when
		/// ensureZero is set, code 0. maxCal is added only when it lies below maxVal. Values
		/// already present are not added again, but duplicates in the input stay.
		/// </summary>
		protected static UInt16[] AddChannelsEndPoints(UInt16[] luminancePoints, UInt16 maxCal, UInt16 maxVal, UInt16 blackLevel, bool ensureZero)
		{
			List<UInt16> newLumPointList = new List<UInt16>(luminancePoints);
			// The non-short-circuit & evaluates both sides; the zero code is prepended only when
			// ensureZero is true.
			if (!newLumPointList.Contains(0) & ensureZero)
			{
				newLumPointList.Insert(0, 0);
			}
			// Inserting at the front is harmless because the Sort below restores ascending order.
			if (!newLumPointList.Contains(blackLevel))
			{
				newLumPointList.Insert(0, blackLevel);
			}
			// When maxCal equals maxVal, the maxVal step below already covers it.
			if (maxCal < maxVal)
			{
				if (!newLumPointList.Contains(maxCal))
					newLumPointList.Add(maxCal);
			}
			if (!newLumPointList.Contains(maxVal))
				newLumPointList.Add(maxVal);
			newLumPointList.Sort();

			return newLumPointList.ToArray();
		}

		/// <summary>
		/// Runs the build stages in a fixed order. Edges come first, so that FillOutInterior can
		/// take the edge points as fixed vertices. The above-white and below-black passes follow,
		/// and smoothing comes last. With FillOutLUT false, only the edge stage runs.
		/// </summary>
		private void BuildInterpolatedLUT(Dictionary<UInt64, Interpolation_LUT_Point> interpolatedLUT, UInt16[] finalLutPoints, LUT_Description lutDescription, Boolean FillOutLUT)
		{
			// Total cell count of the n×n×n grid, used only as the denominator for progress
			// reports.
			Int32 PointsInPattern = finalLutPoints.Length * finalLutPoints.Length * finalLutPoints.Length;
			BuildLuminanceRampsTimer.Restart();
			UpdateStatus(interpolatedLUT.Count, PointsInPattern, lutDescription);

			// Without the 0% code in the grid, no edge or grayscale splines are built and the
			// table keeps only its existing points at this stage.
			if (lutDescription.FinalLutContainsBlack)
			{
				BuildEdges(interpolatedLUT, finalLutPoints, lutDescription, true);
			}
			
			UpdateStatus(interpolatedLUT.Count, PointsInPattern, lutDescription);
			BuildLuminanceRampsTimer.Stop();

			if (FillOutLUT)
			{
				NNTimer.Restart();
				UpdateStatus(interpolatedLUT.Count, PointsInPattern, lutDescription);

				FillOutInterior(interpolatedLUT, finalLutPoints, lutDescription);
				// Codes above the calibrated maximum exist only when MaxCalibratedPointIndex is
				// below MaxIndex; otherwise there is nothing above white to fill.
				if (lutDescription.MaxCalibratedPointIndex < lutDescription.MaxIndex)
					WTW_Fill.FillOutAboveWhiteVector(interpolatedLUT, finalLutPoints, lutDescription);
				// Only video tables get the below-black fill.
				if (lutDescription.IsVideo)
					BTB_Fill.FillOutBelowBlack(interpolatedLUT, finalLutPoints, lutDescription);

				UpdateStatus(interpolatedLUT.Count, PointsInPattern, lutDescription);
				// Smoothing is given the unpadded grid RawHardwarePoints, not the padded grid used
				// for the other stages.
				GrayscalePriorityInterpolation.SmoothGrayscale(interpolatedLUT, RawHardwarePoints, lutDescription);

				NNTimer.Stop();
			}
		}

		/// <summary>
		/// Fits one spline per channel along the grayscale diagonal and along each of the twelve
		/// cube edges, then writes values at every grid position at or above black. blackLevel is
		/// the 0% code and maxLevel is the calibrated maximum, so the cube spans the calibrated
		/// range, not MaxIndex.
		/// </summary>
		private static void BuildEdges(Dictionary<UInt64, Interpolation_LUT_Point> lut, UInt16[] LuminancePoints, LUT_Description description, Boolean fillWhite)
		{

			UInt16 blackLevel = description.Perc0_Bit;
			UInt16 maxLevel = description.MaxCalibratedPointIndex;

			// Grid positions below the 0% code are left to the below-black pass.
			List<UInt16> rampPoints = LuminancePoints.Where(index => blackLevel <= index).ToList();
			
			//
			// Build Cube Edges of 3D cube, these cover three directions, 12 in total. Every cube has end points of
			// 000, 100, 010, 110, 001, 101, 011, 111)  in RGB, so these points are already included in the fixed points.
			//

			//GrayScale fill
			IEnumerable<I3D_LUT_Point> GrayScaleLine = lut.Values
				.Where(point => point.BlueIndex == point.GreenIndex && point.GreenIndex == point.RedIndex)
				.OrderBy(point => point.BlueIndex);

			///////////////////
			//Cube edge fill
			///////////////////

			//Edges that touch black.
			IEnumerable<I3D_LUT_Point> R_Ramp = lut.Values
				.Where(point => point.BlueIndex == blackLevel && point.GreenIndex == blackLevel)
				.OrderBy(point => point.RedIndex);

			// Each ramp query is deferred and runs only when FillOutRamp calls ToList. So it sees
			// points that earlier FillOutRamp calls already added to lut, and reordering the calls
			// below changes which points each spline is fitted to.
			IEnumerable<I3D_LUT_Point> BB_Ramp = lut.Values
				.Where(point => point.BlueIndex == blackLevel && point.RedIndex == blackLevel)
				.OrderBy(point => point.GreenIndex);

			IEnumerable<I3D_LUT_Point> GG_Ramp = lut.Values
				.Where(point => point.GreenIndex == blackLevel && point.RedIndex == blackLevel)
				.OrderBy(point => point.BlueIndex);

			//Edges with one channel at maximum and one at black.
			IEnumerable<I3D_LUT_Point> RR_Ramp = lut.Values
				.Where(point => point.RedIndex == maxLevel && point.BlueIndex == blackLevel)
				.OrderBy(point => point.GreenIndex);

			// On these edges one channel sits at the calibrated maximum and another at black; the
			// third channel varies along the edge.
			IEnumerable<I3D_LUT_Point> GR_Ramp = lut.Values
				.Where(point => point.RedIndex == maxLevel && point.GreenIndex == blackLevel)
				.OrderBy(point => point.BlueIndex);

			IEnumerable<I3D_LUT_Point> BG_Ramp = lut.Values
				.Where(point => point.GreenIndex == maxLevel && point.BlueIndex == blackLevel)
				.OrderBy(point => point.RedIndex);

			IEnumerable<I3D_LUT_Point> BR_Ramp = lut.Values
				.Where(point => point.GreenIndex == maxLevel && point.RedIndex == blackLevel)
				.OrderBy(point => point.BlueIndex);

			IEnumerable<I3D_LUT_Point> RG_Ramp = lut.Values
				.Where(point => point.BlueIndex == maxLevel && point.RedIndex == blackLevel)
				.OrderBy(point => point.GreenIndex);

			IEnumerable<I3D_LUT_Point> GB_Ramp = lut.Values
				.Where(point => point.BlueIndex == maxLevel && point.GreenIndex == blackLevel)
				.OrderBy(point => point.RedIndex);

			//Edges with two channels at maximum.
			IEnumerable<I3D_LUT_Point> RB_Ramp = lut.Values
				.Where(point => point.RedIndex == maxLevel && point.BlueIndex == maxLevel)
				.OrderBy(point => point.GreenIndex);

			IEnumerable<I3D_LUT_Point> GR_2_Ramp = lut.Values
				.Where(point => point.BlueIndex == maxLevel && point.GreenIndex == maxLevel)
				.OrderBy(point => point.RedIndex);

			IEnumerable<I3D_LUT_Point> BG_2_Ramp = lut.Values
				.Where(point => point.RedIndex == maxLevel && point.GreenIndex == maxLevel)
				.OrderBy(point => point.BlueIndex);

			// A cube needs its eight corner points; with fewer points in lut, no edge or grayscale
			// ramp is filled.
			if(lut.Count >= 8)
			{
				if (fillWhite)
				{
					// All three channels move along the diagonal, and the ramp is black-rooted, so
					// SetLowAnchors pins each channel to 0 at index 0.
					FillOutRamp(lut, GrayScaleLine, rampPoints, point => (double)point.RedIndex, index => Colorspace.EncodeRGB_Index(index, index, index), true, true, true, true, true, description);
				}

				//Edges rooted at black.
				FillOutRamp(lut, R_Ramp, rampPoints, point => (double)point.RedIndex, index => Colorspace.EncodeRGB_Index(index, blackLevel, blackLevel), true, false, false, true, true, description);

				FillOutRamp(lut, BB_Ramp, rampPoints, point => (double)point.GreenIndex, index => Colorspace.EncodeRGB_Index(blackLevel, index, blackLevel), false, true, false, true, true, description);

				FillOutRamp(lut, GG_Ramp, rampPoints, point => (double)point.BlueIndex, index => Colorspace.EncodeRGB_Index(blackLevel, blackLevel, index), false, false, true, true, true, description);

				//Edges with one channel at maximum.
				FillOutRamp(lut, RR_Ramp, rampPoints, point => (double)point.GreenIndex, index => Colorspace.EncodeRGB_Index(maxLevel, index, blackLevel), false, true, false, true, false, description);

				// These edges are not black-rooted, so SetLowAnchors extrapolates the varying
				// channel below its first point instead of pinning it to 0.
				FillOutRamp(lut, GR_Ramp, rampPoints, point => (double)point.BlueIndex, index => Colorspace.EncodeRGB_Index(maxLevel, blackLevel, index), false, false, true, true, false, description);

				FillOutRamp(lut, BG_Ramp, rampPoints, point => (double)point.RedIndex, index => Colorspace.EncodeRGB_Index(index, maxLevel, blackLevel), true, false, false, true, false, description);

				FillOutRamp(lut, BR_Ramp, rampPoints, point => (double)point.BlueIndex, index => Colorspace.EncodeRGB_Index(blackLevel, maxLevel, index), false, false, true, true, false, description);

				FillOutRamp(lut, RG_Ramp, rampPoints, point => (double)point.GreenIndex, index => Colorspace.EncodeRGB_Index(blackLevel, index, maxLevel), false, true, false, true, false, description);

				FillOutRamp(lut, GB_Ramp, rampPoints, point => (double)point.RedIndex, index => Colorspace.EncodeRGB_Index(index, blackLevel, maxLevel), true, false, false, true, false, description);

				//Edges with two channels at maximum.
				FillOutRamp(lut, GR_2_Ramp, rampPoints, point => (double)point.RedIndex, index => Colorspace.EncodeRGB_Index(index, maxLevel, maxLevel), true, false, false, true, false, description);

				FillOutRamp(lut, RB_Ramp, rampPoints, point => (double)point.GreenIndex, index => Colorspace.EncodeRGB_Index(maxLevel, index, maxLevel), false, true, false, true, false, description);

				FillOutRamp(lut, BG_2_Ramp, rampPoints, point => (double)point.BlueIndex, index => Colorspace.EncodeRGB_Index(maxLevel, maxLevel, index), false, false, true, true, false, description);

			}
		}

		/// <summary>
		/// Materialises the ramp, extracts the position along the ramp and the three output values,
		/// then adds anchors or trims. It fits one spline per channel and evaluates it at every
		/// interpolation point, which GetColorspaceIndex maps to the grid coordinates to write.
		/// </summary>
		private static void FillOutRamp(Dictionary<UInt64, Interpolation_LUT_Point> interpolatedLut,
			IEnumerable<I3D_LUT_Point> ramp, List<UInt16> interpolationPoints,
			Func<I3D_LUT_Point, Double> indexVal, Func<UInt16, UInt64> GetColorspaceIndex,
			Boolean redIsRamp, Boolean greenIsRamp, Boolean blueIsRamp, 
			Boolean isCubeEdge, Boolean isBlackRooted, LUT_Description description)
		{
			// ToList runs the deferred query now, capturing lut as it stands after the previous
			// ramps.
			List<I3D_LUT_Point> ArrayRamp = ramp.ToList();
			List<Double> indexes = ArrayRamp.Select(indexVal).ToList();
			List<Double> redVals = ArrayRamp.Select(point => point.RedValue).ToList();
			List<Double> greenVals = ArrayRamp.Select(point => point.GreenValue).ToList();
			List<Double> blueVals = ArrayRamp.Select(point => point.BlueValue).ToList();

			// Working copies; the anchor and trim helpers insert into these lists in place.
			List<Double> redvalues = new List<Double>(redVals);
			List<Double> greenvalues = new List<Double>(greenVals);
			List<Double> bluevalues = new List<Double>(blueVals);

			
			IInterpolation splineR;
			IInterpolation splineG;
			IInterpolation splineB;

			List<Double> indexesRed;
			List<Double> indexesGreen;
			List<Double> indexesBlue;

			// Anchors are inserted into the single shared indexes list, so all three channels keep
			// index lists of equal length to their value lists.
			if (isCubeEdge)
			{
				//Set low anchor
				SetLowAnchors(indexes, redvalues, redIsRamp, greenvalues, greenIsRamp, bluevalues, blueIsRamp, isBlackRooted, description);
				//Set high anchor
				SetHighAnchors(indexes, redvalues, greenvalues, bluevalues, description);

				indexesRed = indexes;
				indexesGreen = indexes;
				indexesBlue = indexes;
			}
			else
			{
				// Each channel gets its own index list because trimming may prepend index 0 and an
				// intercept value for one channel but not another.
				indexesRed = TrimBottomOuttedIndexes(indexes, redvalues, redIsRamp, description);
				indexesGreen = TrimBottomOuttedIndexes(indexes, greenvalues, greenIsRamp, description);
				indexesBlue = TrimBottomOuttedIndexes(indexes, bluevalues, blueIsRamp, description);
			}

			splineR = Splines.GetMostAdvancedSpline(indexesRed, redvalues, false);
			splineG = Splines.GetMostAdvancedSpline(indexesGreen, greenvalues, false);
			splineB = Splines.GetMostAdvancedSpline(indexesBlue, bluevalues, false);

			UInt16 red, green, blue;
			foreach (UInt16 index in interpolationPoints)
			{
				// The spline input is the ramp position itself. The decoded coordinates are the
				// full RGB grid address, with the fixed channels set to black or maxLevel.
				Colorspace.DecodeIndexRGB(GetColorspaceIndex(index), out red, out green, out blue);

				Double redOut = splineR.Interpolate(index);
				Double greenOut = splineG.Interpolate(index);
				Double blueOut = splineB.Interpolate(index);

				// CheckAddPoint receives the grid address and the three spline outputs for this
				// position.
				CheckAddPoint(interpolatedLut, red, green, blue, redOut, greenOut, blueOut, description);
			}
		}

		/// <summary>
		/// For a varying channel, finds the first value above the 0% output value and extends the
		/// line through it and the next point back toward index 0. It returns a new index list, but
		/// mutates currentVals in place, including a possible new front element.
		/// </summary>
		private static List<Double> TrimBottomOuttedIndexes(List<Double> allIndexes, List<Double> currentVals, Boolean isRamp, LUT_Description description)
		{
			List<Double> existingIndexes = new List<double>(allIndexes);
			if(isRamp)
			{
				Double currentIndex = Double.NaN;
				Double currentItem = Double.NaN;
				int indexIntoLuminanceRamp = -1;
				for (Int32 i = 0; i < allIndexes.Count; i++)
				{
					// Finds the first value above the 0% output value; earlier entries are at or
					// below black.
					if (currentVals[i] > description.Perc0_Value)
					{
						indexIntoLuminanceRamp = i;
						currentIndex = allIndexes[i];
						currentItem = currentVals[i];
						break;
					}
				}
				///This means there was none that were actually above black...thats fine, they are all black.
				///
				///OR, it was the last value, and there is no double above it.
				if (indexIntoLuminanceRamp != -1 && indexIntoLuminanceRamp < allIndexes.Count - 1)
				{
					Double nextIndex = allIndexes[indexIntoLuminanceRamp + 1];
					Double nextItem = currentVals[indexIntoLuminanceRamp + 1];
	
					// Example with Perc0_Value 0: indexes {16, 32, 48}, values {0, 4, 12}. The
					// first value above 0 is at 32; with the next point (48, 12), m = 0.5 and b =
					// -12.
					Double m = (nextItem - currentItem) / (nextIndex - currentIndex);
					Double b = nextItem - m * nextIndex;
					for (Int32 j = 0; j < indexIntoLuminanceRamp; j++)
					{
						Double result = m * allIndexes[j] + b;
						// Values are only lowered to the line, never raised; in the example, 0 at
						// index 16 becomes -4.
						if (result < currentVals[j])
							currentVals[j] = result;
					}
					// In the example, -12 is prepended at index 0, giving indexes {0, 16, 32, 48}
					// and values {-12, -4, 4, 12}.
					if (!existingIndexes.Contains(0))
					{
						currentVals.Insert(0, b);
						existingIndexes.Insert(0, 0);
					}
				}
			}

			return existingIndexes;
		}

		/// <summary>
		/// Appends one extrapolated point beyond the last index, scaling every channel linearly
		/// away from the 0% code and value. An empty index list is left unchanged.
		/// </summary>
		private static void SetHighAnchors(List<Double> existingIndexes, List<Double> redVals, List<Double> greenVals, List<Double> blueVals, LUT_Description description)
		{
			if (existingIndexes.Count > 0)
			{
				Double maxPointIndex = existingIndexes.Last();
				// Math.Round rounds halves to even by default. Example: a last index of 200 gives
				// 220.
				UInt16 desiredMaxIndex = (UInt16)(Math.Round(maxPointIndex * 1.1));
				
				Double oldRedVal = redVals.Last();
				Double oldGreenVal = greenVals.Last();
				Double oldBlueVal = blueVals.Last();
				
				// With Perc0_Bit 16 in that example, scalar = (220 - 16) / (200 - 16), about
				// 1.109. The UInt16 difference is computed as an integer before the division by a
				// double.
				Double scalar = (desiredMaxIndex - description.Perc0_Bit) / (maxPointIndex - description.Perc0_Bit);
				Double newMaxRedVal = (oldRedVal - description.Perc0_Value) * scalar + description.Perc0_Value;
				Double newMaxGreenVal = (oldGreenVal - description.Perc0_Value) * scalar + description.Perc0_Value;
				Double newMaxBlueVal = (oldBlueVal - description.Perc0_Value) * scalar + description.Perc0_Value;

				existingIndexes.Add(desiredMaxIndex);
				redVals.Add(newMaxRedVal);
				greenVals.Add(newMaxGreenVal);
				blueVals.Add(newMaxBlueVal);
			}
		}
		
		/// <summary>
		/// Prepends a point at index 0 when missing, then a mirrored point at minus the next index,
		/// so the spline has support below zero. Varying channels mirror with a sign flip; the
		/// other channels repeat their first value. Needs at least two indexes after the optional
		/// insertion.
		/// </summary>
		private static void SetLowAnchors(List<Double> existingIndexes, List<Double> redVals, Boolean redIsRamp, List<Double> greenVals, Boolean greenIsRamp, List<Double> blueVals, Boolean blueIsRamp, Boolean isBlackRooted, LUT_Description description)
		{
			// Either there is a point to put before a newly inserted 0, or at least two points
			// already exist; a lone existing 0 is left alone.
			if ((existingIndexes.Count > 0 && !existingIndexes.Contains(0)) || existingIndexes.Count > 1)
			{
				if (!existingIndexes.Contains(0))
				{
					// Percentage that GetPercentActualFromBit returns for the first existing
					// index, with isVideo passed as false.
					Double pointZeroPercentValFromBit =
					Utility.GetPercentActualFromBit((Int32)existingIndexes[0], description.Is8Bit, false);

					existingIndexes.Insert(0, 0);

					if (redIsRamp)
					{
						if (isBlackRooted)
						{
							// A black-rooted ramp starts at output 0.
							redVals.Insert(0, 0);
						}
						else
							redVals.Insert(0, redVals[0] - pointZeroPercentValFromBit);
					}
					else
						redVals.Insert(0, redVals[0]);
					if (greenIsRamp)
					{
						if (isBlackRooted)
						{
							greenVals.Insert(0, 0);
						}
						else
							greenVals.Insert(0, greenVals[0] - pointZeroPercentValFromBit);
					}
					else
						greenVals.Insert(0, greenVals[0]);
					if (blueIsRamp)
					{
						if (isBlackRooted)
						{
							blueVals.Insert(0, 0);
						}
						else
							blueVals.Insert(0, blueVals[0] - pointZeroPercentValFromBit);
					}
					else
						blueVals.Insert(0, blueVals[0]);
				}

				// Example: {0, 16, 32} becomes {-16, 0, 16, 32}, and a varying channel whose value
				// at 16 is 5 gets -5 at -16. The argument is read before the insert, so it is the
				// point after 0.
				existingIndexes.Insert(0, -existingIndexes[1]);
				if (redIsRamp)
					redVals.Insert(0, -redVals[1]);
				else
					redVals.Insert(0, redVals[0]);
				if (greenIsRamp)
					greenVals.Insert(0, -greenVals[1]);
				else
					greenVals.Insert(0, greenVals[0]);
				if (blueIsRamp)
					blueVals.Insert(0, -blueVals[1]);
				else
					blueVals.Insert(0, blueVals[0]);
			}
		}

		/// <summary>
		/// Collects grid positions on the grey sleeve that are not yet in the table and
		/// interpolates them by natural neighbour. Unlike FillOutInterior, it uses exact integer
		/// coordinates and no upper bound at the calibrated maximum.
		/// </summary>
		private static void FillOutGS_Sleve(Dictionary<UInt64, Interpolation_LUT_Point> interpolatedLut, UInt16[] finalLutPoints, LUT_Description description)
		{
			DelaunayVertex[] builtPoints = NaturalNeighborUtilities.GetFixedPoints
			   (interpolatedLut.Values.ToList()
				   .Where
				   (point =>
						point.RedIndex >= description.Perc0_Bit && point.GreenIndex >= description.Perc0_Bit && point.BlueIndex >= description.Perc0_Bit)
					   .ToList());

			UInt16[] PointsToInterpolate = finalLutPoints.Where(val => val >= description.Perc0_Bit).ToArray();
			
			List<DelaunayVertex> outputVals = new List<DelaunayVertex>();
			Int32 processorCount = Environment.ProcessorCount;
			// Parallelism is capped at four threads regardless of core count.
			processorCount = Math.Min(processorCount, 4);
			// Each worker builds its own list and appends it under a single lock, so the order of
			// outputVals across red indexes varies between runs.
			Parallel.ForEach(PointsToInterpolate, new ParallelOptions { MaxDegreeOfParallelism = processorCount }, redIndex =>		
			{
				List<DelaunayVertex> localOutputVals = new List<DelaunayVertex>();
				foreach (UInt16 greenIndex in PointsToInterpolate)
				{
					foreach (UInt16 blueIndex in PointsToInterpolate)
					{
						UInt64 encodeIndex = Colorspace.EncodeRGB_Index(redIndex, greenIndex, blueIndex);
						if (GrayscalePriorityInterpolation.IsOnGreySleeve(PointsToInterpolate, redIndex, greenIndex,
							blueIndex)
						    && !interpolatedLut.ContainsKey(encodeIndex))
						{

							DelaunayVertex vertex = new DelaunayVertex
							{
								inputVals = new[] { (Double)redIndex, greenIndex, blueIndex },
								outputVals = new Double[3]
							};
							localOutputVals.Add(vertex);
						}
					}
				}

				lock (outputVals)
				{
					outputVals.AddRange(localOutputVals);
				}
			});
			
			DoNN_Interpolation(interpolatedLut, finalLutPoints, description, builtPoints, ref outputVals);
		}

		/// <summary>
		/// Interpolates every missing grid position within the calibrated cube by natural
		/// neighbour. The fixed vertices are the table points already inside that cube, including
		/// the edge points built earlier.
		/// </summary>
		private static void FillOutInterior(Dictionary<UInt64, Interpolation_LUT_Point> interpolatedLut, UInt16[] finalLutPoints, LUT_Description description)
		{
			//Hard coded seed to ensure deterministic randomness.
			//For constant DE Performance and stable unit test results.
			NaturalNeighborUtilities.rnd = new Random(3127329);
			DelaunayVertex[] builtPoints = NaturalNeighborUtilities.GetFixedPoints
			(interpolatedLut.Values.ToList()
				.Where
				(point =>
					point.RedIndex >= description.Perc0_Bit && point.RedIndex <= description.MaxCalibratedPointIndex &&
				    point.GreenIndex >= description.Perc0_Bit && point.GreenIndex <= description.MaxCalibratedPointIndex &&
				    point.BlueIndex >= description.Perc0_Bit && point.BlueIndex <= description.MaxCalibratedPointIndex)
					.ToList());

			fillOutTrilinearTimer.Start();

			// Deferred Where query; it is re-enumerated by every nested loop and evaluates to the
			// same values each time.
			IEnumerable<UInt16> PointsToInterpolate = finalLutPoints.Where(val => val >= description.Perc0_Bit && val <= description.MaxCalibratedPointIndex);

			List<DelaunayVertex> outputVals = new List<DelaunayVertex>();

			Int32 processorCount = Environment.ProcessorCount;
			processorCount = Math.Min(processorCount, 4);
			Parallel.ForEach(PointsToInterpolate, new ParallelOptions { MaxDegreeOfParallelism = processorCount }, redIndex =>
			{
				List<DelaunayVertex> localOutputVals = new List<DelaunayVertex>();
				foreach (UInt16 greenIndex in PointsToInterpolate)
				{
					foreach (UInt16 blueIndex in PointsToInterpolate)
					{
						UInt64 encodeIndex = Colorspace.EncodeRGB_Index(redIndex, greenIndex, blueIndex);
						// Grid positions already in the table, whether fixed or from the edge
						// stage, are kept and not re-interpolated.
						if (!interpolatedLut.ContainsKey(encodeIndex))
						{
							Double randRedWiggle, randGreenWiggle, randBlueWiggle;
							// The shared Random is locked because workers draw from it
							// concurrently.
							lock (NaturalNeighborUtilities.rnd)
							{
								randRedWiggle = NaturalNeighborUtilities.GetRandomWiggle(redIndex, 0.05);
								randGreenWiggle = NaturalNeighborUtilities.GetRandomWiggle(greenIndex, 0.05);
								randBlueWiggle = NaturalNeighborUtilities.GetRandomWiggle(blueIndex, 0.05);
							}

							//Create a vertex from the these indexes with 0 val.
							DelaunayVertex vertex = new DelaunayVertex
							{
								inputVals = new[] { randRedWiggle, randGreenWiggle, randBlueWiggle },
								outputVals = new Double[3]
							};

							localOutputVals.Add(vertex);
						}
					}
				}

				lock (outputVals)
				{
					outputVals.AddRange(localOutputVals);
				}
			});

			DoNN_Interpolation(interpolatedLut, finalLutPoints, description, builtPoints, ref outputVals);

			fillOutTrilinearTimer.Stop();
		}

		/// <summary>
		/// Runs the natural neighbour interpolation of outputPoints against the fixed builtPoints
		/// and stores each result at its rounded grid position. It replaces the caller's list with
		/// the interpolated vertices. An empty request list skips the wrapper entirely.
		/// </summary>
		internal static void DoNN_Interpolation(Dictionary<UInt64, Interpolation_LUT_Point> interpolatedLut, UInt16[] finalLutPoints, LUT_Description description, DelaunayVertex[] builtPoints, ref List<DelaunayVertex> outputPoints)
		{
			DelaunayVertex[] outputVals = outputPoints.ToArray();
			Int32 totalPoints = finalLutPoints.Count() * finalLutPoints.Count() * finalLutPoints.Count();
			Int32 interpolatedPointCount = interpolatedLut.Count();
			// MathNet's EpsilonOf gives the double spacing at the maximum active value; ten times
			// that is the tolerance passed to the wrapper.
			Double epsilon = Precision.EpsilonOf(description.MaxActivePoint_Val) * 10;
			if (outputVals.Length != 0)
			{
				// The using block disposes the wrapper before the results are written back.
				using (NaturalNeighborWrapper wrapper = new NaturalNeighborWrapper())
				{
					// The progress callback updates the captured interpolatedPointCount by ref,
					// relative to the full grid size.
					wrapper.Interpolate(builtPoints, ref outputVals, epsilon,
						count =>
							NaturalNeighborColorSpaceSpline.UpdateStatus(count, ref interpolatedPointCount, totalPoints,
								description.IO_Message));
				}

				foreach (DelaunayVertex vertex in outputVals)
				{
					// Rounding undoes any jitter added by FillOutInterior.
					UInt16 redIndex = (UInt16)Math.Round(vertex.inputVals[0]);
					UInt16 greenIndex = (UInt16)Math.Round(vertex.inputVals[1]);
					UInt16 blueIndex = (UInt16)Math.Round(vertex.inputVals[2]);

					CheckAddPoint(interpolatedLut, redIndex, greenIndex, blueIndex, vertex.outputVals[0], vertex.outputVals[1], vertex.outputVals[2], description, true);
				}
			}

			outputPoints = outputVals.ToList();
		}

		/// <summary>
		/// Interpolates one grid point from fixedPoints through GetInterpolateTriplet and adds it
		/// to interpolatedLut through CheckAddPoint.
		/// </summary>
		protected static void Interpolate3D_Point(Dictionary<UInt64, Interpolation_LUT_Point> interpolatedLut, Dictionary<UInt64, Interpolation_LUT_Point> fixedPoints, UInt16 redIndex, UInt16 greenIndex, UInt16 blueIndex, LUT_Description description)
		{
			RGB_Lut_Triplet triplet = GetInterpolateTriplet(fixedPoints, redIndex, greenIndex, blueIndex, description);
			CheckAddPoint(interpolatedLut, redIndex, greenIndex, blueIndex, triplet.Red, triplet.Green, triplet.Blue, description);
		}

		/// <summary>
		/// After construction, answers lookups by trilinear interpolation between the eight table
		/// points that bracket the requested code in FinalLutPoints.
		/// </summary>
		protected override RGB_Lut_Triplet DoGetInterpolateTriplet(UInt16 redIndex, UInt16 greenIndex, UInt16 blueIndex)
		{
			if (!AllFixedPointsCalculated)
				return base.DoGetInterpolateTriplet(redIndex, greenIndex, blueIndex);

			Tuple<Double, Interpolation_LUT_Point> p000, p001, p010, p011, p100, p101, p110, p111;

			SetupInterpolation(InterpolatedLUT, redIndex, greenIndex, blueIndex, FinalLutPoints, out p000, out p111, out p011, out p101, out p110, out p100, out p010, out p001);
			return InterpolateValue(p000, p111, p011, p101, p110, p100, p010, p001, redIndex, greenIndex, blueIndex, true);
		}

		/// <summary>
		/// Brackets each channel between neighbouring grid codes and fetches the eight corner
		/// points of that cell. Each corner comes as a Tuple from CubeUtility.GetPoint, built from
		/// the requested and corner coordinates. In the out names, the digits give the red, green
		/// and blue high (1) or low (0) choice.
		/// </summary>
		private static void SetupInterpolation(Dictionary<UInt64, Interpolation_LUT_Point> pointList, UInt16 redIndex, UInt16 greenIndex, UInt16 blueIndex, UInt16[] builtPoints, out Tuple<Double, Interpolation_LUT_Point> p000, out Tuple<Double, Interpolation_LUT_Point> p111, out Tuple<Double, Interpolation_LUT_Point> p011, out Tuple<Double, Interpolation_LUT_Point> p101, out Tuple<Double, Interpolation_LUT_Point> p110, out Tuple<Double, Interpolation_LUT_Point> p100, out Tuple<Double, Interpolation_LUT_Point> p010, out Tuple<Double, Interpolation_LUT_Point> p001)
		{
			UInt16 redHigh, redLow;
			CubeUtility.GetHighLowIndex(redIndex, builtPoints, out redHigh, out redLow);

			UInt16 greenHigh, greenLow;
			CubeUtility.GetHighLowIndex(greenIndex, builtPoints, out greenHigh, out greenLow);

			UInt16 blueHigh, blueLow;
			CubeUtility.GetHighLowIndex(blueIndex, builtPoints, out blueHigh, out blueLow);

			p000 = CubeUtility.GetPoint(redIndex, greenIndex, blueIndex, redLow, greenLow, blueLow, pointList);
			p111 = CubeUtility.GetPoint(redIndex, greenIndex, blueIndex, redHigh, greenHigh, blueHigh, pointList);

			p011 = CubeUtility.GetPoint(redIndex, greenIndex, blueIndex, redLow, greenHigh, blueHigh, pointList);
			p101 = CubeUtility.GetPoint(redIndex, greenIndex, blueIndex, redHigh, greenLow, blueHigh, pointList);
			p110 = CubeUtility.GetPoint(redIndex, greenIndex, blueIndex, redHigh, greenHigh, blueLow, pointList);
			p100 = CubeUtility.GetPoint(redIndex, greenIndex, blueIndex, redHigh, greenLow, blueLow, pointList);
			p010 = CubeUtility.GetPoint(redIndex, greenIndex, blueIndex, redLow, greenHigh, blueLow, pointList);
			p001 = CubeUtility.GetPoint(redIndex, greenIndex, blueIndex, redLow, greenLow, blueHigh, pointList);
		}

		/// <summary>
		/// Rebuilds only the edge stage into the existing InterpolatedLUT, using the new grid as
		/// given, without padding it. FinalLutPoints is readonly and unchanged here, so later
		/// lookups still bracket on the constructor's grid. A null array skips the rebuild but
		/// still sets the flag.
		/// </summary>
		public void Resize(UInt16[] newRampSize)
		{
			resizeTimer.Reset();
			resizeTimer.Start();
			if (newRampSize != null)
			{
				List<UInt16> luminanceUsedPoints = newRampSize.ToList();
				// FillOutLUT false skips the interior, above-white, below-black and smoothing
				// passes.
				BuildInterpolatedLUT(InterpolatedLUT,luminanceUsedPoints.ToArray(), Description, false);
			}
			AllFixedPointsCalculated = true;
			
			resizeTimer.Stop();
		}
	
	}
}
