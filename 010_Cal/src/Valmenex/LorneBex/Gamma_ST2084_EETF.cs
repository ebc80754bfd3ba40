/*
 * Implements a PQ EOTF that compresses signal above a knee so that content up to the metadata peak
 * fits the display's maxY. It then lifts black toward minY, decodes through Gamma_ST2084, and
 * divides by maxY clamped to [minY/maxY, 1]. OETF and the nit conversions delegate unchanged to
 * Gamma_ST2084. MetaDataMax exposes the metadata peak in nits but stores it as a PQ signal.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace Valmenex.LorneBex
{
    public class Gamma_ST2084_EETF : IGammaFormula, INotifyPropertyChanged, IFixedLuminanceEOTF
    {
        /// <summary>
        /// ST.2084 specific constants
        /// </summary>
        private const Double m1 = 1305.0 / 8192;
        private const Double m2 = 2523.0 / 32;
        private const Double c1 = 3424 / 4096.0;
        private const Double c2 = 2413 / 128.0;
        private const Double c3 = 2392 / 128.0;

        public const double ReferenceMaxY = 10000;

        public GammaFormulas GammaFormulaType => GammaFormulas.ST_2084_HDR_EETF;

        /// <summary>
        /// Metadata peak stored as a PQ signal, not in nits, and read by EOTF as the top of the
        /// roll-off.
        /// </summary>
        private double _MetaDataMaxPQ = 0.90257;

        public double OETF(double linearLight, double minY, double maxY)
        {
            var nits = linearLight * maxY;
            return Gamma_ST2084.NitsToPQPerc(nits);
        }

        public double NitsToSignalPerc(double nits)
        {
            return Gamma_ST2084.NitsToPQPerc(nits);
        }

        public double SignalPercToNits(double stim)
        {
            return Gamma_ST2084.PQPercToNits(stim);
        }

        public double EOTF(double stimulusPercent, double minY, double maxY)
        {
            // EETF
            var maxPQ = NitsToSignalPerc(maxY);
            var minPQ = NitsToSignalPerc(minY);
            // Knee of the roll-off in signal units. With maxPQ 0.75 and the metadata peak at
            // signal 1, KS = 1.5 × 0.75 − 0.5 = 0.625. Each step the metadata peak falls below 1
            // lowers KS by the same amount.
            var KS = 1.5 * maxPQ - 0.5;
            KS = KS - (1.0 - _MetaDataMaxPQ);

            var newStim = 0.0;
            // Signal at or above the metadata peak is held at the display peak, where the roll-off
            // ends; below the knee it passes unchanged.
            if (stimulusPercent >= _MetaDataMaxPQ)
            {
                newStim = maxPQ;
            }
            else if (stimulusPercent < KS)
            {
                // This branch runs only when KS ≤ stimulus < metadata peak, so the roll-off's t
                // lies in [0, 1).
                newStim = stimulusPercent;
            }
            else
            {
                newStim = RollOff(stimulusPercent, maxPQ, KS, _MetaDataMaxPQ);
            }

            // The lift adds minPQ at signal 0 and shrinks as (1 − signal)^4, fading to nothing at
            // signal 1.
            var nits = Gamma_ST2084.PQPercToNits(newStim + minPQ * Math.Pow(1 - newStim, 4));
            var res = nits / maxY;
            if (res > 1)
            {
                res = 1;
            }
            else if (res < (minY/maxY))
            {
                res = minY / maxY;
            }
            return res;
        }

        /// <summary>
        /// Cubic Hermite segment from (KS, KS) to (metadata peak, maxLum). At t = 0 it returns KS
        /// with slope 1, joining the unchanged range below the knee. At t = 1 it returns maxLum
        /// with slope 0, matching the held value above the peak.
        /// </summary>
        private static double RollOff(double stim, double maxLum, double KS, double metaDataMax)
        {
            var t = _T(stim, KS, metaDataMax);

            var p1 = (2 * Math.Pow(t, 3) - 3 * Math.Pow(t, 2) + 1) * (KS);
            var p2 = (Math.Pow(t, 3) - 2 * Math.Pow(t, 2) + t) * (metaDataMax - KS);
            var p3 = (-2 * Math.Pow(t, 3) + 3 * Math.Pow(t, 2)) * (maxLum);

            return p1 + p2 + p3;
        }

        /// <summary>
        /// Linear map of the signal onto t, with the knee at 0 and the metadata peak at 1.
        /// </summary>
        private static Double _T(double A, double KS, double metaDataMax)
        {
            return (A - KS) / (metaDataMax - KS);
        }

        public double GetReferenceY_FromPeakY(double stimulusPercent, double stimulusY, double minY)
        {
            // Returns the fixed 10000-nit reference whatever the arguments are.
            return ReferenceMaxY;
        }

        public double PointGamma(double linearLight, double stimulusPercent, double minY, double maxY)
        {
            // Ratio of the mapped EOTF output to linearLight, undone by LinearizePointGamma.
            return EOTF(stimulusPercent, minY, maxY) / linearLight;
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

        /// <summary>
        /// Set or get the value for MaxCLL in nits. Only change this if you are sure that is the correct
        /// value.
        /// </summary>
        public double MetaDataMax
        {
            get
            {
                return Gamma_ST2084.PQPercToNits(_MetaDataMaxPQ);
            }
            set
            {
                // Negative nits encode to a negative signal and clamp to 0. Values above 10000
                // nits encode above 1 and clamp to 1.
                _MetaDataMaxPQ = Math.Max(0, Math.Min(Gamma_ST2084.NitsToPQPerc(value), 1));
            }
        }
    }
}
