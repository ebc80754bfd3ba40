using System;
using System.ComponentModel;

namespace Cal.CalIO
{
    /// <summary>
    /// Implements the EPD (or RI2D) gamma
    /// </summary>
    public class GammaEPD2 : IGammaFormula, INotifyPropertyChanged
    {
        // assumes an EPD display with a min of 0.1 and max of 34.9994;
        const double epd_a =   49.848766;
        const double epd_b = -60.928632;
        const double epd_c =    48.145864;
        const double epd_d =   6.226862;
        const double epd_e =   4.060264;
        const double epd_f =   0.1;

        /// <summary>
        /// Luminance limits of the display the polynomial describes. epdRange equals epdMax_fL -
        /// epdMin_fL (34.9994 - 0.1).
        /// </summary>
        public const double epdMin_fL = 0.1;
        public const double epdMax_fL = 34.9994;
        public const double epdRange = 34.8994;

        #region Structs
        #endregion

        #region Implemented Interfaces
        #endregion

        #region Constructors
        #endregion

        #region Public Properties
        public GammaFormulas GammaFormulaType
        {
            get { return GammaFormulas.EPD; }
        }
        #endregion

        #region Public Methods
        public double OETF(double linearLight, double minY, double maxY)
        {
            // minY and maxY are not used, because the fixed polynomial describes a single display.
            // Negative input is mirrored through zero.
            if (linearLight < 0)
            {
                return -DoEncodeEPD(-linearLight);
            }
            else
            {
                return DoEncodeEPD(linearLight);
            }
        }

        /// <summary>
        /// This assumes a full black to white in/out range.  
        /// 
        /// Translations should be done outside of this function.
        /// </summary>
        /// <param name="linearLight"></param>
        /// <returns></returns>
        private static double DoEncodeEPD(double linearLight)
        {
            double maxGamma;
            double maxStim;

            // The bracket's first value becomes the upper stimulus of the search: 1 for linear
            // light up to 1, and 2 above that up to the second limit. Anything beyond the second
            // limit returns 1.
            if (linearLight <= 1)
            {
                maxGamma = 1;
                maxStim = 1;
            }
            else if (linearLight > 1 && linearLight <= 28.329008366762178)
            {
                // generate value
                maxGamma = 2;
                maxStim = 28.329008366762178;
            }
            else
            {
                return 1;
            }

            return FindEncodedGammaRecursive(linearLight, 0, 0, maxGamma, maxStim, 0);
        }

        /// <summary>
        /// This function does a binary recursive search for a matching value.
        /// Inspired by the algoritm at:  http://www.w3resource.com/csharp-exercises/searching-and-sorting-algorithm/searching-and-sorting-algorithm-exercise-8.php
        /// </summary>
        /// <param name="linearTarget">The desired linear light</param>
        /// <param name="minStim">Known stimulus of min.  Generally 0 for first pass</param>
        /// <param name="minStimValue">Known value of the min.  Generally 0 for first pass</param>
        /// <param name="maxStim">Known stimulus of max.  Generally 1 for first pass</param>
        /// <param name="maxStimValue">Known value of the max.  Generally 1 for first pass</param>
        /// <param name="stackCount">A stack safety count.  Can just be 0, or as a hard limit.</param>
        /// <returns></returns>
        private static double FindEncodedGammaRecursive(double linearTarget, double minStim, double minStimValue, double maxStim, double maxStimValue, int stackCount)
        {
            const double accuracy = 0.0000001;

            // Bisection: each call halves the stimulus interval and keeps the half on the target's
            // side. This relies on DoEPD_Calc rising over the interval. The search ends when the
            // output is within 0.0000001 of the target.
            double newStimPivot = (maxStim - minStim) / 2 + minStim;
            double valueAtNewStim = DoEPD_Calc(newStimPivot);

            if (Math.Abs(valueAtNewStim - linearTarget) < accuracy)
            {
                return newStimPivot;
            }

            if (linearTarget < valueAtNewStim)
            {
                return FindEncodedGammaRecursive(linearTarget, minStim, minStimValue, newStimPivot, valueAtNewStim, stackCount + 1);
            }
            else
            {
                return FindEncodedGammaRecursive(linearTarget, newStimPivot, valueAtNewStim, maxStim, maxStimValue, stackCount + 1);
            }
        }

        /// <summary>
        /// Converts a percentage (0-1) encoded stimulus to linear light
        /// through the gamma curve.
        /// </summary>
        /// <param name="stimulusPercent">A percentage (0-1) inclusive stimulus</param>
        /// <returns>Linear light represented by the percentage</returns>
        public double EOTF(double stimulusPercent, double minY, double maxY)
        {
            // Sign is mirrored and the input is not clamped, so stimuli above 1 follow the
            // polynomial past 1.
            if (stimulusPercent < 0)
            {
                return -DoEPD_Calc(-stimulusPercent);
            }
            else
            {
                return DoEPD_Calc(stimulusPercent);
            }
        }

        private static double DoEPD_Calc(double stimulusPercent)
        {
            // Fifth-order polynomial in stimulus. epd_f is added and taken off again, so stimulus
            // 0 gives 0. At stimulus 1 the coefficients sum to 34.8994, equal to epdRange, so the
            // result is 1.
            return (epd_f + epd_e * stimulusPercent - epd_d * Math.Pow(stimulusPercent, 2) + epd_c * Math.Pow(stimulusPercent, 3) + epd_b * Math.Pow(stimulusPercent, 4) + epd_a * Math.Pow(stimulusPercent, 5) - epd_f) / epdRange;
        }

        public double PointGamma(double linearLight, double stimulusPercent, double minY, double maxY)
        {
            // Plain ratio of the curve output to the given linear light.
            return EOTF(stimulusPercent, minY, maxY) / linearLight;
        }

        public double LinearizePointGamma(double stimulusPercent, double pointGamma, double minY, double maxY)
        {
            return EOTF(stimulusPercent, minY, maxY) / pointGamma;
        }
        #endregion

        #region Protected Methods
        #endregion

        #region Private Methods
        #endregion

        #region PropertyChanged Event
        /// <summary>
        /// Responsible for informing all interested observers that a datapoint within the controller has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Event handler for the PropertyChangedEvent
        /// </summary>
        /// <param name="propertyName"></param>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Properties
        #endregion

        public bool? UsesMeasuredBlack
        {
            get
            {
                return true;
            }
        }

        public double GetReferenceY_FromPeakY(double stimulusPercent, double stimulusY, double minY)
        {
            double linearLight = DoEPD_Calc(stimulusPercent);
            // Peak implied by one sample: the measured value divided by the polynomial's relative
            // output. minY is not used, and stimulus 0 divides by zero.
            return stimulusY / linearLight;
        }

        public bool IsLuminancePriority
        {
            get
            {
                return true;
            }
        }

        public bool IsHDR
        {
            get
            {
                return false;
            }
        }

        public bool IsRGB_Scalar
        {
            get
            {
                return false;
            }
        }
    }
}
