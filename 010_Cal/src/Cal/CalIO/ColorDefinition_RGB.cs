/*
 * Stores a color as red, green and blue percentages, derives its luminance Yn, and turns the
 * percentages into per-channel code levels. Both constructors check the range, keep the raw
 * percentages in RGB, and compute Yn by decoding each channel with a 2.2 power and converting to
 * XYZ under D65. The two GetRGB_Vals overloads follow one path: copy the percentages, scale them
 * into the PQ range for HDR when AllowSDR_Shift is set, then convert each one through
 * Utility.GetBitFromPercent.
 */
using System;


namespace Cal.CalIO
{
    public class ColorDefinition_RGB : IColorDefinition
    {

        /// <summary>
        /// Off by default, so HDR output uses the stored percentages unchanged until a caller sets
        /// AllowSDR_Shift.
        /// </summary>
        private bool _AllowSDR_Shift = false;


        public double Yn { get; private set; }

        public string Name { get; private set; }

        public StimulusRGB RGB { get; private set; }


        public ColorDefinition_RGB(int red, int green, int blue, string name)
        {
            this.Name = name;
            // Integer channels must be whole percents from 0 to 100 inclusive.
            if (red < 0 || red > 100)
                throw new System.ArgumentOutOfRangeException("red", "ColorDefinitions must be between 0 and 100, value " + red.ToString());
            if (green < 0 || green > 100)
                throw new System.ArgumentOutOfRangeException("green", "ColorDefinitions must be between 0 and 100, value " + green.ToString());
            if (blue < 0 || blue > 100)
                throw new System.ArgumentOutOfRangeException("blue", "ColorDefinitions must be between 0 and 100, value " + blue.ToString());

            this.RGB = new StimulusRGB(red, green, blue);
            XnYnZn XYZn = Formulas.RGBtoXYZ_(new LinearRGB(Encode(red), Encode(green), Encode(blue)), CalGamut.GetD65(), 100);
            this.Yn = XYZn.Yn;

        }

        public ColorDefinition_RGB(double red, double green, double blue, string name)
        {

            double tooMuch = 108.15682739972962;

            this.Name = name;
            // The negated comparisons make NaN fail both tests, so it is rejected; the upper bound
            // here is tooMuch rather than 100.
            if (!(red >= 0) || !(red <= tooMuch))
                throw new System.ArgumentOutOfRangeException("red", "ColorDefinitions must be between 0 and 100, value " + red.ToString());
            if (!(green >= 0) || !(green <= tooMuch))
                throw new System.ArgumentOutOfRangeException("green", "ColorDefinitions must be between 0 and 100, value " + green.ToString());
            if (!(blue >= 0) || !(blue <= tooMuch))
                throw new System.ArgumentOutOfRangeException("blue", "ColorDefinitions must be between 0 and 100, value " + blue.ToString());

            this.RGB = new StimulusRGB(red, green, blue);
            // Yn is the Y of the XYZ result for the 2.2-decoded channels, computed with D65 and a
            // scale of 100.
            XnYnZn XYZn = Formulas.RGBtoXYZ_(new LinearRGB(Encode(red), Encode(green), Encode(blue)), CalGamut.GetD65(), 100);
            this.Yn = XYZn.Yn;

        }

        /// <summary>
        /// Turns a 0–100 percentage into a 0–1 linear value with a 2.2 power; e.g. 50 gives 0.5^2.2
        /// ≈ 0.218.
        /// </summary>
        private double Encode(double percentage)
        {
            return Math.Pow((percentage / 100), 2.2);
        }

        public bool IsGray
        {
            get
            {
                // True only when all three stored percentages are exactly equal, e.g. 50/50/50;
                // 50/50/51 is not gray.
                if (this.RGB.StimulusRed == this.RGB.StimulusGreen)
                {
                    return this.RGB.StimulusGreen == this.RGB.StimulusBlue;
                }
                else
                {
                    return false;
                }

            }

        }

        public bool AllowSDR_Shift { 
            get 
            {
                return _AllowSDR_Shift;
            }
            set 
            { 
                _AllowSDR_Shift = value; 
            }
        }

        public void GetRGB_Vals(CalGamut gamutCoordinates,
          bool is8Bit, bool IsVideo, bool roundPercent, bool isHDR,
          out ushort redLevel, out ushort greenLevel, out ushort blueLevel)
        {

            double Red_Percent = this.RGB.StimulusRed;
            double Green_Percent = this.RGB.StimulusGreen;
            double Blue_Percent = this.RGB.StimulusBlue;

            // For HDR with the shift allowed, each percentage is multiplied by the PQ percentage
            // that Gamma_ST2084 gives for 100 nits, so 100 percent maps to the 100-nit PQ level,
            // and rounding is switched off for the scaled values.
            if (isHDR && AllowSDR_Shift)
            {
                double SDR_Shift = Gamma_ST2084.NitsToPQPerc(100);
                Red_Percent *= SDR_Shift;
                Green_Percent *= SDR_Shift;
                Blue_Percent *= SDR_Shift;

                roundPercent = false;
            }

            // Each channel is converted on its own, and the result is narrowed to ushort.
            redLevel = (ushort)Utility.GetBitFromPercent(Red_Percent, is8Bit, IsVideo, roundPercent);
            greenLevel = (ushort)Utility.GetBitFromPercent(Green_Percent, is8Bit, IsVideo, roundPercent);
            blueLevel = (ushort)Utility.GetBitFromPercent(Blue_Percent, is8Bit, IsVideo, roundPercent);
        }

        public void GetRGB_Vals(CalGamut gamutCoordinates,
            IGammaFormula gamma, double minY, double maxY,
           bool is8Bit, bool IsVideo, bool roundPercent,
           out ushort redLevel, out ushort greenLevel, out ushort blueLevel)
        {

            double Red_Percent = this.RGB.StimulusRed;
            double Green_Percent = this.RGB.StimulusGreen;
            double Blue_Percent = this.RGB.StimulusBlue;

            // Follows the same path as the first overload, except that the HDR test comes from
            // gamma.IsHDR.
            if (gamma.IsHDR && AllowSDR_Shift)
            {
                double SDR_Shift = Gamma_ST2084.NitsToPQPerc(100);
                Red_Percent *= SDR_Shift;
                Green_Percent *= SDR_Shift;
                Blue_Percent *= SDR_Shift;
                roundPercent = false;
            }

            redLevel = (ushort)Utility.GetBitFromPercent(Red_Percent, is8Bit, IsVideo, roundPercent);
            greenLevel = (ushort)Utility.GetBitFromPercent(Green_Percent, is8Bit, IsVideo, roundPercent);
            blueLevel = (ushort)Utility.GetBitFromPercent(Blue_Percent, is8Bit, IsVideo, roundPercent);
        }
    }
}
