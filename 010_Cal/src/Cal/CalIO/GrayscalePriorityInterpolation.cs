/*
 * Reshapes the grey diagonal of a 3D LUT held as a dictionary of interpolated points keyed by
 * linear LUT index, changing those point objects in place. SmoothGrayscale picks the pass to run.
 * BoxSmooth copies each box's two grey corners onto its six mixed corners. PercentageSmooth fits
 * per-channel splines through the grey points, samples them between adjacent final LUT points, and
 * moves the six off-diagonal corners of each bracketing cube until trilinear interpolation at the
 * grey sample matches the spline. The corner order hhh, lll, hll, lhl, llh, lhh, hlh, hhl is
 * passed the same way to TrilinearInterpolate here and inside the weighting class, so the two must
 * stay aligned.
 */
using CalAppPlatform;
using MathNet.Numerics.Interpolation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO {

	internal class GrayscalePriorityInterpolation {

		/// <summary>
		/// Mutates the points in interpolatedLUT directly and returns nothing; finalLutPoints
		/// supplies the box edges along each axis.
		/// </summary>
		public static void SmoothGrayscale(
			Dictionary<ulong, Interpolation_LUT_Point> interpolatedLUT,
			ushort[] finalLutPoints,
			LUT_Description lutDescription) {
			switch (lutDescription.GSInterpolationMethod) {
				case GrayscalePriorityInterpolationMethod.CheckGrayscalePreference:
					PercentageSmooth(interpolatedLUT, finalLutPoints, lutDescription);
					break;

				case GrayscalePriorityInterpolationMethod.EqualGrayscaleArea:
					BoxSmooth(interpolatedLUT, finalLutPoints, lutDescription);
					break;

				// Order matters here: the box pass rewrites the corners first, so the percentage
				// pass measures and corrects the already boxed values.
				case GrayscalePriorityInterpolationMethod.Both:
					BoxSmooth(interpolatedLUT, finalLutPoints, lutDescription);
					PercentageSmooth(interpolatedLUT, finalLutPoints, lutDescription);
					break;

				case GrayscalePriorityInterpolationMethod.Off:
					break;

				// Any enum value not listed above, such as one added later, fails loudly instead
				// of leaving the LUT unsmoothed.
				default:
					throw new Exception("Interpolation Method not defined");
			}
		}

		/// <summary>
		/// Works only on final points at or above Perc0_Bit, so boxes below that level keep their
		/// interpolated corners.
		/// </summary>
		private static void BoxSmooth(
			Dictionary<ulong, Interpolation_LUT_Point> interpolatedLUT,
			ushort[] finalLutPoints,
			LUT_Description lutDescription) {
			List<ushort> positiveActivePoints = finalLutPoints.Where(point => lutDescription.Perc0_Bit <= point).ToList();
			// Sorting is required because each box is formed from neighbours in this list; for
			// example 64, 128, 192 gives boxes 64..128 and 128..192.
			positiveActivePoints.Sort();

			// Assign total box width to the distance between active grayscale points
			// and adjust the midpoints of each square
			for (int i = 1; i < positiveActivePoints.Count; i++) {

				ushort previous = positiveActivePoints[i - 1];
				ushort current = positiveActivePoints[i];
				// Integer midpoint, for example previous 64 and current 129 gives 32 + 64 = 96; it
				// is passed to every GetPoint call in place of a sample location.
				int center = (current - previous) / 2 + previous;

				// Names use f for the current edge and d for the previous edge, in red, green,
				// blue order, so fdd is the corner at red current, green and blue previous.
				Tuple<double, Interpolation_LUT_Point> fff = CubeUtility.GetPoint(center, center, center, current, current, current, interpolatedLUT);
				Tuple<double, Interpolation_LUT_Point> ddd = CubeUtility.GetPoint(center, center, center, previous, previous, previous, interpolatedLUT);
				Tuple<double, Interpolation_LUT_Point> fdd = CubeUtility.GetPoint(center, center, center, current, previous, previous, interpolatedLUT);
				Tuple<double, Interpolation_LUT_Point> dfd = CubeUtility.GetPoint(center, center, center, previous, current, previous, interpolatedLUT);
				Tuple<double, Interpolation_LUT_Point> ddf = CubeUtility.GetPoint(center, center, center, previous, previous, current, interpolatedLUT);
				Tuple<double, Interpolation_LUT_Point> dff = CubeUtility.GetPoint(center, center, center, previous, current, current, interpolatedLUT);
				Tuple<double, Interpolation_LUT_Point> fdf = CubeUtility.GetPoint(center, center, center, current, previous, current, interpolatedLUT);
				Tuple<double, Interpolation_LUT_Point> ffd = CubeUtility.GetPoint(center, center, center, current, current, previous, interpolatedLUT);

				// Both grey corners are read before any write, so the updates below cannot feed
				// into one another.
				var dddred = ddd.Item2.RedValue;
				var dddgreen = ddd.Item2.GreenValue;
				var dddblue = ddd.Item2.BlueValue;

				var fffred = fff.Item2.RedValue;
				var fffgreen = fff.Item2.GreenValue;
				var fffblue = fff.Item2.BlueValue;

				// Each mixed corner takes, per channel, the fff value where its index is current
				// and the ddd value where it is previous, so every box edge carries only the two
				// grey endpoint values.
				fdd.Item2.UpdateValues(new RGB_Lut_Triplet(fffred, dddgreen, dddblue));
				dfd.Item2.UpdateValues(new RGB_Lut_Triplet(dddred, fffgreen, dddblue));
				ddf.Item2.UpdateValues(new RGB_Lut_Triplet(dddred, dddgreen, fffblue));
				dff.Item2.UpdateValues(new RGB_Lut_Triplet(dddred, fffgreen, fffblue));
				fdf.Item2.UpdateValues(new RGB_Lut_Triplet(fffred, dddgreen, fffblue));
				ffd.Item2.UpdateValues(new RGB_Lut_Triplet(fffred, fffgreen, dddblue));
			}
		}

		private static void PercentageSmooth(
			Dictionary<ulong, Interpolation_LUT_Point> interpolatedLUT,
			ushort[] finalLutPoints,
			LUT_Description lutDescription) {
			// One target per gap between neighbouring final points: the midpoint, or the white or
			// black level when it lies inside that gap.
			List<double> optimizationPoints_Bit = GetOptimizationPoints(finalLutPoints, lutDescription.bit_100_Perc, lutDescription.Perc0_Bit).ToList();
			// Only lattice points whose three indices are equal take part, sorted by index so the
			// splines below get increasing x values.
			List<Interpolation_LUT_Point> gsLUT = interpolatedLUT.Values.Where(point => point.RedIndex == point.GreenIndex && point.GreenIndex == point.BlueIndex).OrderBy(point => point.RedIndex).ToList();
			List<double> gsPoints_Bit = gsLUT.Select(point => (double)point.RedIndex).ToList();
			List<double> gsPoints_redValues = gsLUT.Select(point => point.RedValue).ToList();
			List<double> gsPoints_greenValues = gsLUT.Select(point => point.GreenValue).ToList();
			List<double> gsPoints_blueValues = gsLUT.Select(point => point.BlueValue).ToList();

			IInterpolation redInterpolation = Splines.GetMostAdvancedSpline(gsPoints_Bit, gsPoints_redValues, false);
			IInterpolation greenInterpolation = Splines.GetMostAdvancedSpline(gsPoints_Bit, gsPoints_greenValues, false);
			IInterpolation blueInterpolation = Splines.GetMostAdvancedSpline(gsPoints_Bit, gsPoints_blueValues, false);

			// First final point above Perc0_Bit; Min throws if there is none. Targets at or below
			// it are skipped later, so the lowest box is left as is.
			ushort existingVideoGrey = finalLutPoints.Where(point => point > lutDescription.Perc0_Bit).Min();

			foreach (double colorValue in optimizationPoints_Bit) {

				double expectedRed;
				double expectedBlue;
				double expectedGreen;
				// Above Perc0_Bit the target follows the grey splines; at or below it the target
				// is the plain percentage of full scale, for example 64 of 1023 gives about 6.26
				// on all three channels.
				if (colorValue > lutDescription.Perc0_Bit) {
					expectedRed = redInterpolation.Interpolate(colorValue);
					expectedGreen = greenInterpolation.Interpolate(colorValue);
					expectedBlue = blueInterpolation.Interpolate(colorValue);
				}
				else {
					var percent = colorValue / (lutDescription.Is8Bit ? 255 : 1023) * 100;
					expectedRed = percent;
					expectedGreen = percent;
					expectedBlue = percent;
				}

				ushort low, high;
				// The cast drops the fraction, so a target of 96.5 looks up its bracket with 96.
				CubeUtility.GetHighLowIndex((ushort)colorValue, finalLutPoints, out low, out high);
				if (colorValue > existingVideoGrey) {

					// Eight corners of the cube bracketing the grey sample; only the six mixed
					// ones get weights and are moved, the two grey corners stay fixed.
					Tuple<double, Interpolation_LUT_Point> hhh = CubeUtility.GetPoint(colorValue, colorValue, colorValue, high, high, high, interpolatedLUT);
					Tuple<double, Interpolation_LUT_Point> lll = CubeUtility.GetPoint(colorValue, colorValue, colorValue, low, low, low, interpolatedLUT);
					Tuple<double, Interpolation_LUT_Point> hll = CubeUtility.GetPoint(colorValue, colorValue, colorValue, high, low, low, interpolatedLUT);
					Tuple<double, Interpolation_LUT_Point> lhl = CubeUtility.GetPoint(colorValue, colorValue, colorValue, low, high, low, interpolatedLUT);
					Tuple<double, Interpolation_LUT_Point> llh = CubeUtility.GetPoint(colorValue, colorValue, colorValue, low, low, high, interpolatedLUT);
					Tuple<double, Interpolation_LUT_Point> lhh = CubeUtility.GetPoint(colorValue, colorValue, colorValue, low, high, high, interpolatedLUT);
					Tuple<double, Interpolation_LUT_Point> hlh = CubeUtility.GetPoint(colorValue, colorValue, colorValue, high, low, high, interpolatedLUT);
					Tuple<double, Interpolation_LUT_Point> hhl = CubeUtility.GetPoint(colorValue, colorValue, colorValue, high, high, low, interpolatedLUT);

					var hllw = new WeightedInterpolation_LUT_Point(
						hll.Item2, hhh, lll, hll, lhl, llh, lhh, hlh, hhl, colorValue, colorValue, colorValue);
					var lhlw = new WeightedInterpolation_LUT_Point(
						lhl.Item2, hhh, lll, hll, lhl, llh, lhh, hlh, hhl, colorValue, colorValue, colorValue);
					var llhw = new WeightedInterpolation_LUT_Point(
						llh.Item2, hhh, lll, hll, lhl, llh, lhh, hlh, hhl, colorValue, colorValue, colorValue);
					var lhhw = new WeightedInterpolation_LUT_Point(
						lhh.Item2, hhh, lll, hll, lhl, llh, lhh, hlh, hhl, colorValue, colorValue, colorValue);
					var hlhw = new WeightedInterpolation_LUT_Point(
						hlh.Item2, hhh, lll, hll, lhl, llh, lhh, hlh, hhl, colorValue, colorValue, colorValue);
					var hhlw = new WeightedInterpolation_LUT_Point(
						hhl.Item2, hhh, lll, hll, lhl, llh, lhh, hlh, hhl, colorValue, colorValue, colorValue);

					// Value the LUT currently yields at the grey sample, compared with the spline
					// target below.
					RGB_Lut_Triplet currInterp = CubeUtility.TrilinearInterpolate(hhh, lll, hll, lhl, llh, lhh, hlh, hhl, colorValue, colorValue, colorValue);

					var diffRed = expectedRed - currInterp.Red;
					var diffGreen = expectedGreen - currInterp.Green;
					var diffBlue = expectedBlue - currInterp.Blue;

					// Scaled by 8, matching the weightings, which are also 8 times a corner's
					// share; at the cube centre each share is 1/8, so the weighting is 1.
					var redAdjustUnits = diffRed * 8;
					var greenAdjustUnits = diffGreen * 8;
					var blueAdjustUnits = diffBlue * 8;

					// Channels are corrected one after another and each call reads the values left
					// by the previous one.
					AdjustVertexes(hllw, lhlw, llhw, lhhw, hlhw, hhlw, GamutColor.Red, redAdjustUnits, lutDescription);
					AdjustVertexes(hllw, lhlw, llhw, lhhw, hlhw, hhlw, GamutColor.Green, greenAdjustUnits, lutDescription);
					AdjustVertexes(hllw, lhlw, llhw, lhhw, hlhw, hhlw, GamutColor.Blue, blueAdjustUnits, lutDescription);
				}

			}
		}

		/// <summary>
		/// Pairs a corner to be moved with how strongly it feeds the grey sample in its cube.
		/// </summary>
		private class WeightedInterpolation_LUT_Point {
			public Interpolation_LUT_Point ActivePoint { get; private set; }
			/// <summary>
			/// Eight times the share of this corner in the trilinear blend at the sample location;
			/// built once and not refreshed while values change.
			/// </summary>
			public double Weighting { get; private set; }

			public WeightedInterpolation_LUT_Point(
				Interpolation_LUT_Point activePoint,
				Tuple<double, Interpolation_LUT_Point> w,
				Tuple<double, Interpolation_LUT_Point> k,
				Tuple<double, Interpolation_LUT_Point> r,
				Tuple<double, Interpolation_LUT_Point> g,
				Tuple<double, Interpolation_LUT_Point> b,
				Tuple<double, Interpolation_LUT_Point> c,
				Tuple<double, Interpolation_LUT_Point> m,
				Tuple<double, Interpolation_LUT_Point> y,
				double redIndex,
				double greenIndex,
				double blueIndex) {

				// ActivePoint keeps the real LUT point, which AdjustGamutVertex later mutates; the
				// copies below are only for measuring the weight.
				ActivePoint = activePoint;

				// Fresh zero-valued copies at the same indices keep the real corners untouched
				// while the weight is measured.
				var wLoc = new Tuple<double, Interpolation_LUT_Point>(w.Item1, new Interpolation_LUT_Point(w.Item2.LutspaceIndex, new RGB_Lut_Triplet(0, 0, 0)));
				var kLoc = new Tuple<double, Interpolation_LUT_Point>(k.Item1, new Interpolation_LUT_Point(k.Item2.LutspaceIndex, new RGB_Lut_Triplet(0, 0, 0)));
				var rLoc = new Tuple<double, Interpolation_LUT_Point>(r.Item1, new Interpolation_LUT_Point(r.Item2.LutspaceIndex, new RGB_Lut_Triplet(0, 0, 0)));
				var gLoc = new Tuple<double, Interpolation_LUT_Point>(g.Item1, new Interpolation_LUT_Point(g.Item2.LutspaceIndex, new RGB_Lut_Triplet(0, 0, 0)));
				var bLoc = new Tuple<double, Interpolation_LUT_Point>(b.Item1, new Interpolation_LUT_Point(b.Item2.LutspaceIndex, new RGB_Lut_Triplet(0, 0, 0)));
				var cLoc = new Tuple<double, Interpolation_LUT_Point>(c.Item1, new Interpolation_LUT_Point(c.Item2.LutspaceIndex, new RGB_Lut_Triplet(0, 0, 0)));
				var mLoc = new Tuple<double, Interpolation_LUT_Point>(m.Item1, new Interpolation_LUT_Point(m.Item2.LutspaceIndex, new RGB_Lut_Triplet(0, 0, 0)));
				var yLoc = new Tuple<double, Interpolation_LUT_Point>(y.Item1, new Interpolation_LUT_Point(y.Item2.LutspaceIndex, new RGB_Lut_Triplet(0, 0, 0)));

				// Only the copy whose source matches activePoint is set to one, so interpolating
				// yields just that corner's share.
				if (activePoint == w.Item2)
					wLoc.Item2.UpdateValues(new RGB_Lut_Triplet(1, 1, 1));
				if (activePoint == k.Item2)
					kLoc.Item2.UpdateValues(new RGB_Lut_Triplet(1, 1, 1));
				if (activePoint == r.Item2)
					rLoc.Item2.UpdateValues(new RGB_Lut_Triplet(1, 1, 1));
				if (activePoint == g.Item2)
					gLoc.Item2.UpdateValues(new RGB_Lut_Triplet(1, 1, 1));
				if (activePoint == b.Item2)
					bLoc.Item2.UpdateValues(new RGB_Lut_Triplet(1, 1, 1));
				if (activePoint == c.Item2)
					cLoc.Item2.UpdateValues(new RGB_Lut_Triplet(1, 1, 1));
				if (activePoint == m.Item2)
					mLoc.Item2.UpdateValues(new RGB_Lut_Triplet(1, 1, 1));
				if (activePoint == y.Item2)
					yLoc.Item2.UpdateValues(new RGB_Lut_Triplet(1, 1, 1));

				// Green and blue are passed in swapped order here; every caller in this file
				// passes the same value for all three, so the result is the same.
				RGB_Lut_Triplet result = CubeUtility.TrilinearInterpolate(wLoc, kLoc, rLoc, gLoc, bLoc, cLoc, mLoc, yLoc, redIndex, blueIndex, greenIndex);
				this.Weighting = result.Red * 8;
			}
		}

		/// <summary>
		/// Spreads a required change of the interpolated value across the six corners in proportion
		/// to their current channel value times weighting, repeating until the remainder is within
		/// 0.001.
		/// </summary>
		private static void AdjustVertexes(
			WeightedInterpolation_LUT_Point red,
			WeightedInterpolation_LUT_Point green,
			WeightedInterpolation_LUT_Point blue,
			WeightedInterpolation_LUT_Point cyan,
			WeightedInterpolation_LUT_Point magenta,
			WeightedInterpolation_LUT_Point yellow,
			GamutColor color,
			double adjustAmount,
			LUT_Description description) {

			var interpolationPoints = new List<WeightedInterpolation_LUT_Point>() { red, green, blue, cyan, magenta, yellow };

			// Ends when the remainder is small enough or when every point has hit a limit and been
			// dropped.
			while (interpolationPoints.Count > 0 && Math.Abs(adjustAmount) > .001) {
				double sumWeightedColorValue = interpolationPoints.Sum(point => CubeUtility.GetVal(point.ActivePoint, color) * point.Weighting);
				// Example: six corners at 50 with weighting 1 give a sum of 300; a need of 3 gives
				// 0.01, each corner moves 0.5 and the remainder reaches zero in one round.
				double adjustPercent = adjustAmount / sumWeightedColorValue;
				// Clamped so one round never moves a value by more than its own size in either
				// direction.
				adjustPercent = Math.Min(adjustPercent, 1);
				adjustPercent = Math.Max(adjustPercent, -1);

				var pointsToAdjust = new List<WeightedInterpolation_LUT_Point>();

				foreach (var point in interpolationPoints) {
					// AdjustGamutVertex writes the change into the LUT point and returns the
					// unweighted step; weighting converts it back into effect at the sample.
					var adjustUnitsForPoint = AdjustGamutVertex(point.ActivePoint, color, adjustPercent, description) * point.Weighting;

					// A point that returned zero is stuck at a limit and is dropped; the rest get
					// another round for what is left over.
					if (adjustUnitsForPoint != 0) {
						pointsToAdjust.Add(point);
					}

					adjustAmount -= adjustUnitsForPoint;
				}

				interpolationPoints = pointsToAdjust;
			}
		}

		/// <summary>
		/// Moves one channel of a LUT point by adjustPercent of its current value, keeping it
		/// between Perc0_Value and MaxActivePoint_Val, and returns the amount actually applied.
		/// </summary>
		private static double AdjustGamutVertex(Interpolation_LUT_Point point, GamutColor color, double adjustPercent, LUT_Description description) {

			double adjustUnits = 0;
			double sourceValue;

			switch (color) {
				case GamutColor.Red:
					sourceValue = point.RedValue;
					break;
				case GamutColor.Green:
					sourceValue = point.GreenValue;
					break;
				case GamutColor.Blue:
					sourceValue = point.BlueValue;
					break;
				default:
					throw new ArgumentOutOfRangeException("color", "Must be R,G, or B");
			}

			/// Don't adjust at 0, and stay within range 0 to 100%
			if (sourceValue > description.Perc0_Value && sourceValue < description.MaxActivePoint_Val) {

				// Example: source 90, maximum 100, percent 0.2 proposes 18 but is capped at 10, so
				// the value lands at exactly 100.
				double proposedAdjustment = adjustPercent * sourceValue;

				if (proposedAdjustment > 0)
					adjustUnits = Math.Min(proposedAdjustment, description.MaxActivePoint_Val - sourceValue);
				else
					adjustUnits = Math.Max(proposedAdjustment, description.Perc0_Value - sourceValue);

			}

			// Writes even when adjustUnits is zero; then the point keeps its values.
			switch (color) {
				case GamutColor.Red:
					point.UpdateValues(new RGB_Lut_Triplet(point.RedValue + adjustUnits, point.GreenValue, point.BlueValue));
					break;
				case GamutColor.Green:
					point.UpdateValues(new RGB_Lut_Triplet(point.RedValue, point.GreenValue + adjustUnits, point.BlueValue));
					break;
				case GamutColor.Blue:
					point.UpdateValues(new RGB_Lut_Triplet(point.RedValue, point.GreenValue, point.BlueValue + adjustUnits));
					break;
			}

			return adjustUnits;
		}

		/// <summary>
		/// Returns one entry per adjacent pair, so n points give n - 1 entries and an empty or
		/// single-point array gives none.
		/// </summary>
		public static double[] GetOptimizationPoints(ushort[] points, ushort whiteLevel, ushort blackLevel) {
			/// Get an optimized list of lut points
			var optimizationPoints = new List<double>();
			// White is checked before black, and both tests are strict: with points 0, 64, 128 and
			// blackLevel 64, the targets are the midpoints 32 and 96.
			for (int i = 0; i < points.Length - 1; i++) {
				double newOpPoint;

				/// If black or white level, assign remainder of point and continue
				if (points[i] < whiteLevel && whiteLevel < points[i + 1])
					newOpPoint = whiteLevel;
				else if (points[i] < blackLevel && blackLevel < points[i + 1])
					newOpPoint = blackLevel;
				else {
					/// Regular adjustment. Split the difference between the points.
					double half = ((double)points[i + 1] - points[i]) / 2;
					newOpPoint = points[i] + half;
				}
				optimizationPoints.Add(newOpPoint);
			}
			return optimizationPoints.ToArray();
		}

		/// <summary>
		/// Index values absent from activePoints get position -1 from IndexOf and are compared like
		/// any other position.
		/// </summary>
		public static bool IsOnGreySleeve(ushort[] activePoints, ushort redIndex, ushort greenIndex, ushort blueIndex) {
			int idx1 = Array.IndexOf(activePoints, redIndex);
			int idx2 = Array.IndexOf(activePoints, greenIndex);
			int idx3 = Array.IndexOf(activePoints, blueIndex);
			// Exact grey points are excluded below, so this only accepts near-grey points next to
			// the diagonal.
			bool isGrey = redIndex == greenIndex && greenIndex == blueIndex;

			/// We only say a point is greyscale if it has all three colors *and* it sits on the grey diagonal.
			/// Using this logic it may be possible for some adjacent lattice points to improperly assume
			/// grey status, but this is expected to be minimal.
			/// Check if red index, blue index, and green index all sit on the grey diagonal, and aren't all the same.
			if (Math.Abs(idx1 - idx2) <= 1 && Math.Abs(idx1 - idx3) <= 1 && Math.Abs(idx3 - idx2) <= 1 && !isGrey) {
				// Example with activePoints 0, 64, 128: indices (64, 64, 128) have positions 1, 1,
				// 2 and are accepted, while (0, 64, 128) has positions 0, 1, 2 and is not.
				return true;
			}
			return false;
		}
	}
}
