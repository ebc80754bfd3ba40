/*
 * Implements an HDR tone-mapping curve in the ST 2084 signal domain, with luminance as the only
 * channel. EOTF normalizes the stimulus and the measured black and peak against the mastering
 * range. It passes values below a knee unchanged and bends the rest with a spline toward the
 * measured peak. It then lifts blacks, converts back to nits and divides by maxY. OETF and
 * GetReferenceY_FromPeakY invert EOTF by bisection, one over stimulus and one over peak luminance.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace Cal.CalIO
{
    /// <summary>
    /// This class is for Y and Y' only.
    /// </summary>
    public class Gamma_BT2390_EETF : IGammaFormula, INotifyPropertyChanged, IMasteringReferencedGamma
    {
        public GammaFormulas GammaFormulaType { get { return GammaFormulas.ITU_BT2390_EETF; } }

        /// <summary>
        /// The mastering range defaults to 1000 and 0 nits. These fields are public, so writing
        /// them directly skips the change notification the properties raise.
        /// </summary>
        public double _MasteringMax = 1000;
        public double _MasteringMin;

        public Nullable<bool> UsesMeasuredBlack => true;
        public bool IsLuminancePriority => false;
        public bool IsHDR => true;
        public bool IsRGB_Scalar { get { return false; } }

        public double MasteringMax
        {
            get
            {
                return _MasteringMax;
            }

            set
            {
                if (value != _MasteringMax)
                {
                    _MasteringMax = value;
                    OnPropertyChanged("MasteringMax");
                }
            }
        }

        public double MasteringMin
        {
            get
            {
                return _MasteringMin;
            }

            set
            {
                if (value != _MasteringMin)
                {
                    _MasteringMin = value;
                    OnPropertyChanged("MasteringMin");
                }
            }
        }

        /// <summary>
        /// All working values are fractions of the PQ span between the mastering minimum and
        /// maximum; the result is a ratio to maxY, so 1 means the measured peak.
        /// </summary>
        public double EOTF(double stimulusPercent, double minY, double maxY)
        {
            double Lb = MasteringMin;
            double Lw = MasteringMax;

            double E1 = Gamma_ST2084.NitsToPQPerc(Lb);

            double length = Gamma_ST2084.NitsToPQPerc(Lw) - E1;

            double measuredMin = Gamma_ST2084.NitsToPQPerc(minY);

            double measuredMax = Gamma_ST2084.NitsToPQPerc(maxY);

            // Measured black normalized to the mastering span and floored at 0; it drives the
            // black lift below.
            double Lb_ = Math.Max((measuredMin - E1) / length, 0.0);

            double maxLum = (measuredMax - E1) / length;

            // Knee start: values below it pass through unchanged. For example, a normalized peak
            // of 0.6 gives KS 0.4, and a peak at or above 1 gives KS ≥ 1, so no compression
            // happens.
            double KS = (1.5 * maxLum) - 0.5;

            double L_b = Lb_;

            bool negative = false;

            // The curve is applied to the magnitude, and the sign is restored on the result.
            if (stimulusPercent < 0)
            {
                negative = true;
                stimulusPercent = -stimulusPercent;
            }

            double E1_ = (stimulusPercent - E1) / length;  // Input signal

            if (E1_ > 1)
                E1_ = 1;

            double E2;

            if (E1_ < KS)
            {
                E2 = E1_;
            }
            else
            {
                E2 = P(E1_, KS, maxLum);
            }

            double E3;

            // The black lift adds Lb·(1−E2)^4, which is largest at E2 = 0 and vanishes at E2 = 1.
            if (E2 <= 1)
            {
                E3 = E2 + (L_b * Math.Pow(1 - E2, 4));
            }
            else
            {
                E3 = 1;
            }

            double E4 = Gamma_ST2084.PQPercToNits((E3 * length) + E1);

            if (negative)
                return -E4 / maxY;

            return E4 / maxY;
        }

        /// <summary>
        /// Hermite spline from KS at the knee toward maxLum at the top, with an incoming slope of
        /// 1. Returning early when KS ≥ 1 also keeps T from dividing by 1 − KS ≤ 0.
        /// </summary>
        static double P(double B, double KS, double maxLum)
        {
            if (KS >= 1)
            {
                return B;
            }

            double T_B = T(B, KS);

            var n = ((2 * Math.Pow(T_B, 3) - 3 * Math.Pow(T_B, 2) + 1) * KS);
            var n2 = ((Math.Pow(T_B, 3) - 2 * Math.Pow(T_B, 2) + T_B) * (1 - KS));
            var n3 = ((-2 * Math.Pow(T_B, 3) + 3 * Math.Pow(T_B, 2)) * maxLum);
            return n + n2 + n3;
        }

        static double T(double A, double KS)
        {
            return (A - KS) / (1 - KS);
        }

        /// <summary>
        /// Both point-gamma helpers just divide the EOTF output by the given value; neither guards
        /// a zero divisor.
        /// </summary>
        public double PointGamma(double linearLight, double stimulusPercent, double minY, double maxY)
        {
            return EOTF(stimulusPercent, minY, maxY) / linearLight;
        }

        public double LinearizePointGamma(double stimulusPercent, double pointGamma, double minY, double maxY)
        {
            return EOTF(stimulusPercent, minY, maxY) / pointGamma;
        }

        /// <summary>
        /// Returns 0 for an empty or inverted luminance range. It clamps the target to the curve's
        /// outputs at stimulus 0 and 1 and then bisects the stimulus over 0 to 1.2.
        /// </summary>
        public double OETF(double linearLight, double minY, double maxY)
        {
            const double MaxGamma = 1.2;
            const double MinGamma = 0;

            if (minY >= maxY)
            {
                return 0;
            }

            if (linearLight < EOTF(0, minY, maxY))
            {
                linearLight = EOTF(0, minY, maxY);
            }

            if (linearLight > EOTF(1, minY, maxY))
            {
                linearLight = EOTF(1, minY, maxY);
            }

            bool negative = false;

            if (linearLight < 0)
            {
                negative = true;
                linearLight = -linearLight;
            }

            if (negative)
                return -FindEncodedGammaRecursive(linearLight, MinGamma, MaxGamma, minY, maxY, 0);

            return FindEncodedGammaRecursive(linearLight, MinGamma, MaxGamma, minY, maxY, 0);
        }

        /// <summary>
        /// Bisection assumes EOTF rises with stimulus. It stops when within 1e-7 and throws past
        /// 100 levels.
        /// </summary>
        double FindEncodedGammaRecursive(double linearTarget, double lowBound, double highbound, double minY, double maxY, int stackCount)
        {
            if (stackCount > 100)
            {
                throw new Exception("unbounded recursion");
            }
            double gammaToCheck = ((highbound - lowBound) / 2) + lowBound;

            double linearCheck = EOTF(gammaToCheck, minY, maxY);

            if (Math.Abs(linearCheck - linearTarget) < 0.0000001)
            {
                return gammaToCheck;
            }

            if (linearTarget < linearCheck)
            {
                return FindEncodedGammaRecursive(linearTarget, lowBound, gammaToCheck, minY, maxY, stackCount +1);
            }

            return FindEncodedGammaRecursive(linearTarget, gammaToCheck, highbound, minY, maxY, stackCount + 1);
        }

        /// <summary>
        /// Searches for the peak luminance at which this stimulus produces stimulusY nits. The
        /// search ceiling is 10000 below full stimulus and 30000 at or above it.
        /// </summary>
        public double GetReferenceY_FromPeakY(double stimulusPercent, double stimulusY, double minY)
        {
            if (stimulusPercent < 1)
                return FindMaxY(stimulusPercent, stimulusY, 0, 10000, minY, 0);
            else
                return FindMaxY(stimulusPercent, stimulusY, 0, 30000, minY, 0);
        }
        double FindMaxY(double stim, double stimY, double lowBound, double highbound, double minY, int stackCount)
        {
            if (stackCount > 100)
            {
                throw new Exception("unbounded recursion");
            }
            double gammaToCheck = ((highbound - lowBound) / 2) + lowBound;

            // Multiplying by the candidate peak turns EOTF's ratio back into nits; the search
            // assumes that product grows with the candidate peak.
            double stimYCheck = EOTF(stim, minY, gammaToCheck) * gammaToCheck;

            if (Math.Abs(stimY - stimYCheck) < 0.0000001)
            {
                return gammaToCheck;
            }

            if (stimY < stimYCheck)
            {
                return FindMaxY(stim, stimY, lowBound, gammaToCheck, minY, stackCount + 1);
            }

            return FindMaxY(stim, stimY, gammaToCheck, highbound, minY, stackCount + 1);
        }


        void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
