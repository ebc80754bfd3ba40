/*
 * Implements the BT.1886 display curve L = a·(V + b)^γ with γ = 2.4. The values a and b come from
 * the white (maxY) and black (minY) luminances, so V = 0 yields minY and V = 1 yields maxY. EOTF
 * returns the luminance divided by maxY, and OETF multiplies by maxY and runs the formula in
 * reverse. GetReferenceY_FromPeakY iterates to find the white luminance that makes a measured
 * sample fit the curve. The class implements IGammaFormula directly, without the
 * GammaBlackCompBase wrappers, and handles black through a and b.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace Cal.CalIO
{
    /// <summary>
    /// This is a perceptual gamma that allows black luminance to be non zero.
    /// 
    /// It is based off of https://www.itu.int/dms_pubrec/itu-r/rec/bt/R-REC-BT.1886-0-201103-I!!PDF-E.pdf
    /// </summary>
    public class Gamma_ITU1886 : IGammaFormula, INotifyPropertyChanged
    {
        #region Constructor
        public Gamma_ITU1886()
        {
        }
        #endregion

        #region Implemented Interfaces
        #endregion

        #region Public Properties
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual GammaFormulas GammaFormulaType
        {
            get { return GammaFormulas.ITU_BT1886; }
        }
        #endregion

        #region Public Methods
        public double OETF(double linearLight, double minY, double maxY)
        {
            // Converts relative light to absolute luminance, because a and b are expressed in
            // luminance units.
            double Lx = linearLight * maxY;

            double a = Get_a(maxY, minY, y);
            double b = Get_b(maxY, minY, y);

            // reverse fit the linear light adjusted back through 
            double result;
            if (Lx < 0)
            {
                // Mirrors the negative branch of LinearizeGammaStatic: if −L/a = (−(V + b))^γ,
                // then V = −((−L/a)^(1/γ) + b).
                result = -(Math.Pow(-Lx / a, 1.0 / y) + (b));
            }
            else
            {
                // Inverse of L = a·(V + b)^γ, giving V = (L/a)^(1/γ) − b.
                result = Math.Pow(Lx / a, 1.0 / y) - (b);
            }
            
            return result;
        }

        /// <summary>
        /// The exponent γ is shared by every instance method; being protected, it can be changed by
        /// subclasses.
        /// </summary>
        protected double y = 2.4;

        public double EOTF(double stimulusPercent, double minY, double maxY)
        {
            return LinearizeGammaStatic(stimulusPercent, minY, maxY, this.y);
        }

        private static double LinearizeGammaStatic(double stimulusPercent, double minY, double maxY, double y)
        {
            double V = stimulusPercent;
            double Lw = maxY;
            double Lb = minY;

            double a = Get_a(Lw, Lb, y);
            double b = Get_b(Lw, Lb, y);

            // Run the Lx formula backwords
            double result;
            double vPreResult = V + b;
            // The sign comes from V + b, not from V, so stimuli slightly below zero still produce
            // positive light when b > 0.
            if (vPreResult < 0)
            {
                result = -(a * Math.Pow(Math.Max(-vPreResult, 0.0), y));
            }
            else
            {
                result = a * Math.Pow(Math.Max(vPreResult, 0.0), y);
            }
            

            // Dividing by maxY returns relative light; for example, minY 0 and maxY 100 give a =
            // 100 and b = 0, so V = 0.5 yields 100 × 0.5^2.4 ≈ 18.9, returned as 0.189.
            return result/maxY;
        }

        public double GetReferenceY_FromPeakY(double stimulusPercent, double stimulusY, double minY)
        {
            return GetRef_FromPeak_Static(stimulusPercent, stimulusY, minY, this.y);
        }

        private static double GetRef_FromPeak_Static(double stimulusPercent, double stimulusY, double minY, double y)
        {

            // The first guess is a pure 2.4 power with black ignored; for example, stimulus 0.5
            // and a sample of 19 give 19 / 0.189 ≈ 100.
            double linearLight = Math.Pow(stimulusPercent, 2.4);
            double bestGuessMaxY_ref = stimulusY / linearLight;

            return GetRef(stimulusPercent, stimulusY, minY, bestGuessMaxY_ref, y);
        }

        /// <summary>
        /// Uses recursion to try to solve for a black aware max based on a measurement and an assumed minY.  
        /// </summary>
        /// <param name="sampleStim"></param>
        /// <param name="sampleY"></param>
        /// <param name="actualMinY"></param>
        /// <param name="bestGuessMax"></param>
        /// <returns></returns>
        private static double GetRef(double sampleStim, double sampleY, double actualMinY, double bestGuessMax, double y)
        {
            // Predicted absolute luminance of the sample for the current guess at white.
            double testY = LinearizeGammaStatic(sampleStim, actualMinY, bestGuessMax, y) * bestGuessMax;
            double deltaY = sampleY - testY;

            while (Math.Abs(deltaY) > 0.00001)
            {
                // Moves the guess at white by half the luminance error each round until the
                // prediction is within 0.00001 of the sample.
                bestGuessMax = bestGuessMax + deltaY / 2;
                testY = LinearizeGammaStatic(sampleStim, actualMinY, bestGuessMax, y) * bestGuessMax;
                deltaY = sampleY - testY;
            }

            return bestGuessMax;

        }

        public double PointGamma(double linearLight, double stimulusPercent, double minY, double maxY)
        {
            double Lx = linearLight * maxY;
            double Lw = maxY;
            double Lb = minY;
            double a = Get_a(Lw, Lb, y);
            double b = Get_b(Lw, Lb, y);
            double V = stimulusPercent;

            // Point gamma is log(L/a) / log(V + b), the exponent that reproduces the given
            // luminance with these a and b.
            double numerator = Math.Log10(Lx / a);
            double denominator = Math.Log10((V + b));

            double result = (double.IsNaN(numerator) ? 0 : numerator) / (double.IsNaN(denominator) ? 0 : denominator);

            // A NaN result, such as 0/0 after both logs fail, falls back to returning the stimulus
            // itself.
            if (double.IsNaN(result))
            {
                return stimulusPercent;
            }

            return result;
        }

        public double LinearizePointGamma(double stimulusPercent, double pointGamma, double minY, double maxY)
        {
            double Lw = maxY;
            double Lb = minY;
            double a = Get_a(Lw, Lb, y);
            double b = Get_b(Lw, Lb, y);

            // Inverse of PointGamma: computes (V + b)^pointGamma, multiplies by a and divides by
            // maxY to get relative light.
            double powerAdjusted = Math.Log10(stimulusPercent + b) * pointGamma;
            double result = Math.Pow(10, powerAdjusted) * a / maxY;

            if (double.IsNaN(result))
            {
                return stimulusPercent;
            }

            return result;
        }
        #endregion

        #region Private Static Methods
        /// <summary>
        /// a = (Lw^(1/γ) − Lb^(1/γ))^γ, the gain that makes the curve span from Lb to Lw.
        /// </summary>
        internal static double Get_a(double Lw, double Lb, double y)
        {
            return Math.Pow(Math.Pow(Lw, 1.0 / y) - Math.Pow(Lb, 1.0 / y), y);
        }

        /// <summary>
        /// b = Lb^(1/γ) / (Lw^(1/γ) − Lb^(1/γ)), the black lift; it is 0 when Lb is 0.
        /// </summary>
        internal static double Get_b(double Lw, double Lb, double y)
        {
            return Math.Pow(Lb, 1.0 / y) / (Math.Pow(Lw, 1.0 / y) - Math.Pow(Lb, 1.0 / y));
        }
        #endregion

        #region Implemented Interfaces
        /// <summary>
        /// Event handler for the PropertyChangedEvent
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region IGammaController Properties

        #endregion

        /// <summary>
        /// True because minY enters every calculation through a and b.
        /// </summary>
        public bool? UsesMeasuredBlack
        {
            get
            {
                return true;
            }
        }

        public bool IsLuminancePriority
        {
            get
            {
                return false;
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
