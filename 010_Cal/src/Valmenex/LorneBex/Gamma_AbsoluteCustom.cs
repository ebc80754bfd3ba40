/*
 * Maps a stimulus percentage to absolute luminance through an Akima cubic spline fitted to the
 * points of a CustomGammaSpline. EOTF reads the spline forward and divides by maxY. OETF and
 * NitsToSignalPerc read it backward by bisection over stimulus. The constructor works out the
 * stimulus bounds and the luminance floor and peak. Outside those bounds both directions return
 * fixed end values instead of using the spline.
 */
using MathNet.Numerics.Interpolation;
using System;
using System.ComponentModel;
using System.Linq;

namespace Valmenex.LorneBex
{
    public class Gamma_AbsoluteCustom : IGammaFormula, INotifyPropertyChanged, IFixedLuminanceEOTF
    {
        /// <summary>
        /// Stimulus bounds set by the constructor. At or beyond them, OETF and EOTF return the end
        /// values directly, and they also bracket the bisection search.
        /// </summary>
        double minStim = Double.NaN;
        double maxStim = Double.NaN;
        /// <summary>
        /// Luminance of the first point (floor) and the last point (peak), used as the curve's
        /// range in nits.
        /// </summary>
        double localMaxY, localMinY;

        MathNet.Numerics.Interpolation.IInterpolation YSpline;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The scan stops at the first point whose Yn reaches the last point's Yn, so minStim is
        /// the last stimulus before that whose Yn is at or below the first point's. Example with
        /// points (0, 0.05), (10, 0.05), (50, 100), (100, 1000): minStim becomes 0 and then 10, and
        /// maxStim is 100.
        /// </summary>
        public Gamma_AbsoluteCustom(CustomGammaSpline gammaSpline)
        {
            localMaxY = gammaSpline.GammaPoints.Last().Yn;
            localMinY = gammaSpline.GammaPoints.First().Yn;

            foreach (var g in gammaSpline.GammaPoints)
            {
                if (g.Yn <= localMinY)
                {
                    minStim = g.StimulusPercentage;
                }
                if (g.Yn >= localMaxY && Double.IsNaN(maxStim))
                {
                    maxStim = g.StimulusPercentage;
                    break;
                }
            }

            var X = gammaSpline.GammaPoints.Select(p => p.StimulusPercentage).ToList();
            var Y = gammaSpline.GammaPoints.Select(p => p.Yn).ToList();

            // Stimulus values are the X axis and luminance in nits the Y axis, so
            // Interpolate(stimulus) returns nits.
            YSpline = MathNet.Numerics.Interpolation.CubicSpline.InterpolateAkima(X, Y);
        }

        public GammaFormulas GammaFormulaType { get => GammaFormulas.CustomGamma; }
        public bool IsHDR => true;
        public bool IsLuminancePriority => true;
        public bool? UsesMeasuredBlack => false;

        /// <summary>
        /// Relative light is scaled to nits by maxY: 0.5 with maxY 1000 gives 500 nits. Targets at
        /// or past the curve's ends snap to the bound stimulus without searching.
        /// </summary>
        public double OETF(double linearLight, double minY, double maxY)
        {
            var nitsTarget = linearLight * maxY;
            if (nitsTarget >= localMaxY)
            {
                return maxStim;
            }
            if (nitsTarget <= localMinY)
            {
                return minStim;
            }
            return NitsToSignalPerc(nitsTarget);
        }
        /// <summary>
        /// Bisection on the spline: it tests the midpoint, keeps the lower half when the target is
        /// below the spline value, and otherwise keeps the upper half. It stops when the value is
        /// within 1e-7 of the target or once the depth counter passes 500. The halving only
        /// converges if the spline rises across the starting interval.
        /// </summary>
        private double FindEncodedGammaRecursive(double linearTarget, double minStim, double minStimValue, double maxStim, double maxStimValue, int stackCount)
        {
            var m = (maxStim - minStim) / 2 + minStim;
            var test = YSpline.Interpolate(m);
            if (Math.Abs(test - linearTarget) < 0.0000001)
            {
                return m;
            }
            if (stackCount > 500)
            {
                return m;
            }
            if (linearTarget < test)
            {
                return FindEncodedGammaRecursive(linearTarget, minStim, minStimValue, m, test, stackCount + 1);
            }
            return FindEncodedGammaRecursive(linearTarget, m, test, maxStim, maxStimValue, stackCount + 1);
        }
        /// <summary>
        /// Returns the spline's peak luminance whatever the arguments are.
        /// </summary>
        public double GetReferenceY_FromPeakY(double stimulusPercent, double stimulusY, double minY)
        {
            return localMaxY;
        }

        /// <summary>
        /// Stimulus outside [minStim, maxStim] gives the end luminances. The result is nits divided
        /// by maxY and is not clamped to 1.
        /// </summary>
        public double EOTF(double stimulusPercent, double minY, double maxY)
        {
            if (stimulusPercent >= maxStim)
            {
                return localMaxY / maxY;
            }
            if (stimulusPercent <= minStim)
            {
                return localMinY / maxY;
            }
            return YSpline.Interpolate(stimulusPercent) / maxY;
        }

        /// <summary>
        /// Inverse of PointGamma: stimulus 0.5 with gamma 2 gives 0.25.
        /// </summary>
        public double LinearizePointGamma(double stimulusPercent, double pointGamma, double minY, double maxY)
        {
            return Math.Pow(stimulusPercent, pointGamma);
        }

        /// <summary>
        /// Gamma as the ratio of logarithms: linear light 0.25 at stimulus 0.5 gives 2.
        /// </summary>
        public double PointGamma(double linearLight, double stimulusPercent, double minY, double maxY)
        {
            return Math.Log(linearLight) / Math.Log(stimulusPercent);
        }

        public double NitsToSignalPerc(double nits)
        {
            return FindEncodedGammaRecursive(nits, minStim, localMinY, maxStim, localMaxY, 0);
        }

        /// <summary>
        /// A negative stimulus is read at its absolute value, and the result stays positive.
        /// </summary>
        public double SignalPercToNits(double stim)
        {
            if (stim < 0)
            {
                return YSpline.Interpolate(-stim);
            }
            return YSpline.Interpolate(stim);
        }
        public bool IsRGB_Scalar => false;
    }
}
