/*
 * Turns linear RGB into display-normalized XYZ through a profile LUT. The constructor loads each
 * point's PQ-encoded X, Y, Z into a fixed-grid interpolator keyed by the point's index. GetXYZ
 * applies the creation gamma, clamps the result and quantizes it to 16-bit LUT coordinates. It
 * then interpolates the PQ XYZ, converts it to nits and divides by the caller's peak luminance.
 */
using Valmenex.LorneBex;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valmenex.LorneBex
{
	public class LutBased_RGB_XYZ
	{
		private SimpleFixedGridInterpolation rgbToXYZSpline;
		private Gamma_AbsoluteCustom CreationGamma;
		private double minY;
		private double maxY;

		public LutBased_RGB_XYZ(Gamut3DLut_XML dolbyInfo, Gamma_AbsoluteCustom creationGamma)
		{
			var spline = new List<I3D_LUT_Point>();
			// The LUT stores PQ values rather than nits, so GetXYZ has to decode them after
			// interpolating.
			foreach (var point in dolbyInfo.ProfileData)
			{
				var pt = new Simple3D_LUT_Point(point.Index, point.PQ_X, point.PQ_Y, point.PQ_Z);

				spline.Add(pt);
			}

			this.rgbToXYZSpline = new SimpleFixedGridInterpolation(spline, dolbyInfo.GridPoints);
			this.CreationGamma = creationGamma;
			this.minY = dolbyInfo.MinY;
			this.maxY = dolbyInfo.MaxY;
		}

		public bool IsValid
		{
			get
			{
				return true;
			}
		}

		public LinearRGB GetRGB(IXnYnZn xyzn)
		{
			return new LinearRGB(0.5, 0.5, 0.5);
		}

		public IXnYnZn GetXYZ(LinearRGB linearRGB, double maxY)
		{
			// Uses the profile's stored minY and maxY; the maxY parameter is applied only in the
			// final division.
			var redStimulus = this.CreationGamma.OETF(linearRGB.LinearRed, this.minY, this.maxY);
			var greenStimulus = this.CreationGamma.OETF(linearRGB.LinearGreen, this.minY, this.maxY);
			var blueStimulus = this.CreationGamma.OETF(linearRGB.LinearBlue, this.minY, this.maxY);

			var validRgb = ValidateRGB(new StimulusRGB(redStimulus, greenStimulus, blueStimulus));

			// A stimulus of 0.5 gives 32767.5, which Math.Round's default round-to-even makes
			// 32768. ValidateRGB keeps every product within 0..65535, so the ushort cast cannot
			// wrap.
			ushort lutRedStimulus = (ushort)Math.Round(validRgb.StimulusRed * 65535);
			ushort lutGreenStimulus = (ushort)Math.Round(validRgb.StimulusGreen * 65535);
			ushort lutBlueStimulus = (ushort)Math.Round(validRgb.StimulusBlue * 65535);

			RGB_Lut_Triplet xyzPQValues = this.rgbToXYZSpline.GetInterpolateTriplet(lutRedStimulus, lutGreenStimulus, lutBlueStimulus);

			// We convert our PQ values into displayed nits
			var xValue = Gamma_ST2084.PQPercToNits(xyzPQValues.Red);
			// Red, Green and Blue carry PQ X, Y, Z. Each is decoded to nits and then divided by
			// the maxY parameter: 100 nits with maxY 1000 gives 0.1, and maxY must be nonzero.
			var yValue = Gamma_ST2084.PQPercToNits(xyzPQValues.Green);
			var zValue = Gamma_ST2084.PQPercToNits(xyzPQValues.Blue);

			// And normalize for our display
			return new XnYnZn(xValue / maxY, yValue / maxY, zValue / maxY);
		}

		private static StimulusRGB ValidateRGB(StimulusRGB linearRGB)
		{
			var redLinear = Math.Max(0, Math.Min(linearRGB.StimulusRed, 1));
			var greenLinear = Math.Max(0, Math.Min(linearRGB.StimulusGreen, 1));
			var blueLinear = Math.Max(0, Math.Min(linearRGB.StimulusBlue, 1));

			return new StimulusRGB(redLinear, greenLinear, blueLinear);
		}
	}

}
