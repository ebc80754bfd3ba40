/*
 * Turns a SourceSaturationDescription into lists of RGB code triplets for saturation sweeps of a
 * gamut color. The abstract base keeps the description and fixes Name and Key at construction.
 * HardwiredSaturationSource replays the point table stored for each color.
 * PercentBaseSaturationSource generates levels from a step size and computes each triplet: it
 * interpolates chromaticity from white toward the full color, sets a luminance, converts through
 * XYZ to linear RGB and gamma-encodes the result into bit codes.
 */
using CalAppPlatform;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Cal.CalIO
{
    internal abstract class BaseSaturationSource : IBaseSaturationSource
    {
        private readonly string _Name;
        private readonly int _Key;

        public abstract bool SupportsLevels { get; }
        internal abstract List<SourceSaturationBitPoint> GetTriplets(GamutColor saturationColor, IOptions options);
        public abstract List<double> GetAvailablePercentages(ushort blackLevel, ushort gamutBit, bool is8Bit);

        public string Name => _Name;
        public int Key => _Key;
        
        public SourceSaturationDescription HardwareDescription { get; private set; }
        public BaseSaturationSource(SourceSaturationDescription hardwareDescription)
        {
            HardwareDescription = hardwareDescription;

            // These virtual calls run before any derived constructor body, so an override of
            // GetName or GetKey cannot rely on values set there.
            _Name = GetName(hardwareDescription);
            _Key = GetKey(hardwareDescription);
        }
        protected virtual string GetName(SourceSaturationDescription hardwareDescription)
        {
            return hardwareDescription.Name;
        }
        protected virtual int GetKey(SourceSaturationDescription hardwareDescription)
        {
            return hardwareDescription.Key;
        }
    }

    internal class HardwiredSaturationSource : BaseSaturationSource
    {
        public HardwiredSaturationSource(SourceSaturationDescription hardwareDescription)
            : base(hardwareDescription)
        { }

        public override bool SupportsLevels => false;

        internal override List<SourceSaturationBitPoint> GetTriplets(GamutColor saturationColor, IOptions options)
        {
            // A color missing from ColorLookUp yields an empty list rather than an exception.
            if (HardwareDescription.ColorLookUp.Keys.Contains(saturationColor) == false)
                return new List<SourceSaturationBitPoint>();

            var points = HardwareDescription.ColorLookUp[saturationColor].Points;

            List<SourceSaturationBitPoint> test = new List<SourceSaturationBitPoint>();

            foreach(var point in points)
            {
                ushort r, g, b;

                // HardwareColorSet tables hold percentages, converted to codes for the current bit
                // depth and level range; other input types are cast straight to ushort, so their
                // tables must already hold code values.
                if (this.HardwareDescription.InputType == SourceInputType.HardwareColorSet)
                {
                    r = (ushort)Utility.GetBitFromPercent(point.Red, options.Is8Bit, options.IsVideoLevels);
                    g = (ushort)Utility.GetBitFromPercent(point.Green, options.Is8Bit, options.IsVideoLevels);
                    b = (ushort)Utility.GetBitFromPercent(point.Blue, options.Is8Bit, options.IsVideoLevels);
                }
                else
                {
                    r = (ushort)point.Red;
                    g = (ushort)point.Green;
                    b = (ushort)point.Blue;
                }

                test.Add(new SourceSaturationBitPoint()
                {
                    SaturationPercentLabel = point.SaturationPercentLabel,
                    Red = r,
                    Green = g,
                    Blue = b,
                });
            }
            return test;
        }

        public override List<double> GetAvailablePercentages(ushort blackLevel, ushort gamutBit, bool is8Bit)
        {
            // The labels of the White entry stand for every color, the parameters are not
            // consulted, and without a White entry the list is empty.
            if (HardwareDescription.ColorLookUp.Keys.Contains(GamutColor.White) == false)
                return new List<double>();

            return HardwareDescription.ColorLookUp[GamutColor.White].Points.Select(point => point.SaturationPercentLabel).ToList();
        }
    }

    internal class PercentBaseSaturationSource : BaseSaturationSource
    {
        /// <summary>
        /// Saturation fractions in ascending order, fixed at construction and read by both
        /// GetTriplets and GetAvailablePercentages.
        /// </summary>
        protected readonly ReadOnlyCollection<double> SaturationLevelsEX;
        public PercentBaseSaturationSource(SourceSaturationDescription description)
            : base(description)
        {
            var saturations = new List<double>();

            // Checked before the loop, since with a zero or negative step the sum would never pass
            // the upper bound and the loop would not end.
            if(description.StepSize <= 0)
            {
                throw new ArgumentOutOfRangeException("Step size must be greater than zero");
            }

            // The bound 1.00005 tolerates drift from repeated addition: a double step of 0.1 gives
            // 0.9999999999999999 on the tenth pass, which still passes and rounds to 1.0; a step
            // of 0.25 gives 0.25, 0.5, 0.75 and 1.0.
            for (var i = description.StepSize; i <= 1.00005; i+= description.StepSize)
            {
                saturations.Add(Math.Round(i, 4));

                // With SingleSatOnly the list holds only the first level, equal to StepSize.
                if (description.SingleSatOnly)
                    break;
            }

            SaturationLevelsEX = new ReadOnlyCollection<double>(saturations);

            // The type is checked after the levels are built, so an invalid step size is reported
            // first; AwaitPanelStatus is accepted along with Bit and Percent.
            if (HardwareDescription.InputType != SourceInputType.Bit && HardwareDescription.InputType != SourceInputType.Percent && HardwareDescription.InputType != SourceInputType.AwaitPanelStatus)
                throw new Exception("Percent Based Saturation Source requires and input type of bit or percent.");
        }

        public static void GetRGB_Vals(double saturation, double stimLevel, IGammaFormula gammaController, CalGamut gamutCoords, CalGamut targetGamutCoords, GamutColor currentColor, bool is8Bit, bool isVideo,
            out ushort redLevel, out ushort greenLevel, out ushort blueLevel, bool RoundedStimPercent, bool constantLuminance)
        {
            ///////////////////////////////////////////////////////////////////////////////////////
            /////    With the Data gleaned from the Grayscales now we can calculate the CIE x and y points for each color for each saturation. Then we calculate the XYZ values for each x and y
            /////    With the XYZ values we'll need to call XYZtoRGB to get the rgb colors including a call to gamma.
            /////    Those are the colors we need to send to the panel
            /////////////////////////////////////////////////////////////////////////////////////

            ///////////////////////////////////////////////////////////////////////////////////////
            /////    Heres how the saturations are calculated. We take the Difference between Full sat and white for each axis. Then we take the difference
            /////    multiply that by the saturation modifier and add it back to White and voila we have the x and y position for our saturation
            /////
            /////    DiffY = fullSat_Y - white_Y
            /////    DiffX = fullSat_X - white_X
            /////
            /////    Y = DiffY * saturation + white_Y
            /////    X = DiffX * saturation + white_X
            /////
            ///////////////////////////////////////////////////////////////////////////////////////

            stimLevel /= 100;
            redLevel = 0;
            greenLevel = 0;
            blueLevel = 0;

            double levelModified;
            // stimLevel is now a 0–1 fraction. HDR reads it as a PQ signal, converts it to nits
            // and divides by 10000. SDR applies a 2.2 power, so 50 percent gives 0.5^2.2 ≈ 0.218.
            if (gammaController.IsHDR)
            {
                levelModified = Gamma_ST2084.PQPercToNits(stimLevel) / 10000;
            }
            else
            {
                levelModified = Math.Pow(stimLevel, 2.2); //Calculate Linear value for luminance calculation
            }

            Get_xy(gamutCoords.White, gamutCoords.GetColorInfo(currentColor), saturation, out double cie_x, out double cie_y);

            double yn;

            // Constant luminance scales the full color's own Yn, so every saturation of that color
            // shares one luminance; otherwise the gamut's limit at the interpolated xy is scaled
            // by the same level.
            if (constantLuminance == true)
            {
                yn = gamutCoords.GetColorInfo(currentColor).Yn * levelModified;
            }
            else
            {
                yn = GetYn(x: cie_x, y: cie_y, linearLevel: levelModified, gamutCoords: gamutCoords, maxY: 100, minYn: 0);
            }

            // The chromaticity and luminance go to XYZ, then to linear RGB in targetGamutCoords.
            Formulas.XZ(cie_x, cie_y, yn, out double cie_X, out double cie_Z);

            Formulas.XYZtoRGB_(cie_X, yn, cie_Z, targetGamutCoords, out double linear_r, out double linear_g, out double linear_b);

            double r = 0;
            double g = 0;
            double b = 0;

            // Only positive linear channels are encoded, so zero or negative ones stay at 0. HDR
            // encodes back through PQ without rounding. SDR applies the 1/2.2 power and rounds to
            // a whole percent with banker's rounding, so linear 0.218 gives about 50.
            if (gammaController.IsHDR)
            {
                if (linear_r > 0)
                    r = Gamma_ST2084.NitsToPQPerc(linear_r * 10000) * 100;

                if (linear_g > 0)
                    g = Gamma_ST2084.NitsToPQPerc(linear_g * 10000) * 100;

                if (linear_b > 0)
                    b = Gamma_ST2084.NitsToPQPerc(linear_b * 10000) * 100;
            }
            else
            {
                if (linear_r > 0)
                    r = Math.Round(Math.Pow(linear_r, 1 / 2.2) * 100, MidpointRounding.ToEven);
                if (linear_g > 0)
                    g = Math.Round(Math.Pow(linear_g, 1 / 2.2) * 100, MidpointRounding.ToEven);
                if (linear_b > 0)
                    b = Math.Round(Math.Pow(linear_b, 1 / 2.2) * 100, MidpointRounding.ToEven);

            }

            // Percent values become codes for the requested bit depth and level range.
            redLevel = (ushort)Utility.GetBitFromPercent(r, is8Bit, isVideo);
            greenLevel = (ushort)Utility.GetBitFromPercent(g, is8Bit, isVideo);
            blueLevel = (ushort)Utility.GetBitFromPercent(b, is8Bit, isVideo);
        }
        protected static void Get_xy(IxyYn white, IxyYn color, double saturation, out double x, out double y)
        {
            // Full saturation returns the color's own xy instead of interpolating.
            if (saturation == 1.0)
            {
                x = color.x;
                y = color.y;
                return;
            }

            // Interpolation from white: with white at (0.3127, 0.3290), a color at (0.64, 0.33)
            // and saturation 0.5, x = 0.3273·0.5 + 0.3127 = 0.47635 and y = 0.001·0.5 + 0.329 =
            // 0.3295.
            double diffY = color.y - white.y;
            double diffX = color.x - white.x;

            x = diffX * saturation + white.x;
            y = diffY * saturation + white.y;
        }
        protected static double GetYn(double x, double y, double linearLevel, CalGamut gamutCoords, double maxY, double minYn)
        {
            // The gamut's luminance limit at (x, y) from Formulas.GetGamutYnMax, capped by maxY,
            // is scaled by the linear level.
            return Formulas.GetGamutYnMax(x, y, gamutCoords, maxY, 0) * linearLevel;
        }
        public override bool SupportsLevels => true;

        internal override List<SourceSaturationBitPoint> GetTriplets(GamutColor saturationColor, IOptions options)
        {
            bool roundedLevel = (HardwareDescription.InputType == SourceInputType.Percent);
            var constSatLumOption = options.UseConstantSautrationLuminance;

            // The gamut bit is converted once, so every saturation level is driven at the same
            // stimulus.
            double gamutBitPercent = Utility.GetPercentActualFromBit(options.GamutBit, options.Is8Bit, options.IsVideoLevels);
            var test = new List<SourceSaturationBitPoint>();

            foreach (var saturation in this.SaturationLevelsEX)
            {
                ushort r, g, b;
                var gammaCoords = options.GamutCoordinates;

                var gamma = options.GammaController;
                var is8Bit = options.Is8Bit;
                var isVideo = options.IsVideoLevels;

                // The same gamut coordinates serve as both source and target.
                GetRGB_Vals(saturation, gamutBitPercent, gamma, gammaCoords, gammaCoords, saturationColor, is8Bit, isVideo, out r, out g, out b, roundedLevel, constSatLumOption);

                test.Add(new SourceSaturationBitPoint()
                {
                    SaturationPercentLabel = saturation,
                    Red = r,
                    Green = g,
                    Blue = b,
                });
            }

            return test;
        }
        /// <summary>
        /// The arguments are not used; the result is a new list of the levels built in the
        /// constructor.
        /// </summary>
        public override List<double> GetAvailablePercentages(ushort blackLevel, ushort gamutBit, bool is8Bit)
        {
            return this.SaturationLevelsEX.ToList();
        }
    }
}
