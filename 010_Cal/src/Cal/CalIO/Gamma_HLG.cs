using System;
using System.ComponentModel;

namespace Cal.CalIO
{
	public class Gamma_HLG : IGammaFormula, INotifyPropertyChanged, IRGB_ScalarGamma
	{
		public virtual GammaFormulas GammaFormulaType
		{
			get
			{
				return GammaFormulas.HLG;
			}
		}

		public bool IsHDR { get { return false; } } // Hybrid Log-Gamma is different from Gamma+PQ, a true HDR format

		public bool IsLuminancePriority { get { return false; } }

		public bool? UsesMeasuredBlack { get { return true; } }

		public bool IsRGB_Scalar { get { return true; } }

		public event PropertyChangedEventHandler PropertyChanged;

		public virtual double EOTF(double stimulusPercent, double minY, double maxY)
		{
			double ret = HLG_EOTF(stimulusPercent, minY, maxY, GetGamma(maxY));
			// Normalises to a fraction of peak, so maxY must be non-zero.
			ret /= maxY;
			return ret;
		}

		// ReSharper disable once InconsistentNaming
	    public static double HLG_EOTF(double stimulusPercent, double minY, double maxY, double gamma)
		{
			double adjustedStimPercent = stimulusPercent;
			bool handlingNegative = false;
			if (adjustedStimPercent < 0)
			{
				handlingNegative = true;
				adjustedStimPercent = -adjustedStimPercent;
			}
			double power = gamma;
			
			double a = Get_a_0to1(minY, maxY);
			double b = Get_b(minY, maxY, gamma);

			// http://www.itu.int/dms_pubrec/itu-r/rec/bt/R-REC-BT.2100-1-201706-S!!PDF-E.pdf pg 11
			double result = a * Math.Pow(HLG_InverseOETF((1 - b) * adjustedStimPercent + b) / 12.0, power);

			// ReSharper disable once InvertIf (Readability) - Yes I do want to return a different variable here.
			if (handlingNegative)
			{
				result = -result;
			}
			return result;
		}

	    protected virtual double GetGamma(double maxY)
		{
			return GetOOTF(maxY); // Use OOTF, Weirdly enough, the Inverse OOTF for Gamma
		}

		private static double GetOOTF(double maxY)
		{
			double gamma = 1.2; // for 1000 nits
			// Gamma stays 1.2 from 400 up to 1000; 1000 to 2000 uses the log10 form (2000 gives
			// about 1.326); outside 400 to 2000 it scales by 1.111 per doubling (4000 gives about
			// 1.481, 200 about 0.94).
			if (maxY < 400 || maxY > 2000)
			{
				gamma = 1.2 * Math.Pow(k, Math.Log(maxY / 1000.0, 2)); // 1.111 ^ log2(maxY/1000)
			}
			else if (maxY > 1000)
			{
				gamma = 1.2 + 0.42 * Math.Log10(maxY / 1000);
			}
			else
			{
				gamma = 1.2;
			}

			return gamma;
		}

		// Instead of passing Luminance to find, SMOOTHLY (important) returns maxLuminance for given a sample point
		public double GetReferenceY_FromPeakY(double stimulusPercent, double stimulusY, double minY)
	    {
		    return GetRef_FromPeak_Static(stimulusPercent, stimulusY, minY);
	    }

		private double GetRef_FromPeak_Static(double stimulusPercent, double stimulusY, double minY)
		{
			double sampleStim = Math.Pow(stimulusPercent, 2.4);
			// Starts from a plain 2.4 power curve, e.g. stimulus 0.5 gives 0.5^2.4 ≈ 0.19, so 100
			// measured suggests a peak near 528. Stimulus must be above zero for this guess to be
			// finite.
			double bestGuessMax = stimulusY / sampleStim; // Basically Gamma Pow 2.4, just in case most of peak luminance comes from the stim, and not the OOTF
            return GetRef(stimulusPercent, stimulusY, minY, bestGuessMax);
		}

		// Basically a loop that gradually tries to figure out the measurement Max Y an HLG measurement would have come from.
		// Doesn't have an optimized final answer, but will continue to try until is pretty close.
		private double GetRef(double sampleStim, double sampleY, double actualMinY, double bestGuessMax)
		{
			double actualY = HLG_EOTF(sampleStim, actualMinY, bestGuessMax, GetGamma(bestGuessMax));
		    double deltaY = sampleY - actualY;
			// Each pass moves the guessed peak by half the remaining luminance error, and the loop
			// ends only once the predicted luminance is within 0.00001 of the measured one.
			while (Math.Abs(deltaY) > 0.00001)
			{
			    bestGuessMax += deltaY / 2.0;
				actualY = HLG_EOTF(sampleStim, actualMinY, bestGuessMax, GetGamma(bestGuessMax));
				deltaY = sampleY - actualY;
			}

			return bestGuessMax;
		}

		public double LinearizePointGamma(double stimulusPercent, double pointGamma, double minY, double maxY)
		{
			return 0;
		}

		public double OETF(double linearLight, double minY, double maxY)
		{
			// Inverse of EOTF: undo the system gamma to scene light, encode it, then take off the black lift.
			double gamma = GetGamma(maxY);
			double b = Get_b(minY, maxY, gamma);
			double sceneLight = Math.Pow(Math.Abs(linearLight) * maxY / Get_a_0to1(minY, maxY), 1.0 / gamma);
			return Math.Sign(linearLight) * (HLG_OETF(sceneLight) - b) / (1 - b);
		}

	    // ReSharper disable once InconsistentNaming
	    const double r = 0.5;
        // ReSharper disable once InconsistentNaming
		const double a = 0.17883277;
        // ReSharper disable once InconsistentNaming
		const double b = 0.28466892;
        // ReSharper disable once InconsistentNaming
		const double c = 0.55991073;
        // ReSharper disable once InconsistentNaming
		const double k = 1.111;

	    private static double HLG_OETF(double linearLight)
        {
	        bool handlingNegative = false;
			// The 12 scaling puts the square-root/log knee at linearLight 1/12, which encodes to
			// 0.5; linearLight 1 encodes to about 1.0.
			double E1 = linearLight * 12.0;
	        if (E1 < 0)
	        {
		        E1 = -E1;
		        handlingNegative = true;
	        }

			double E2;
			if (E1 <= 1)
			{
				E2 = r * Math.Sqrt(E1);
			}
			else
			{
				// Log for some reason has no base. I am guessing Log Base E (Natural Log) because that's the only sensible option really.
				E2 = a * Math.Log(E1 - b) + c;
			}

	        if (handlingNegative) return -E2;
	        return E2;
        }

		public double PointGamma(double linearLight, double stimulusPercent, double minY, double maxY)
		{
			return 0;
		}

		// ReSharper disable once InconsistentNaming
	    private static double HLG_InverseOETF(double stim)
        {
			double adjStim = stim;
			bool handlingNegative = false;
			if (adjStim < 0)
			{
				adjStim = -adjStim;
				handlingNegative = true;
			}

			double linearLight;
			if (adjStim <= r)
			{
				linearLight = Math.Pow(adjStim / r, 2);
			}
			else
			{
				// Returns light on the 0 to 12 scale, e.g. stim 1 gives about 12, which is why
				// callers divide by 12.
				linearLight = Math.Exp((adjStim - c) / a) + b;
			}

			if (handlingNegative) linearLight = -linearLight;
			return linearLight;
		}
        public LinearRGB ScaledCompositeEOTF(StimulusRGB stimRGB, CalGamut gamut, double minY, double maxY, bool includesBlackOffset)
        {
			// Without a black offset b becomes 0 and the stimulus passes through unchanged.
			if (!includesBlackOffset)
			{
				minY = 0;
			}
			double gamma = GetGamma(maxY);
			double b = Get_b(minY, maxY, gamma);
			// Lifts the stimulus so 0 maps to b and 1 stays at 1.
			double preGammaR = (1 - b) * stimRGB.StimulusRed + b;
			double preGammaG = (1 - b) * stimRGB.StimulusGreen + b;
			double preGammaB = (1 - b) * stimRGB.StimulusBlue + b;
			if (preGammaR < 0) preGammaR = 0;
			if (preGammaG < 0) preGammaG = 0;
			if (preGammaB < 0) preGammaB = 0;

			double outY = 0;

			double Rd = HLG_InverseOETF(preGammaR) / 12.0;
			double Gd = HLG_InverseOETF(preGammaG) / 12.0;
			double Bd = HLG_InverseOETF(preGammaB) / 12.0;
			outY += Rd * gamut.Red.Yn;
			outY += Gd * gamut.Green.Yn;
			outY += Bd * gamut.Blue.Yn;
			// With a gamma below 1 the exponent is negative, so zero luminance would blow up;
			// black returns zero directly.
			if (outY != 0)
			{
				// The system gamma is applied to the combined luminance and multiplied into each
				// channel, so the channel ratios are kept.
				double power = gamma - 1;
				double r = Math.Pow(outY, power) * Rd;
				double g = Math.Pow(outY, power) * Gd;
				double b1 = Math.Pow(outY, power) * Bd;

				return new LinearRGB(r, g, b1);
			}
			return new LinearRGB(0, 0, 0);
        }

	    private static double Get_a_0to1(double minY, double maxY)
	    {
		    return (maxY - minY); // Involved boilerplate in ITU-R BT.2100 - y
	    }

	    private static double Get_b(double minY, double maxY, double gamma)
	    {
		    return Math.Sqrt(3 * Math.Pow(minY / maxY, 1 / gamma)); // ITU-R BT.2100 sqrt(3y^(1/gamma))
	    }

		protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
	}
}
