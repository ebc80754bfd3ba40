using System.Linq;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Cal.CalIO
{
    /// <summary>
    /// Curve spaced evenly in just-noticeable differences between minY and maxY, using the
    /// conversions in Formulas. The black level is part of the curve itself, so this class does its
    /// own range handling instead of using GammaBlackCompBase.
    /// </summary>
    public class GammaDICOM : IGammaFormula, INotifyPropertyChanged
    {
        #region Implemented Interfaces
        /// <summary>
        /// Responsible for informing all interested observers that a datapoint within the controller has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Constructors
        #endregion
        #region Public Properties
        public GammaFormulas GammaFormulaType
        {
            get
            {
                return GammaFormulas.DICOM;
            }
        }
        #endregion

        #region Public Methods
        public double OETF(double linearLight, double minY, double maxY)
        {
            // Returns 0 when the range is empty or inverted, which also keeps jRange from being
            // zero or negative below.
            if (minY >= maxY)
            {
                return 0;
            }

            double jMin;
            double jMax;
            double jRange;
            GetJND_Vals(minY, maxY, out jMin, out jMax, out jRange);

            // Be able to handle negatives as well. JND formula doesn't do this directly.
            bool preNegative = false;
            // The sign is removed here and put back on the result, mirroring the curve about zero.
            if (linearLight < 0)
            {
                preNegative = true;
                linearLight = -linearLight;
            }

            // Linear light is relative to maxY, so it is turned into absolute luminance before the
            // JND conversion. Luminance minY maps to stimulus 0 and maxY maps to 1.
            double jndStimulus = (Formulas.Y_To_JND(linearLight * maxY) - jMin) / jRange;
            
            if (preNegative)
            {
                return -jndStimulus;
            }

            return jndStimulus;
        }

        public double EOTF(double stimulusPercent, double minY, double maxY)
        {
            return JND_EOTF(stimulusPercent, minY, maxY);
        }

        /// <summary>
        /// Assumes a full In/Out range from 0-1.  
        /// </summary>
        /// <param name="stimulusPercent"></param>
        /// <param name="minY"></param>
        /// <param name="maxY"></param>
        /// <returns></returns>
        private static double JND_EOTF(double stimulusPercent, double minY, double maxY)
        {
            // Only an inverted range is rejected here. When minY equals maxY, jRange is 0 and
            // every stimulus maps to the luminance at jMin.
            if (minY > maxY)
            {
                return 0;
            }

            double jMin;
            double jMax;
            double jRange;
            GetJND_Vals(minY, maxY, out jMin, out jMax, out jRange);

            // Be able to handle negatives as well. JND formula doesn't do this directly.
            bool preNegative = false;
            if (stimulusPercent < 0)
            {
                preNegative = true;
                stimulusPercent = -stimulusPercent;
            }

            // Interpolates linearly in JND space, then divides by maxY so the result is relative
            // to peak luminance.
            double linearLight = Formulas.JND_To_Y(jRange * stimulusPercent + jMin) / maxY;

            if (preNegative)
            {
                return -linearLight;
            }

            return linearLight;
        }

        public double GetReferenceY_FromPeakY(double stimulusPercent, double stimulusY, double minY)
        {
            double jMin;
            double jMax;
            double jRange;
            GetJND_Vals(minY, stimulusY, out jMin, out jMax, out jRange);

            return Formulas.JND_To_Y((1.0 / stimulusPercent) * jRange + jMin);
        }

        /// <summary>
        /// Gets the starting JND value, the max JND value and the JND range based on the provided minY and maxY.
        /// </summary>
        private static void GetJND_Vals(double minY, double maxY, out double jMin, out double jMax, out double jRange)
        {
            jMax = Formulas.Y_To_JND(maxY);
            jMin = Formulas.Y_To_JND(minY);
            jRange = jMax - jMin;
        }

        /// <summary>
        /// Gets the point gamma of the provided stimulus and linear light
        /// </summary>
        /// <param name="linearLight">linear light from (0-1)</param>
        /// <param name="stimulusPercent">stimulus percentage (0-1)</param>
        /// <param name="minY">the minimimum luminance</param>
        /// <param name="maxY">the maximum luminance</param>
        /// <returns>the point type of gamma at the provided values</returns>
        public double PointGamma(double linearLight, double stimulusPercent, double minY, double maxY)
        {
            // This point gamma is a plain ratio: it is 1 when linearLight equals the curve's
            // output at that stimulus.
            return EOTF(stimulusPercent, minY, maxY) / linearLight;
        }

        /// <summary>
        /// Gets the linear light of the provided stimulus and point gamma
        /// </summary>
        /// <param name="stimulusPercent">stimulus percentage (0-1)</param>
        /// <param name="pointGamma">point gamma of stimulus percentage</param>
        /// <param name="minY">minimum luminance</param>
        /// <param name="maxY">maximum luminance</param>
        /// <returns>linear light for the provided values</returns>
        public double LinearizePointGamma(double stimulusPercent, double pointGamma, double minY, double maxY)
        {
            // Divides the curve output by pointGamma, undoing the ratio formed in PointGamma.
            return EOTF(stimulusPercent, minY, maxY) / pointGamma;
        }
        #endregion

        #region Protected Methods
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

        #region Private Methods
        #endregion

        #region IGammaController Properties

        #endregion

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
