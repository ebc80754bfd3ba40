/*
 * Builds a gamma from a user-defined CustomGammaSpline, using the spline's interpolated value as
 * the exponent at each stimulus. The constructor requires the points to rise strictly in both
 * luminance and stimulus; otherwise it falls back to a new default spline. Linearizing evaluates
 * stimulus^exponent(stimulus). Encoding has no closed form, so it bisects stimulus over 0–1 until
 * the linearized value matches. Both run inside the black-compensation wrappers of
 * GammaBlackCompBase.
 */
using System;

namespace Cal.CalIO
{
    public class Gamma_Custom : GammaBlackCompBase
    {
        //one entry per gamma point, ascending order
        CustomGammaSpline GammaSpline;
        public Gamma_Custom(CustomGammaSpline gammaSpline)
            : base(GammaFormulas.CustomGamma)
        {
            var isGood = false;
            if (gammaSpline != null)
            {
                isGood = true;
                GammaSpline = gammaSpline;

                // Starting at double.MinValue lets the first point pass; every later point must be
                // strictly above its predecessor, so duplicate points fail the check.
                double prevYn = double.MinValue, prevStim = double.MinValue;
                foreach (var entry in GammaSpline.GammaPoints)
                {
                    if (entry.Yn <= prevYn || entry.StimulusPercentage <= prevStim)
                    {
                        isGood = false;
                        break;
                    }
                    else
                    {
                        prevYn = entry.Yn;
                        prevStim = entry.StimulusPercentage;
                    }
                }
            }

            //Bad gamma, generate new blank gammas
            if (!isGood)
            {
                GammaSpline = new CustomGammaSpline();
            }
        }

        protected override double DoEncodeGamma(double linearLight)
        {
            // Linear light above 1 saturates at full stimulus, because the search only covers 0–1.
            if (linearLight > 1)
            {
                return 1;
            }

            double retValue;
            if (linearLight < 0)
            {
                retValue = -FindEncodedGammaRecursive(-linearLight, 0, 0, 1, 1, 0);
            }
            else
            {
                retValue = FindEncodedGammaRecursive(linearLight, 0, 0, 1, 1, 0);
            }

            return retValue;
        }

        private double FindEncodedGammaRecursive(double linearTarget, double minStim, double minStimValue, double maxStim, double maxStimValue, int stackCount)
        {
            const double accuracy = 0.0000001;

            // Bisects the current interval; for example, if the spline gave an exponent of 2
            // everywhere, a target of 0.25 matches at the first pivot 0.5 and returns at once.
            double newStimPivot = (maxStim - minStim) / 2 + minStim;
            double valueAtNewStim = DoLinearizeGamma(newStimPivot);

            if (Math.Abs(valueAtNewStim - linearTarget) < accuracy)
            {
                // pretty darn close, lock in this as an answer
                return newStimPivot;
            }

            // Past 500 levels, the current pivot is returned even if it is not within the
            // accuracy.
            if (stackCount > 500)
            {
                return newStimPivot;    // better to return a value than to crash.
            }

            // Relies on DoLinearizeGamma rising with stimulus to choose the half that holds the
            // target.
            if (linearTarget < valueAtNewStim)
            {
                return FindEncodedGammaRecursive(linearTarget, minStim, minStimValue, newStimPivot, valueAtNewStim, stackCount + 1);
            }
            else
            {
                return FindEncodedGammaRecursive(linearTarget, newStimPivot, valueAtNewStim, maxStim, maxStimValue, stackCount + 1);
            }
        }

        protected override double DoLinearizeGamma(double stimulusPercent)
        {
            // The end points are returned exactly, so the spline is never evaluated at 0 or 1.
            if (stimulusPercent == 1)
            {
                return 1;
            }
            else if (stimulusPercent == 0)
            {
                return 0;
            }
            else if (stimulusPercent < 0)
            {
                // Negative stimuli are mirrored: the exponent is interpolated at the magnitude and
                // the sign is restored afterwards.
                return -Math.Pow(-stimulusPercent, GammaSpline.GammaSpline.Interpolate(-stimulusPercent));
            }
            else
            {
                return Math.Pow(stimulusPercent, GammaSpline.GammaSpline.Interpolate(stimulusPercent));
            }
        }

        protected override double DoPointGamma(double linearLight, double stimulusPercent, double minY, double maxY)
        {
            // Point gamma here is the ratio of the linearized stimulus to the given linear light.
            return DoLinearizeGamma(stimulusPercent) / linearLight;
        }

        protected override double DoLinearizePointGamma(double stimulusPercent, double pointGamma, double minY, double maxY)
        {
            return EOTF(stimulusPercent, minY, maxY) / pointGamma;
        }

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
