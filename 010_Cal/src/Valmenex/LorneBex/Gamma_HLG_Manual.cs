/*
 * Supplies HLG with a manually chosen exponent: GetGamma returns Exponent for any maxY, starting
 * at 1.2.
 */
using System;

namespace Valmenex.LorneBex
{
    public class Gamma_HLG_Manual : Gamma_HLG, IGammaExponent
    {
        public override GammaFormulas GammaFormulaType { get => GammaFormulas.HLG_Manual; }

        private Double _Exponent = 1.2;
        public Double Exponent
        {

            get
            {
                return _Exponent;
            }
            set
            {
                if (_Exponent != value)
                {
					// Zero, negative, NaN and positive-infinite values are rejected, yet the
					// change event still fires, so listeners re-read and see the kept value.
					if (value > 0 && !Double.IsNaN(value) && !Double.IsPositiveInfinity(value))
					{
						_Exponent = value;
					}
                    OnPropertyChanged("Exponent");
                }
            }
        }

        protected override Double GetGamma(double maxY)
        {
            return Exponent;
        }
    }
}
