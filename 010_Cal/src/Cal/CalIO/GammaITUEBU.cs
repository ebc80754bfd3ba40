/*
 * Implements the ITU/EBU (Rec. 709 style) piecewise curve inside the black-compensation wrappers
 * of GammaBlackCompBase. Near black it is a linear segment of slope 4.5; above that it is a 0.45
 * power with a 1.099 gain and a 0.099 offset. Negative inputs are mirrored through zero, so each
 * curve is an odd function. Point gamma is a log ratio on the power segment, with a scaled
 * fallback near black.
 */
using System;

namespace Cal.CalIO
{
    /// <summary>
    /// This is a standardized ITU/EBU gamma encoding and decoding function
    /// </summary>
    public class GammaITUEBU : GammaBlackCompBase
    {
        #region Constructor
        /// <summary>
        /// Creates a new instance of GammaBase
        /// </summary>
        public GammaITUEBU()
            : base(GammaFormulas.ITU_EBU)
        {
        }
        #endregion

        #region Encode/Linearize/PointGamma Algorithms
        // Cutover points for linearization table
        private const double Encode_CrossOver = 0.018;
        /// <summary>
        /// The decode crossover is the encode crossover pushed through the linear segment (0.018 ×
        /// 4.5 = 0.081), so both directions switch segment at the same point.
        /// </summary>
        private const double Decode_CrossOver = 0.081;

        protected override double DoEncodeGamma(double linearLight)
        {
            // Power segment above the crossover; for example, 0.18 linear gives 0.18^0.45 × 1.099
            // − 0.099 ≈ 0.409.
            if (Math.Abs(linearLight) > Encode_CrossOver)
            {
                if (linearLight < 0)
                {
                    return -(Math.Pow(-linearLight, 0.45) * 1.099 - .099);
                }
                return Math.Pow(linearLight, 0.45) * 1.099 - .099;
            }
            return linearLight * 4.5;
        }

        protected override double DoLinearizeGamma(double stimulusPercent)
        {
            // assumes a full black to white in/out range.
            return Inverse709_OETF(stimulusPercent);
        }

        private static double Inverse709_OETF(double stimulusPercent)
        {
            double linearLight;
            bool preNegative = false;

            if (stimulusPercent < 0)
            {
                stimulusPercent = -stimulusPercent;
                preNegative = true;
            }

            // Inverse of the linear segment: 0.081 / 4.5 = 0.018, which matches the encode
            // crossover.
            if (stimulusPercent <= Decode_CrossOver)
            {
                linearLight = stimulusPercent / 4.5;
            }
            else
            {
                linearLight = Math.Pow((stimulusPercent + .099) / 1.099, 1.0 / 0.45);
            }

            if (preNegative)
            {
                return -linearLight;
            }
            return linearLight;
        }

        protected override double DoPointGamma(double linearLight, double stimulusPercent, double minY, double maxY)
        {
            double result;
            if (linearLight > Encode_CrossOver)
            {
                double alpha = 0.099;
                double numerator = Math.Log10(linearLight);
                double denominator = Math.Log10(((stimulusPercent + alpha) / (1 + alpha)));
                // A NaN from the log of a non-positive value becomes 0 in the numerator or
                // denominator, so only 0/0 stays NaN for the check below.
                result = (double.IsNaN(numerator) ? 0 : numerator) / (double.IsNaN(denominator) ? 0 : denominator);
            }
            else
            {
                // Near black no power law holds, so the ratio of linearized to given light is
                // scaled by the nominal exponent 1/0.45.
                result = (EOTF(stimulusPercent, minY, maxY) / linearLight) * (1.0 / 0.45);

            }
            if (double.IsNaN(result))
            {
                return 0;
            }
            return result;
        }

        protected override double DoLinearizePointGamma(double stimulusPercent, double pointGamma, double minY, double maxY)
        {
            // Inverts the log ratio of DoPointGamma: the result is ((V + 0.099) /
            // 1.099)^pointGamma, computed through a base-10 log and power.
            double alpha = 0.099;
            double powerAdjusted = Math.Log10((stimulusPercent + alpha) / (1 + alpha)) * pointGamma;
            return Math.Pow(10, powerAdjusted);
        }
        #endregion

        /// <summary>
        /// Reports that this formula treats black as zero luminance rather than using the measured
        /// minimum.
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
