/*
 * Converts between sRGB-encoded values and linear light using the piecewise sRGB curve, with each
 * method inverting the other. Negative inputs are handled by converting their magnitude and
 * restoring the sign afterwards.
 */
namespace ClientPlatform.Windows
{
    using System;

    /// <summary>
    /// http://en.wikipedia.org/wiki/Gamma_correction#Gamma_correction_in_standard_color_spaces
    /// </summary>
    internal static class sRGB_Gamma
    {
        public static double LinearizeGamma( double stimulusPercent )
        {
            bool isNeg = false;
            if ( stimulusPercent < 0.0 )
            {
                isNeg = true;
                stimulusPercent = -stimulusPercent;
            }

            // At or below 0.04045 the curve is linear (divide by 12.92); above it, a power of 2.4
            // applies after an offset. For example, 0.5 becomes ((0.5 + 0.055) / 1.055)^2.4 ≈
            // 0.214.
            double rSRGBP = (stimulusPercent <= 0.04045) ? (stimulusPercent / 12.92) : ( Math.Pow( (stimulusPercent + 0.055) / 1.055, 2.4 ) );

            if ( isNeg )
            {
                return -rSRGBP;
            }
            else
            {
                return rSRGBP;
            }
        }

        public static double sRGB_Encode( double linearLight )
        {
            bool isNeg = linearLight < 0.0;
            linearLight = Math.Abs( linearLight );

            double rtValue = 0.0;
            // 0.0031308 is the linear-light point where the linear segment meets the power
            // segment. For example, 0.214 encodes as 0.214^(1/2.4) × 1.055 − 0.055 ≈ 0.5.
            if ( linearLight <= 0.0031308 )
            {
                rtValue = linearLight * 12.92;
            }
            else if ( linearLight == 1.0 )
            {
                // Full scale returns exactly 1.0 instead of the floating-point result of 1.055 −
                // 0.055.
                rtValue = 1.0;
            }
            else
            {
                rtValue = Math.Pow( linearLight, 1.0 / 2.4 ) * 1.055 - 0.055;
            }

            return isNeg ? -rtValue : rtValue;
        }
    }

}
