using System;
using System.Linq;

namespace IxnoVel
{
    /// <summary>
    /// This contains the formulas used for bit conversion and RGB to XYZ conversion
    /// </summary>
    class Formulas
    {
        #region BPC Formulas

        /// <summary>
        /// Converts a percentage into a bit value
        /// </summary>
        /// <param name="percent">The percentage that we are converting to bit</param>
        /// <param name="is8bit">Are we with an 8bit environmet or ten bit one</param>
        /// <param name="isVideo">Are we in Video Swing or Data Swing</param>
        /// <returns>The number of bits this percentage is equal to</returns>
        public static int GetBitFromPercent(double percent, bool is8bit, bool isVideo)
        {
            //Call the implemented method using the default round mode: RoundToEven
            return GetBitFromPercent(percent, is8bit, isVideo, RoundBitType.RoundToEven);
        }

        /// <summary>
        /// The result is always clamped to 0..255 or 0..1023, so out-of-range percentages such as
        /// -5 or 120 come back as the end values rather than failing.
        /// </summary>
        public static int GetBitFromPercent(double percent, bool is8bit, bool isVideo, RoundBitType roundType)
        {
            //Get the maximum amount of bits from the environment
            int maxBit = is8bit ? 255 : 1023;

            //Minimum values and Range
            double range;
            int minValue;

            //Are we in Video Swing
            if (isVideo)
            {
                //If we are outputting in 8 bit and I dont want to round to 10 bits
                if (is8bit && roundType != RoundBitType.RoundOn10Bit)
                {
                    //Min is 16 and range is 219
                    minValue = 16;
                    // 16 plus 219 gives 235, the top of 8-bit video range; 64 plus 876 gives 940
                    // for 10-bit.
                    range = 219;
                }
                else
                {
                    //Min is 64 and range is 876
                    minValue = 64;
                    range = 876;
                }
            }
            else
            {
                //There natural minumum is 0
                minValue = 0;
                //If we are outputting in 8 bit and I dont want to round to 10 bits
                if (is8bit && roundType != RoundBitType.RoundOn10Bit)
                {
                    //Range is 0-255
                    range = 255;
                }
                else
                {
                    //Range is 0-1023
                    range = 1023;
                }
            }

            int bits;

            switch (roundType)
            {
                // Floor takes 127.5 down to 127 for 50% data 8-bit.
                case RoundBitType.Floor:
                    bits = (int)Math.Floor((percent / 100) * range) + minValue;
                    break;

                // Ceiling moves a fractional result up, so 50% data 8-bit gives 128.
                case RoundBitType.Cieling:
                    bits = (int)Math.Ceiling((percent / 100) * range) + minValue;
                    break;

                // Round sends a midpoint away from zero, so 127.5 gives 128.
                case RoundBitType.Round:
                    bits = (int)Math.Round((percent / 100) * range, MidpointRounding.AwayFromZero) + minValue;
                    break;

                // RoundOn10Bit computes on the 10-bit scale first, then shifts right by two for
                // 8-bit output, truncating. For example, 50% video gives 438 plus 64 = 502, and
                // 502 >> 2 = 125.
                case RoundBitType.RoundOn10Bit:
                    bits = (int)Math.Round((percent / 100) * range, MidpointRounding.AwayFromZero) + minValue;

                    if (is8bit)
                    {
                        // The shift is done before clamping, so a 10-bit value up to 1023 becomes
                        // at most 255.
                        bits >>= 2;
                    }
                    break;

                // RoundToEven sends ties to the even integer. For example, 50% data 8-bit gives
                // 127.5, which rounds to 128.
                default:
                    bits = (int)Math.Round((percent / 100) * range, MidpointRounding.ToEven) + minValue;
                    break;
            }

            //If the amount of bits is lower than 0 set it to 0
            if (bits < 0)
            {
                bits = 0;
            }

            //If the amount of bits is over the maximum amount of bits set it to teh maximum amount of bits
            if (bits > maxBit)
            {
                bits = maxBit;
            }

            return bits;

        }

        #endregion
        #region RGBtoXYZ

        //Converts linear RGB stimulus values into XYZ using the Rec. 709 matrix.
        internal static void RGBtoXYZ_(double linearRedStim, double linearGreenStim, double linearBlueStim, out double Xn, out double Yn, out double Zn)
        {
            // Rows are X, Y, Z in that order; columns weight red, green, blue. White input (1,1,1)
            // gives Y = 1.0000001.
            RGBMatrixRow[] m = RGBMatrixRow.rec709;

            // Each output is the dot product of the RGB triple with one matrix row.
            Xn = linearRedStim * m[0].X + linearGreenStim * m[0].Y + linearBlueStim * m[0].Z;
            Yn = linearRedStim * m[1].X + linearGreenStim * m[1].Y + linearBlueStim * m[1].Z;
            Zn = linearRedStim * m[2].X + linearGreenStim * m[2].Y + linearBlueStim * m[2].Z;
        }
        #endregion
    }
}
