/*
 * Implements a pure power-law gamma with an adjustable exponent, 2.2 by default, inside the
 * black-compensation wrappers of GammaBlackCompBase. Negative values are mirrored through zero.
 * Changing the exponent raises PropertyChanged for observers. Gamma_SlidingPower reuses all of the
 * math and differs only in reporting that the measured black is used.
 */
using System;

namespace Cal.CalIO
{
    public class GammaPower : GammaBlackCompBase, IGammaExponent
    {
        #region Constructor
        /// <summary>
        /// Creates a new instance of GammaPower with a default exponent 2.2
        /// </summary>
        public GammaPower()
            : base(GammaFormulas.PowerFunction)
        {

        }

        /// <summary>
        /// Lets subclasses such as Gamma_SlidingPower reuse the power math under a different
        /// formula type.
        /// </summary>
        protected GammaPower(GammaFormulas formula)
            : base(formula)
        {
        }
        #endregion

        #region Implemented Interfaces
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets/Sets the adjustment for the gamma by exponent that will be used by this class on all operations
        /// </summary>
        public double Exponent
        {
            get { return _Exponent; }
            set
            {
                // Values that are non-positive, NaN or +infinity are not stored, but the change
                // notification is still raised whenever the new value differs from the current
                // one.
                if (_Exponent != value)
                {
                    if (value > 0 && !Double.IsNaN(value) && !Double.IsPositiveInfinity(value))
                    {
                        _Exponent = value;
                    }
                    OnPropertyChanged("Exponent");
                }
            }
        }
        private double _Exponent = 2.2;
        #endregion

        #region Public Methods
        protected override double DoEncodeGamma(double linearLight)
        {
            // Encoding raises the magnitude to 1/Exponent; with 2.2, 0.18 linear becomes
            // 0.18^(1/2.2) ≈ 0.459.
            double result = Math.Pow(Math.Abs(linearLight), 1.0 / this.Exponent);
            if (linearLight > 0)
            {
                return result;
            }
            // Zero also reaches this line and gives 0 − 0 = 0.
            return 0 - result;
        }

        protected override double DoLinearizeGamma(double stimulusPercent)
        {
            if (stimulusPercent < 0)
            {
                return 0 - Math.Pow(-stimulusPercent, this.Exponent);
            }
            return Math.Pow(stimulusPercent, this.Exponent);
        }

        protected override double DoPointGamma(double linearLight, double stimulusPercent, double minY, double maxY)
        {
            return Formulas.GammaAbsolute(linearLight, stimulusPercent);
        }

        protected override double DoLinearizePointGamma(double stimulusPercent, double pointGamma, double minY, double maxY)
        {
            // Applies the point gamma as a plain exponent to the stimulus, with no handling of the
            // sign.
            return Math.Pow(stimulusPercent, pointGamma);
        }

        #endregion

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

    /// <summary>
    /// A power curve that slides with the measured black: the black-compensated range always
    /// starts at the display's measured minimum luminance.
    /// </summary>
    public class Gamma_SlidingPower : GammaPower
    {
        public Gamma_SlidingPower()
            : base(GammaFormulas.SlidingPower)
        {
        }

        /// <summary>
        /// The only difference from GammaPower: this class reports that the measured black is used.
        /// </summary>
        public override bool? UsesMeasuredBlack
        {
            get
            {
                return true;
            }
        }
    }
}
