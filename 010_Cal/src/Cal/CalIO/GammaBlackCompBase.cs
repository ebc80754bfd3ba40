using MathNet.Numerics.LinearAlgebra;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace Cal.CalIO
{
    /// <summary>
    /// Base for curves that work on a full 0-1 light range. Black compensation is handled here: the
    /// public calls map between the display's range, where 0 stands for minY/maxY, and the full
    /// range before or after the curve-specific Do* method.
    /// </summary>
    public abstract class GammaBlackCompBase : INotifyPropertyChanged, IGammaFormula
    {
        #region Constructor

        /// <summary>
        /// Creates a new instance of GammaBase
        /// </summary>
        /// <param name="formula">The formula of the derived object</param>
        public GammaBlackCompBase(GammaFormulas formula)
        {
            GammaFormulaType = formula;
        }
        #endregion

        #region Public Properties

        // The formula used by this Gamma controller
        public GammaFormulas GammaFormulaType { get; private set; }

        public virtual bool IsHDR
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsRGB_Scalar
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region Encoding/Linearizing/PointGamma
        
        /// <summary>
        /// Converts linear light back to a percentage (0-1) stimulus with gamma encoding
        /// </summary>
        /// <param name="linearLight">A ratio of linear light, typically relative to maximum luminance</param>
        /// <returns>A percentage (0-1) encoded stimulus</returns>
        public double OETF(double linearLight, double minY, double maxY)
        {
            // Black compensation is undone on the linear side before encoding, so the curve always
            // sees full-range light. With minY 0.5 and maxY 100, linear light 0.5025 becomes 0.5
            // before DoEncodeGamma runs.
            double full = BlackCompensationRangeLinearLightToFullRange(linearLight, minY, maxY);
            return DoEncodeGamma(full);
        }

        /// <summary>
        /// Converts a percentage (0-1) encoded stimulus to linear light
        /// through the gamma curve.
        /// </summary>
        /// <param name="stimulusPercent">A percentage (0-1) inclusive stimulus</param>
        /// <returns>Linear light represented by the percentage</returns>
        public double EOTF(double stimulusPercent, double minY, double maxY)
        {
            // This is the reverse order of OETF. The curve runs on the full range, and only its
            // linear result is lifted, so stimulus 0 gives minY/maxY instead of zero.
            double fullRangeLinearLight = DoLinearizeGamma(stimulusPercent);
            return FullRangeLinearLightToBlackCompensationRange(fullRangeLinearLight, minY, maxY);
        }

        /// <summary>
        /// Provided a sample with a known stimulus and luminance, solve for the full on reference luminance.
        /// </summary>
        /// <param name="stimulusPercent">The stimulus of the sample.</param>
        /// <param name="stimulusY">The luminance of the sammple.</param>
        /// <param name="minY">The known minimum luminance to be used.</param>
        public double GetReferenceY_FromPeakY(double stimulusPercent, double stimulusY, double minY)
        {
            // Solves Y = peak * L + minY * (1 - L), the same model as
            // FullRangeLinearLightToBlackCompensationRange expressed in absolute units. Example: L
            // 0.5, minY 0.2 and Y 50.1 give (50.1 - 0.1) / 0.5 = 100. A stimulus whose linear
            // light is 0 divides by zero.
            double linearLight = DoLinearizeGamma(stimulusPercent);
            double minBase = linearLight * minY;
            double minAdjust = minY - minBase;
            return ((stimulusY - minAdjust) / linearLight);
        }

        /// <summary>
        /// Gets the point gamma of the provided stimulus and linear light.
        /// </summary>
        /// <param name="linearLight">linear light from (0-1)</param>
        /// <param name="stimulusPercent">stimulus percentage (0-1)</param>
        /// <param name="minY">the minimimum luminance</param>
        /// <param name="maxY">the maximum luminance</param>
        /// <returns>the point type of gamma at the provided values</returns>
        public double PointGamma(double linearLight, double stimulusPercent, double minY, double maxY)
        {
            // The subclass point gamma sees full-range linear light, so the black offset does not
            // skew the exponent. minY and maxY are passed through unchanged.
            double full = BlackCompensationRangeLinearLightToFullRange(linearLight, minY, maxY);
            return DoPointGamma(full, stimulusPercent, minY, maxY);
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
            // The subclass result is full range and is lifted into the black-compensated range
            // here, matching EOTF.
            return FullRangeLinearLightToBlackCompensationRange(DoLinearizePointGamma(stimulusPercent, pointGamma, minY, maxY), minY, maxY);
        }
        #endregion

        #region Abstract Properties
        /// <summary>
        /// True when the math knows of the actual minimum luminance for the display being processed or false when it treats the display as if it has 0 luminance as a minimum.
        /// </summary>
        public abstract bool? UsesMeasuredBlack { get; }

        /// <summary>
        /// True when the formula assumes the provided maximum luminance is an acheivable luminance at full field or false when treats the provided maximum luminance as approximate.
        /// </summary>
        public abstract bool IsLuminancePriority { get; }
        #endregion

        #region Primary Function Control
        /// <summary>
        /// Defines the encode function
        /// </summary>
        /// <param name="linearLight">linear light ratio (0-1)</param>
        /// <returns>encoded gamma ratio (0-1)</returns>
        protected abstract double DoEncodeGamma(double linearLight);

        /// <summary>
        /// Defines the Linearize function
        /// </summary>
        /// <param name="stimulusPercent">Stimulus percentage (0-1)</param>
        /// <returns>Linear light encoded by the stimulus percetnage (0-1)</returns>
        protected abstract double DoLinearizeGamma(double stimulusPercent);

        /// <summary>
        /// Defines the PointGamma fucntion
        /// </summary>
        /// <param name="linearLight">linear light (0-1)</param>
        /// <param name="stimulusPercent">stimulus percentage (0-1)</param>
        /// <param name="minY">minimum luminance</param>
        /// <param name="maxY">maximum luminance</param>
        /// <returns>the point gamma value</returns>
        protected abstract double DoPointGamma(double linearLight, double stimulusPercent, double minY, double maxY);

        /// <summary>
        /// Defines the Linearize by Point Gamma function
        /// </summary>
        /// <param name="stimulusPercent">stimulus percentage (0-1)</param>
        /// <param name="pointGamma">point gamma</param>
        /// <param name="minY">minimum luminance</param>
        /// <param name="maxY">maximum luminance</param>
        /// <returns>linear light</returns>
        protected abstract double DoLinearizePointGamma(double stimulusPercent, double pointGamma, double minY, double maxY);
        #endregion

        #region Protected Methods
        /// <summary>
        /// Normalizes a (0-1) linear light relative to minimum black that does not go down to zero luminance
        /// represented by a display that allows zero luminance.
        /// </summary>
        /// <param name="fullRangeLinearLight">a linear light ratio</param>
        /// <param name="minY">known minimum luminance</param>
        /// <param name="maxY">known maximum luminance</param>
        /// <returns>A (0-1) normalized ratio for displays that do not allow zero luminance</returns>
        protected static double FullRangeLinearLightToBlackCompensationRange(double fullRangeLinearLight, double minY, double maxY)
        {
            // Requires maxY to be non-zero. Example: minY 0.5 and maxY 100 give an offset of 0.005
            // and a scale of 0.995, so full-range 0.5 becomes 0.5025. With minY 0 the value passes
            // through unchanged.
            double lowReferenceOfFullRange = minY / maxY;
            double scaling = 1 - lowReferenceOfFullRange;
            return fullRangeLinearLight * scaling + lowReferenceOfFullRange;
        }

        /// <summary>
        /// Performs the reverse of FullRangeLinearLightToBlackCompensationRange
        /// 
        /// This is basically an inverse of the Encode for a luminance space (Display that allows 0-1 luminance)
        /// to a non-expected luminance space.
        /// </summary>
        /// <param name="blackCompRangeLinearLight">a linear light ratio</param>
        /// <param name="minY">known miniumum luminance</param>
        /// <param name="maxY">known maximum luminance</param>
        /// <returns>A scaled value that assumed minY was 0</returns>
        protected double BlackCompensationRangeLinearLightToFullRange(double blackCompRangeLinearLight, double minY, double maxY)
        {
            // Exact inverse of FullRangeLinearLightToBlackCompensationRange. When minY equals maxY
            // the scale is 0 and the division yields infinity or NaN. Inputs below minY/maxY come
            // out negative.
            double lowReferenceOfFullRange = minY / maxY;
            double scaling = 1 - lowReferenceOfFullRange;
            return (blackCompRangeLinearLight - lowReferenceOfFullRange) / scaling;
        }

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

        #region PropertyChanged Event
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
