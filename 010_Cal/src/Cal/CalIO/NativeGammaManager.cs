/*
 * Fits a spline that maps a grayscale stimulus fraction to a local gamma exponent, using measured
 * grayscale points, and uses it to convert between stimulus and linear light. Points are
 * registered once; they join the active set while they have references and leave it when they lose
 * them. Each XYZ update of an active point refits the spline under a shared lock, then raises
 * NativeGammaChanged outside the lock. LinearizeGamma prefers an exact measured point, then the
 * spline, then the colorspace's own EOTF. EncodeGamma inverts this by bisection, or hands off to
 * the colorspace when there is no spline. The stimulus and measured lists are the data that
 * cloning copies and serialization returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MathNet.Numerics.Interpolation;

namespace Cal.CalIO
{
    public class NativeGammaManager
    {
        private object SyncLock = new object();
        private IColorspace ParentColorSpace;
        private List<CalculationPoint> grayscalePoints = new List<CalculationPoint>();
        /// <summary>
        /// Points that currently have references. Each member is subscribed to XYZ_Updated exactly
        /// once, because both add and remove check membership first.
        /// </summary>
        private List<CalculationPoint> activeGrayscalePoints = new List<CalculationPoint>();
        /// <summary>
        /// Parallel lists ordered by stimulus: stimVals[i] is a stimulus fraction and
        /// measuredVals[i] is the gamma exponent measured there.
        /// </summary>
        private List<double> measuredVals = new List<double>();
        private List<double> stimVals = new List<double>();
        /// <summary>
        /// Null means there is too little data for a curve. LinearizeGamma and EncodeGamma then
        /// fall back to the colorspace's gamma functions.
        /// </summary>
        private MathNet.Numerics.Interpolation.IInterpolation nativeGammaSpline;
        public event NativeGammaChangedHandler NativeGammaChanged;

        public NativeGammaManager(IColorspace parentColorSpace)
        {
            ParentColorSpace = parentColorSpace;
        }

        /// <summary>
        /// Rebuilds a manager from serialized lists: Akima with five or more points, a natural
        /// cubic with three or four, and no spline below three.
        /// </summary>
        public NativeGammaManager(IColorspace parentColorSpace, List<double> stimVals, List<double> measureVals)
        {
            this.ParentColorSpace = parentColorSpace;
            this.stimVals = new List<double>(stimVals);
            this.measuredVals = new List<double>(measureVals);

            if (stimVals.Count >= 5)
            {
                this.nativeGammaSpline = CubicSpline.InterpolateAkima(stimVals, measureVals);
            }
            else if (stimVals.Count >= 3)
            {
                this.nativeGammaSpline = CubicSpline.InterpolateNatural(stimVals, measureVals);
            }
            else
            {
                this.nativeGammaSpline = null;
            }
        }

        /// <summary>
        /// Adds the grayscale points.
        /// </summary>
        /// <param name="newPoint">The new point.</param>
        public void AddGrayscalePoints(CalculationPoint newPoint)
        {
            // The point's reference-count event is subscribed whether or not it is referenced now.
            // The point only joins the active set once HasReference is true.
            lock (newPoint.SyncLock)
            {
                newPoint.ReferenceCountChanged += newPoint_ReferenceCountChanged;
                if (newPoint.HasReference)
                    AddActivePoint(newPoint);
            }
        }

        /// <summary>
        /// Keeps the active set in step with the point's references. It runs under the point's own
        /// lock, then takes the manager lock inside Add or RemoveActivePoint.
        /// </summary>
        private void newPoint_ReferenceCountChanged(object sender, EventArgs e)
        {
            CalculationPoint referenceCountPoint = sender as CalculationPoint;
            if (referenceCountPoint != null)
            {
                lock (referenceCountPoint.SyncLock)
                {
                    if (referenceCountPoint.HasReference)
                        AddActivePoint(referenceCountPoint);
                    else
                        RemoveActivePoint(referenceCountPoint);
                }
            }
        }
        private void RemoveActivePoint(CalculationPoint updatedPoint)
        {
            lock (SyncLock)
            {
                if (activeGrayscalePoints.Contains(updatedPoint))
                {
                    activeGrayscalePoints.Remove(updatedPoint);
                    updatedPoint.XYZ_Updated -= updatedPoint_XYZ_Updated;
                }
            }
        }

        private void AddActivePoint(CalculationPoint updatedPoint)
        {
            lock (SyncLock)
            {
                if (!activeGrayscalePoints.Contains(updatedPoint))
                {
                    activeGrayscalePoints.Add(updatedPoint);
                    updatedPoint.XYZ_Updated += updatedPoint_XYZ_Updated;
                }
            }
        }

        /// <summary>
        /// Handles an XYZ update of an active point.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        public void updatedPoint_XYZ_Updated(object sender, EventArgs e)
        {
            // The refit takes the manager lock, but the event is raised after releasing it, so
            // handlers run without holding SyncLock.
            double lowestPercentage = 0, highestPercentage = 0;
            lock (SyncLock)
            {
                UpdateGammaSpline(sender as CalculationPoint, out lowestPercentage, out highestPercentage);
            }
            OnNativeGammaChanged(lowestPercentage, highestPercentage);
        }

        /// <summary>
        /// Updates the gamma spline.
        /// </summary>
        /// <param name="newPoint">The new point.</param>
        /// <param name="lowestPercentage">The lowest percentage.</param>
        /// <param name="highestPercentage">The highest percentage.</param>
        private void UpdateGammaSpline(CalculationPoint newPoint, out double lowestPercentage, out double highestPercentage)
        {
            lock (SyncLock)
            {
                // Nothing below changes these values, so every NativeGammaChanged event reports 0
                // and 110.
                lowestPercentage = 0;
                highestPercentage = 110;


                List<CalculationPoint> activePoints = activeGrayscalePoints.Where(p => p.IsSet).ToList();

                // white/black may mess with this
                CalculationPoint whitePoint = activePoints.FirstOrDefault(p => p.IsWhite);

                // The black point is the active point whose index encodes R = G = B = BlackLevel.
                ushort blackLevel = (ushort)ParentColorSpace.CS_Options.BlackLevel;
                ulong blackColorspaceIndex = Colorspace.EncodeRGB_Index(blackLevel, blackLevel, blackLevel);
                CalculationPoint blackPoint = activePoints.FirstOrDefault(p => p.Index == blackColorspaceIndex);

                // White and black points stay in the fit but are not counted in pointCount. With
                // black, white and one gray point, activeCount is 3 and pointCount is 1, so the
                // natural spline is used. With only black and white, pointCount is 0 and the
                // spline becomes null.
                int pointCount = activePoints.Count;
                int activeCount = activePoints.Count;

                if (whitePoint != null)
                    pointCount--;
                if (blackPoint != null)
                    pointCount--;

                // Akima fitting is used only with five or more set active points, counting white
                // and black.
                if (activeCount >= 5)
                {
                    IOrderedEnumerable<CalculationPoint> orderedActive = activePoints.OrderBy(CalculationPoint => CalculationPoint.StimulusPercent);
                    this.measuredVals = orderedActive.Select(CalculationPoint => CalculationPoint.GammaAbsolute).ToList();
                    this.stimVals = orderedActive.Select(CalculationPoint => CalculationPoint.StimulusPercent).ToList();
                    this.nativeGammaSpline = CubicSpline.InterpolateAkima(this.stimVals, this.measuredVals);
                    // If the curve falls below 0.01 at stimulus 0.01, the first measured exponent
                    // is repeated at stimulus 0 and the curve refitted. This holds the low end at
                    // the lowest measured value.
                    if (this.nativeGammaSpline.Interpolate(.01) < .01)
                    {
                        this.measuredVals.Insert(0, this.measuredVals[0]);
                        this.stimVals.Insert(0, 0);
                        this.nativeGammaSpline = CubicSpline.InterpolateAkima(this.stimVals, this.measuredVals);
                        double testVal = this.nativeGammaSpline.Interpolate(.01);
                    }
                }
                else if (pointCount >= 1 && activeCount >= 2)
                {
                    // The same fit with a natural cubic spline, used for two to four points when
                    // at least one is neither white nor black.
                    IOrderedEnumerable<CalculationPoint> orderedActive = activePoints.OrderBy(CalculationPoint => CalculationPoint.StimulusPercent);
                    this.measuredVals = orderedActive.Select(CalculationPoint => CalculationPoint.GammaAbsolute).ToList();
                    this.stimVals = orderedActive.Select(CalculationPoint => CalculationPoint.StimulusPercent).ToList();

                    this.nativeGammaSpline = CubicSpline.InterpolateNatural(this.stimVals, this.measuredVals);
                    if (this.nativeGammaSpline.Interpolate(0.01) < 0.01)
                    {
                        measuredVals.Insert(0, measuredVals[0]);
                        stimVals.Insert(0, 0);
                        nativeGammaSpline = CubicSpline.InterpolateNatural(stimVals, measuredVals);
                        double testVal = nativeGammaSpline.Interpolate(.01);
                    }
                }
                else
                {
                    // not enough points: surround the single point with copies of its value
                    if (pointCount == 1)
                    {
                        // Only one active point is possible here, and it is neither white nor
                        // black. Two copies at a tenth of its distance to 0 and to 1 give a flat
                        // three-point curve. For stimulus 0.5 the points are 0.05, 0.5 and 0.95.
                        double twoStim = activePoints[0].StimulusPercent * 0.1;
                        double threeStim = 1 - (1 - activePoints[0].StimulusPercent) * 0.1;

                        this.measuredVals = new List<double> { activePoints[0].GammaAbsolute, activePoints[0].GammaAbsolute, activePoints[0].GammaAbsolute };
                        this.stimVals = new List<double> { twoStim, activePoints[0].StimulusPercent, threeStim };
                        this.nativeGammaSpline = CubicSpline.InterpolateNatural(this.stimVals, this.measuredVals);
                    }
                    else
                        nativeGammaSpline = null;
                }
            }
        }

        private void OnNativeGammaChanged(double lowestPercent, double highestPercent)
        {
            NativeGammaChangedHandler theEvent = NativeGammaChanged;
            if (theEvent != null)
                theEvent(this, new NativeGammaChangedArg(lowestPercent, highestPercent));
        }

        #region Linear light stuff
        /// <summary>
        /// Linearizes the stimulus into the measured value using the calculated gamma curve.
        /// </summary>
        /// <param name="stim">The stim.</param>
        /// <returns>The linear light value.</returns>
        public double LinearizeGamma(double stim)
        {
            bool used = false;
            double retVal = stim;
            lock (SyncLock)
            {
                // A stimulus within 0.0001 of an active point uses that point's measured Yn
                // directly, and stimulus 0 gives 0. An active point that is not set falls through
                // to the curve.
                CalculationPoint isNative = activeGrayscalePoints.FirstOrDefault(CalculationPoint => Math.Abs(CalculationPoint.StimulusPercent - stim) < .0001);
                if (isNative != null && isNative.IsSet)
                {
                    if (stim != 0)
                        retVal = isNative.Yn;
                    else
                        retVal = 0;

                    used = true;
                }
                // Without a spline, the colorspace's EOTF is applied using its MinY and MaxY.
                if (nativeGammaSpline == null && !used)
                {
                    retVal = ParentColorSpace.CS_Options.GammaController.EOTF(stim,
                        ParentColorSpace.MinY, ParentColorSpace.MaxY);
                    used = true;
                }
                if (nativeGammaSpline != null && !used)
                {
                    // Stimulus 0 maps to the black-to-white ratio MinY / MaxY. Otherwise the
                    // spline gives the exponent at this stimulus: 0.5 with an exponent of 2.2
                    // yields 0.5^2.2 ≈ 0.218.
                    if (stim == 0)
                        retVal = ParentColorSpace.MinY / ParentColorSpace.MaxY;
                    else
                        retVal = Math.Pow(stim, nativeGammaSpline.Interpolate(stim));

                    used = true;
                }
            }
            return (retVal);
        }

        /// <summary>
        /// Encodes the gamma into a step value that would get linearized to the linearLight value.
        /// </summary>
        /// <param name="linearLight">The linear light.</param>
        public double EncodeGamma(double linearLight)
        {
            // The endpoints 0 and 1 are returned as they are, without a lookup.
            if (linearLight == 1)
                return 1.0;
            else if (linearLight == 0)
                return 0.0;
            lock (SyncLock)
            {
                // we need to be able to do a reverse lookup
                if(nativeGammaSpline==null)
                {
                    // Without a spline, the inverse comes from the colorspace itself.
                    return ParentColorSpace.EncodeGamma(linearLight, true, true);
                }
                else
                    return FindEncodedGammaRecursive(linearLight, 0, 0, 1, 1, 0);
            }
        }

        /// <summary>
        /// Finds the encoded gamma recursive.
        /// </summary>
        /// <param name="linearTarget">The linear target.</param>
        /// <param name="minStim">The minimum stim.</param>
        /// <param name="minStimValue">The minimum stim value.</param>
        /// <param name="maxStim">The maximum stim.</param>
        /// <param name="maxStimValue">The maximum stim value.</param>
        /// <param name="stackCount">The stack count.</param>
        /// <returns></returns>
        private double FindEncodedGammaRecursive(double linearTarget, double minStim, double minStimValue, double maxStim, double maxStimValue, int stackCount)
        {
            // Bisection on [0,1]; this assumes LinearizeGamma rises with stimulus. The search
            // stops once the interval can no longer be split, so a target the curve never reaches
            // within 1e-7 returns the closest stimulus found.
            // stackCount and the stored values are only passed along.
            double checkStim = ((maxStim - minStim) / 2.0) + minStim;
            // Stops once the midpoint equals one of the bounds in double precision, which ends the
            // recursion after a finite number of halvings.
            if (checkStim <= minStim || checkStim >= maxStim)
                return checkStim;
            // Each step runs LinearizeGamma, which takes SyncLock again. The caller already holds
            // it, and C# locks are re-entrant for the same thread.
            double checkStimValue = LinearizeGamma(checkStim);

            if (Math.Abs(checkStimValue - linearTarget) < .0000001)
                return checkStim;
            else if (linearTarget < checkStimValue)
                return FindEncodedGammaRecursive(linearTarget, minStim, minStimValue, checkStim, checkStimValue, stackCount + 1);
            else
                return FindEncodedGammaRecursive(linearTarget, checkStim, checkStimValue, maxStim, maxStimValue, stackCount + 1);
        }

        #endregion

        #region Copy and Serialize
        public NativeGammaManager CloneNativeGamma(IColorspace parentColorSpace)
        {
            NativeGammaManager newManager = new NativeGammaManager(parentColorSpace);
            // The spline object is shared rather than refitted. The stimulus and measured lists
            // are copied, so the clone serializes the same curve.
            newManager.nativeGammaSpline = nativeGammaSpline;
            newManager.stimVals = new List<double>(stimVals);
            newManager.measuredVals = new List<double>(measuredVals);
            return newManager;
        }

        /// <summary>
        /// Returns the manager's current list objects, not copies. A later refit assigns new lists,
        /// so a tuple taken earlier keeps the older values.
        /// </summary>
        public Tuple<List<double>, List<double>> GetSerializeGammaSpline()
        {
            return new Tuple<List<double>, List<double>>(stimVals, measuredVals);
        }
        #endregion
    }

    #region Events

    /// <summary>
    /// Carries the stimulus range reported with a NativeGammaChanged event.
    /// </summary>
    public class NativeGammaChangedArg : EventArgs
    {
        public double LowestPercentUpdated { get; private set; }
        public double HighestPercentUpdated { get; private set; }
        public NativeGammaChangedArg(double lowestPercent, double highestPercent)
        {
            LowestPercentUpdated = lowestPercent;
            HighestPercentUpdated = highestPercent;
        }
    }
    #endregion
}
