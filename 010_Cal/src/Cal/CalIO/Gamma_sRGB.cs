/*
 * Implements the sRGB transfer curve inside the black-compensation wrappers of GammaBlackCompBase.
 * Near black it is a linear segment of slope 12.92; above that it is a 1/2.4 power with a 1.055
 * gain and a 0.055 offset. sRGB_Encode and LinearizeGamma are public statics that can be used
 * without an instance. Negatives are mirrored through zero, and the point-gamma methods use a log
 * ratio on the power segment with a scaled linear fallback near black.
 */
using System;
using System.Linq;

namespace Cal.CalIO
{
    public class Gamma_sRGB : GammaBlackCompBase
    {
        #region Constructor
        /// <summary>
        /// Creates a new instance of GammaBase
        /// </summary>
        public Gamma_sRGB()
            : base(GammaFormulas.StudioRGB)
        {
        }
        #endregion

        #region Encode/Linearize/PointGamma Algorithms
        protected override double DoEncodeGamma(double linearLight)
        {
            return sRGB_Encode(linearLight);
        }

        /// <summary>
        /// Converts linear light (0-1) to an sRGB gamma encoded value via the sRGB Gamma
        /// </summary>
        /// <param name="linearLight">linearized lightsource ratio with a range 0-1</param>
        /// <returns>an sRGB gamma encoded double value from 0-1</returns>
        public static double sRGB_Encode(double linearLight)
        {
            bool preNegative = linearLight < 0;
            linearLight = Math.Abs(linearLight);
            double encodedValue;

            // 0.0031308 is the break on the linear-light side; for example, 0.18 encodes as
            // 0.18^(1/2.4) × 1.055 − 0.055 ≈ 0.461.
            if (linearLight <= 0.0031308)
            {
                encodedValue = linearLight * 12.92;
            }
            else
            {
                encodedValue = Math.Pow(linearLight, 1.0 / 2.4) * 1.055 - .055;
            }

            if (preNegative)
            {
                return 0 - encodedValue;
            }

            return encodedValue;
        }

        protected override double DoLinearizeGamma(double stimulusPercent)
        {
            return LinearizeGamma(stimulusPercent);
        }

        /// <summary>
        /// Converts an assumed sRGB enumerated double path (0-1) to linear light via the sRGB Gamma
        /// </summary>
        /// <param name="stimulusPercent">a sRGB encoded percentage from 0-1</param>
        /// <returns>linearized lightsource ratio from 0-1</returns>
        public static double LinearizeGamma(double stimulusPercent)
        {
            bool preNegative = false;

            if (stimulusPercent < 0)
            {
                preNegative = true;
                stimulusPercent = -stimulusPercent;
            }

            double linearValue;
            // 0.04045 is the break on the encoded side, equal to 0.0031308 × 12.92, so decoding
            // switches segment exactly where encoding does.
            if (stimulusPercent <= .04045)
            {
                linearValue = stimulusPercent / 12.92;
            }
            else
            {
                // For example, 0.461 gives ((0.461 + 0.055) / 1.055)^2.4 ≈ 0.18.
                linearValue = Math.Pow((stimulusPercent + .055) / 1.055, 2.4);
            }

            if (preNegative)
            {
                return -linearValue;
            }
            return linearValue;
        }

        protected override double DoPointGamma(double linearLight, double stimulusPercent, double minY, double maxY)
        {
            double result;
            if (linearLight > 0.0031308)
            {
                double alpha = 0.055;
                double numerator = Math.Log10(linearLight);
                double denominator = Math.Log10(((stimulusPercent + alpha) / (1 + alpha)));
                // NaNs from the logs are zeroed, so only 0/0 ends as NaN, which the check below
                // turns into 0.
                result = (double.IsNaN(numerator) ? 0 : numerator) / (double.IsNaN(denominator) ? 0 : denominator);
            }
            else
            {
                // Near black the ratio of the linearized stimulus to the given light is scaled by
                // the nominal exponent 2.4.
                result = EOTF(stimulusPercent, minY, maxY) / linearLight * 2.4;
            }
            if (double.IsNaN(result))
            {
                return 0;
            }
            return result;
            
        }

        protected override double DoLinearizePointGamma(double stimulusPercent, double pointGamma, double minY, double maxY)
        {
            double result;
            // This method switches on the encoded break 0.04045, while DoPointGamma switches on
            // the linear break 0.0031308.
            if (stimulusPercent > 0.04045)
            {
                double alpha = 0.055;
                double powerAdjusted = Math.Log10((stimulusPercent + alpha) / (1 + alpha)) * pointGamma;
                // Inverse of the log ratio: ((V + 0.055) / 1.055)^pointGamma; a pointGamma of 2.4
                // reproduces LinearizeGamma.
                result = Math.Pow(10, powerAdjusted);
            }
            else
            {
                // The linear segment is scaled by 2.4/pointGamma, so a pointGamma of 2.4 gives
                // plain V/12.92.
                result = stimulusPercent / 12.92 * (2.4/pointGamma);
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Reports black as zero luminance rather than the measured minimum.
        /// </summary>
        public override bool? UsesMeasuredBlack
        {
            get
            {
                return false;
            }
        }

        public override bool IsLuminancePriority
        {
            get
            {
                return false;
            }
        }
    }
}
