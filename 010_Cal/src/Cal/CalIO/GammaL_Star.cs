using MathNet.Numerics.LinearAlgebra;
using System;

namespace Cal.CalIO
{
    /// <summary>
    /// Handles calculations related to L_Star or Lstar or CIEL Gamma.  Note that L^star is the black compensation in the X-XYZ world.
    /// </summary>
    public class GammaL_Star : GammaBlackCompBase
    {
        #region Constructor
        /// <summary>
        /// Creates a new instance of GammaBase
        /// </summary>
        public GammaL_Star() :
            base(GammaFormulas.L_STAR)
        {
        }
        #endregion

        #region Encode/Linearize/PointGamma Algorithms
        protected override double DoEncodeGamma(double linearLight)
        {
            // Should assume a full black to white range

            if (linearLight < 0)
            {
                return -ToLStar(-linearLight);
            }

            return ToLStar(linearLight);
        }

        public static double ToLStar(double linearLight)
        {
            double lStarPercent;
            // 0.008856… is (6/29)^3, the CIE break between the segments; for example, 0.18 gives
            // 0.18^(1/3) × 116 − 16 ≈ 49.5, returned as 0.495.
            if (linearLight > 0.008856451679035631)
            {
                lStarPercent = Math.Pow(linearLight, 1.0 / 3.0) * 116 - 16;
            }
            else
            {
                // 903.296… equals 24389/27, the slope that makes the linear segment meet the
                // cube-root segment at the break.
                lStarPercent = 903.2962962962963 * linearLight;
            }

            return lStarPercent / 100.0;
        }

        protected override double DoLinearizeGamma(double stimulusPercent)
        {
            // Should assume a full black to white in/out range.
            double l = stimulusPercent * 100;

            // The sign test uses the original stimulus, and l is negated, so ToLinearLight always
            // receives a non-negative L.
            if (stimulusPercent < 0)
            {
                return 0 - ToLinearLight(-l);
            }

            return ToLinearLight(l);
        }

        public static double ToLinearLight(double L)
        {
            double linearLight;
            // factors out to 8
            if (L > (24389.0 / 27.0) * (6.0 / 29.0) * (6.0 / 29.0) * (6.0 / 29.0))
            {
                // Inverse of the cube-root segment; L = 49.5 gives ((49.5 + 16) / 116)^3 ≈ 0.18.
                linearLight = Math.Pow((L + 16) / 116, 3);
            }
            else
            {
                linearLight = L / 903.2962962962963;
            }
            return linearLight;
        }

        protected override double DoPointGamma(double linearLight, double stimulusPercent, double minY, double maxY)
        {
            double result;
            if (linearLight > 0.008856451679035631)
            {
                double numerator = Math.Log10(linearLight);
                // The denominator is the cube-root base (L + 16) / 116, so a point exactly on the
                // curve yields log(Y) / log(base) = 3.
                double denominator = Math.Log10(((stimulusPercent * 100 + 16) / 116));
                result = (double.IsNaN(numerator) ? 0 : numerator) / (double.IsNaN(denominator) ? 0 : denominator);
            }
            else
            {
                // Near black the cube law does not hold, so the ratio of linearized to given light
                // is scaled by the nominal exponent 3.
                result = (EOTF(stimulusPercent, minY, maxY) / linearLight) * (3.0);

            }
            if (double.IsNaN(result))
            {
                return 0;
            }
            return result;
        }

        protected override double DoLinearizePointGamma(double stimulusPercent, double pointGamma, double minY, double maxY)
        {
            // Inverse of the log ratio: returns ((L + 16) / 116)^pointGamma, where a pointGamma of
            // 3 reproduces the cube-root segment.
            double powerAdjusted = Math.Log10((stimulusPercent * 100+16)/116) * pointGamma;
            return Math.Pow(10, powerAdjusted);
        }
        #endregion


        /// <summary>
        /// Returns null rather than true or false for measured-black use.
        /// </summary>
        public override bool? UsesMeasuredBlack
        {
            get
            {
                return null;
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
