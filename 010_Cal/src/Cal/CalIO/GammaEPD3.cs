using static System.Math;

namespace Cal.CalIO
{
    public class GammaEPD3 : IGammaFormula, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The curve starts slightly below zero stimulus, so black does not sit at the polynomial's
        /// own value at zero.
        /// </summary>
        const double epd3MinStim = -0.025;
        const double epd3MinY = -0.01235346704724613;

        public bool? UsesMeasuredBlack { get { return true; } }

        public GammaFormulas GammaFormulaType { get { return GammaFormulas.EPD3; } }


        /// <summary>
        /// Maps linear light (0 to 1 of maxY) onto a stimulus scale where minY encodes to 0 and
        /// maxY encodes to 1.
        /// </summary>
        public double OETF(double linearLight, double minY, double maxY)
        {
            bool negateResult = false;
            // epd3 doesn't make sense with -luminance
            // so we have a -luminance system
            if (linearLight < 0)
            {
                negateResult = true;
                linearLight = -linearLight;
            }

            var L0 = Formulas.ftL(minY);
            var Lw = Formulas.ftL(maxY);
            var Ld = Formulas.ftL(linearLight * maxY);

            double nearMax = 1;
            var maxValue = BasicEPD_Calc(nearMax);

            // Doubles the upper search bound until the polynomial reaches the white luminance,
            // which gives the bisection a bracket: 1, 2, 4, and so on.
            while (maxValue < Lw)
            {
                nearMax *= 2;
                maxValue = BasicEPD_Calc(nearMax);
            }

            var L0_encoded = FindEncoded_EPD3_GammaRecursive(L0, epd3MinStim, epd3MinY, nearMax, maxValue, 0);
            var Lw_encoded = FindEncoded_EPD3_GammaRecursive(Lw, epd3MinStim, epd3MinY, nearMax, maxValue, 0);
            var Ld_encoded = FindEncoded_EPD3_GammaRecursive(Ld, epd3MinStim, epd3MinY, nearMax, maxValue, 0);

            // do combination
            double divisor = Lw_encoded - L0_encoded;
            double subResult = Ld_encoded - L0_encoded;
            // Result = (Ld - L0) / (Lw - L0) in the encoded domain. This is undefined when minY
            // equals maxY.
            double result = subResult / divisor;

            if (negateResult)
            {
                // we had a -luminance so we make that positive
                return -result;
            }
            else
            {
                return result;
            }
        }
        public double EOTF(double stimulusPercent, double minY, double maxY)
        {
            if (stimulusPercent < 0)
            {
                // epd3 doesn't make sense with -luminance
                // so we have a -luminance system
                return -LinearizeGammaStatic(-stimulusPercent, minY, maxY);
            }
            else
            {
                return LinearizeGammaStatic(stimulusPercent, minY, maxY);
            }
        }

        static double LinearizeGammaStatic(double stimulusPercent, double minY, double maxY)
        {
            var L0 = Formulas.ftL(minY);
            var Lw = Formulas.ftL(maxY);

            double nearMax = 1;
            var maxValue = BasicEPD_Calc(nearMax);

            while (maxValue < Lw)
            {
                nearMax *= 2;
                maxValue = BasicEPD_Calc(nearMax);
            }

            // this will give us our base (minStim => 0 (Black))
            var L0_encoded = FindEncoded_EPD3_GammaRecursive(L0, epd3MinStim, epd3MinY, nearMax, maxValue, 0);

            var Lw_encoded = FindEncoded_EPD3_GammaRecursive(Lw, epd3MinStim, epd3MinY, nearMax, maxValue, 0);

            // do combination
            var divisor = Lw_encoded - L0_encoded;

            // Spreads the 0 to 1 stimulus range between the encoded black and the encoded white
            // before the polynomial is evaluated.
            var L = stimulusPercent * divisor + L0_encoded;
            
            var basicCalc = BasicEPD_Calc(L);

            var result = basicCalc / Lw;

            return result;
        }

        public double GetReferenceY_FromPeakY(double stimulusPercent, double stimulusY, double minY)
        {
            return GetRef_FromPeak_Static(stimulusPercent, stimulusY, minY);
        }
        static double GetRef_FromPeak_Static(double stimulusPercent, double stimulusY, double minY)
        {
            // get into 1.0 maxY
            var assumedY = Pow(stimulusPercent, 2.4);
            var maxY = stimulusY / assumedY;

            return GetRef(stimulusPercent, stimulusY, minY, maxY);
        }

        static double GetRef(double sampleStim, double sampleY, double actualMinY, double bestGuessMax)
        {
            double gammaPointY = LinearizeGammaStatic(sampleStim, actualMinY, bestGuessMax) * bestGuessMax;
            double error = sampleY - gammaPointY;

            // Moves the guess by half the error until the model Y is within 1e-5 of the sample.
            // Once the guess falls below the curve's lowest value (epd3MinY), the clamp holds the
            // model Y still, so a sample still darker than it stops the search there.
            while (Abs(error) > 0.00001 && (error > 0 || Formulas.ftL(bestGuessMax) >= epd3MinY))
            {
                bestGuessMax += error / 2.0;
                gammaPointY = LinearizeGammaStatic(sampleStim, actualMinY, bestGuessMax) * bestGuessMax;
                error = sampleY - gammaPointY;
            }

            return bestGuessMax;
        }


        /// <summary>
        /// Bisection on the polynomial over [minStim, maxStim], stopping at a 1e-7 tolerance. The
        /// target is clamped to the curve's values at epd3MinStim and at the upper search bound.
        /// </summary>
        static double FindEncoded_EPD3_GammaRecursive(double linearTarget, double minStim, double minStimValue, double maxStim, double maxStimValue, int stackCount)
        {
            // just make sure this value isn't to small
            if (linearTarget < BasicEPD_Calc(epd3MinStim))
            {
                linearTarget = BasicEPD_Calc(epd3MinStim);
            }
            if (linearTarget > maxStimValue)
            {
                linearTarget = maxStimValue;
            }

            double lowHighDiff = (maxStim - minStim) / 2;
            double workingMid = lowHighDiff + minStim;

            var calcWorkingMid = BasicEPD_Calc(workingMid);

            if (Abs(calcWorkingMid - linearTarget) < 0.0000001)
            {
                return workingMid;
            }
            else if (linearTarget < calcWorkingMid)
            {
                // too high recurse from mid to min
                return FindEncoded_EPD3_GammaRecursive(linearTarget, minStim, minStimValue, workingMid, calcWorkingMid, stackCount + 1);
            }
            else
            {
                // too low so recurse from max to mid
                return FindEncoded_EPD3_GammaRecursive(linearTarget, workingMid, calcWorkingMid, maxStim, maxStimValue, stackCount + 1);
            }
        }

        public double PointGamma(double linearLight, double stimulusPercent, double minY, double maxY)
        {
            // this calculates the gamma for the intermediate gamma calculations. 
            return EOTF(stimulusPercent, minY, maxY) / linearLight;
        }
        public double LinearizePointGamma(double stimulusPercent, double pointGamma, double minY, double maxY)
        {
            return EOTF(stimulusPercent, minY, maxY)/ pointGamma;
        }

        /// <summary>
        /// Fifth-order polynomial in stimulus with a 0.2 offset, the forward EPD3 curve.
        /// </summary>
        public static double BasicEPD_Calc(double stim)
        {
            return 8.1206638 * stim - 12.453941 * Pow(stim, 2) + 96.293375 * Pow(stim, 3) - 121.85936 * Pow(stim, 4) + 99.699238 * Pow(stim, 5) + 0.2;
        }


        public bool IsLuminancePriority { get { return true; } }

        void OnPropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        
        public bool IsHDR { get { return false; } }

        public bool IsRGB_Scalar { get { return false; } }

    }
}
