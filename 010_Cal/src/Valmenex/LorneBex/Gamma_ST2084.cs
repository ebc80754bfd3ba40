/*
 * Converts between absolute luminance in nits and a PQ signal fraction, with 10000 nits as signal
 * 1. OETF scales relative light by maxY and then encodes it. EOTF decodes and divides by maxY,
 * clamped to [minY/maxY, 1]. The static converters are also used by Gamma_ST2084_EETF.
 */
using System;
using System.ComponentModel;

namespace Valmenex.LorneBex
{
    public class Gamma_ST2084 : IGammaFormula, INotifyPropertyChanged, IFixedLuminanceEOTF
    {
        /// <summary>
        /// ST.2084 specific constants
        /// </summary>
        private const Double m1 = 1305.0 / 8192;
        private const Double m2 = 2523.0 / 32;
        private const Double c1 = 3424 / 4096.0;
        private const Double c2 = 2413 / 128.0;
        private const Double c3 = 2392 / 128.0;

        /// <summary>
        /// Luminance mapped to signal 1 by the converters below.
        /// </summary>
        public const double ReferenceMaxY = 10000;

        public GammaFormulas GammaFormulaType { get => GammaFormulas.ST_2084_HDR; }
        public double OETF(double linearLight, double minY, double maxY)
        {
            var nits = linearLight * maxY;
            return NitsToPQPerc(nits);
        }

        public double NitsToSignalPerc(double nits)
        {
            return NitsToPQPerc(nits);
        }
        public double SignalPercToNits(double signal)
        {
            return PQPercToNits(signal);
        }

        /// <summary>
        /// Example: 10000 nits gives nitsPerc 1, so the fraction is (c1 + c2) / (1 + c3) = 19.6875
        /// / 19.6875, and the result is 1. A negative input is encoded at its magnitude and
        /// returned negated.
        /// </summary>
        public static double NitsToPQPerc(double nits)
        {
            var isNeg = false;
            if (nits < 0)
            {
                nits = nits * -1;
                isNeg = true;
            }

            var nitsPerc = nits / ReferenceMaxY;
            var itemValue = c1 + c2 * Math.Pow(nitsPerc, m1);
            var itemBottom = 1 + c3 * Math.Pow(nitsPerc, m1);
            var buffer = (Math.Pow(itemValue / itemBottom, m2));

            if (isNeg)
            {
                return -buffer;
            }
            return buffer;
        }

        /// <summary>
        /// Example: signal 1 with maxY 1000 decodes to 10000 nits, giving a ratio of 10, which is
        /// clamped to 1.
        /// </summary>
        public double EOTF(double stimulusPercent, double minY, double maxY)
        {
            var nits = PQPercToNits(stimulusPercent);
            var res = nits / maxY;
            if (res > 1)
            {
                res = 1;
            }
            else if (res < (minY / maxY))
            {
                res = minY / maxY;
            }
            return res;
        }

        /// <summary>
        /// The Max with zero turns signals whose root lies below c1 into 0 nits. Signal 1 gives (1
        /// − c1) / (c2 − c3) = 1, which is 10000 nits. The sign of a negative input is restored on
        /// the result.
        /// </summary>
        public static double PQPercToNits(double stimulusPercent)
        {
            var isNeg = false;
            if (stimulusPercent < 0)
            {
                stimulusPercent = stimulusPercent * -1;
                isNeg = true;
            }
            var itemValue = (Math.Max((Math.Pow(stimulusPercent, 1 / m2) - c1), 0));
            var itemBottom = (c2 - c3 * (Math.Pow(stimulusPercent, 1 / m2)));
            var buffer = (Math.Pow(itemValue / itemBottom, 1 / m1)) * ReferenceMaxY;

            if (isNeg)
            {
                buffer = -buffer;
            }
            return buffer;
        }


        /// <summary>
        /// Returns the fixed 10000-nit reference whatever the arguments are.
        /// </summary>
        public double GetReferenceY_FromPeakY(double stimulusPercent, double stimulusY, double minY)
        {
            return ReferenceMaxY;
        }

        public double PointGamma(double linearLight, double stimulusPercent, double minY ,double maxY)
        {
            // The result is the ratio of EOTF output to linearLight, and LinearizePointGamma
            // divides by that ratio to recover linearLight.
            return EOTF(stimulusPercent, minY, maxY)/linearLight;
        }

        public double LinearizePointGamma(double stimulusPercent, double pointGamma, double minY, double maxY)
        {
            return EOTF(stimulusPercent, minY, maxY) / pointGamma;
        }

        public bool? UsesMeasuredBlack => true;
        public bool IsLuminancePriority => false;
        public bool IsHDR => true;
        public bool IsRGB_Scalar => false;
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
