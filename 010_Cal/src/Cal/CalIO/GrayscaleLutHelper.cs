/*
 * Holds the display's active grayscale LUT as a dictionary from 8-bit level to GrayscaleLUTPoint,
 * together with a 256-bit map of the active levels. SetNewLutPoints builds both from a
 * DatapointSetDescription and swaps them in under a lock, and the mode and virtual, aligned and
 * ramp flags report changes through INotifyPropertyChanged. InteractiveRequirement works out, from
 * the options, the grayscale measurements and the LUT mode, whether measured white and black are
 * used and whether they have already been measured.
 */
using CalAppPlatform;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;

namespace Cal.CalIO
{
    public class GrayscaleLUT : INotifyPropertyChanged
    {
        /// <summary>
        /// Both flags are derived from the display's grayscale control type in UpdateMode.
        /// </summary>
        public Boolean IsLumaOnly { get; private set; }
        public Boolean IsLumaActive { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;
        CalDisplay _Display = null;
        /// <summary>
        /// Guards swapping the LUT dictionary and the bit array as a pair. The getters lock only
        /// while reading the references, so callers then use the returned objects without the lock.
        /// </summary>
        private Object _SyncRoot = new Object();
        /// <summary>
        /// One bit per 8-bit level, 0 to 255.
        /// </summary>
        BitArray _ActiveLUTPoints = new BitArray(256);
        private Boolean _IsVirtual = false;
        private Boolean _IsRampLUT = false;

        Dictionary<int, GrayscaleLUTPoint> currentLut = new Dictionary<int, GrayscaleLUTPoint>();
        Boolean _IsGrayscaleAligned = true;

        /// <summary>
        /// _Display must be assigned first, because UpdateMode and SetNewLutPoints both read it.
        /// </summary>
        internal GrayscaleLUT(CalDisplay display)
        {
            this._Display = display;
            this.UpdateMode();
            this.SetNewLutPoints(display.DataPoints);
        }

        internal Grayscale_ControlType Mode
        {
            get
            {
                return this._Display.Controls.grayscaleControls;
            }
        }

        /// <summary>
        /// Separated_RGB makes luma active but not luma-only, and RGB_AndSeparatedLuma makes it
        /// both. Every other control type clears both flags. Both notifications are raised on each
        /// call, even when nothing changed.
        /// </summary>
        private void UpdateMode()
        {
            Grayscale_ControlType type = this._Display.Controls.grayscaleControls;
            switch (type)
            {
                case Grayscale_ControlType.Separated_RGB: 
                    this.IsLumaOnly = false;
                    this.IsLumaActive = true;
                    break;
                case Grayscale_ControlType.RGB_AndSeparatedLuma: 
                    this.IsLumaOnly = true;
                    this.IsLumaActive = true;
                    break;
                default: 
                    this.IsLumaOnly = false;
                    this.IsLumaActive = false;
                    break;
            }
            this.OnPropertyChanged("IsLumaOnly");
            this.OnPropertyChanged("IsLumaActive");
        }
        
        /// <summary>
        /// Builds the new dictionary outside the lock and then swaps both references at once. A
        /// null description gives an empty LUT and all-false active bits, leaves IsVirtual and
        /// IsGrayscaleAligned as they were, and sets IsRampLUT to true.
        /// </summary>
        internal void SetNewLutPoints(DatapointSetDescription newLutDescription)
        {
            this.UpdateMode();

            var workingLut = new Dictionary<int, GrayscaleLUTPoint>();
            var activePoints = new System.Collections.BitArray(256, false);

            if (newLutDescription != null)
            {
                this.IsVirtual = newLutDescription.Virtual;

                activePoints = newLutDescription.DataPoint_8Bit_BitArray;
                // Dictionary keys are the bit indexes of the set bits, so every key is also marked
                // active in the bit array.
                for (int p = 0; p < newLutDescription.DataPoint_8Bit_BitArray.Count; p++)
                {
                    if (newLutDescription.DataPoint_8Bit_BitArray[p])
                    {
                        ILUT_PointInfo rgbPointInfo = newLutDescription.Get_RGB_Point(p, this._Display.IsVideo);
                        ILUT_PointInfo lumaPointInfo = newLutDescription.Get_Luma_Point(p, this._Display.IsVideo);
                        GrayscaleLUTPoint point = new GrayscaleLUTPoint(this._Display, rgbPointInfo, lumaPointInfo);
                        workingLut.Add(p, point);
                    }
                }
                this.IsGrayscaleAligned = newLutDescription.IsAligned;
            }

            lock (this._SyncRoot)
            {
                this.currentLut = workingLut;
                this._ActiveLUTPoints = activePoints;
            }

            if (newLutDescription != null && newLutDescription.RGB_Points.Length > 0)
            {                
                // A ramp LUT is one whose first and last RGB points have different defaults. If
                // those defaults are equal the LUT counts as flat, and with no RGB points it
                // counts as a ramp.
                this.IsRampLUT = newLutDescription.RGB_Points.First().Default != newLutDescription.RGB_Points.Last().Default;
            }
            else
            {
                this.IsRampLUT = true;
            }
            // The LUT notification is raised only after the new dictionary is in place.
            this.OnPropertyChanged("LUT");
        }

        public Boolean IsVirtual
        {
            get { return this._IsVirtual; }
            private set
            {
                if (value != this._IsVirtual)
                {
                    this._IsVirtual = value;
                    this.OnPropertyChanged("IsVirtual");
                }
            }
        }

        /// <summary>
        /// Applies only to virtual LUTs and returns whether it did. The step is 100 divided by the
        /// number of code steps: 255 for 8-bit full range, 219 for 8-bit video (16 to 235), 876 for
        /// 10-bit video and 1023 for 10-bit full range. For example, 8-bit video gives 100/219 ≈
        /// 0.457. Only points whose RGB info is a LUT_Point_XML are updated.
        /// </summary>
        public bool UpdateStepSize(bool is8bit, bool isVideo)
        {
            if (this.IsVirtual)
            {
                double stepSize = 100.0 / 255.0;
                if (is8bit == true)
                {
                    if (isVideo)
                    {
                        stepSize = 100.0 / 219.0;
                    }
                }
                else if (isVideo)
                {
                    stepSize = 100.0 / 876.0;
                }
                else
                {
                    stepSize = 100.0 / 1023.0;
                }

                foreach (var point in this.LUT.Values)
                {
                    if (point.RGB_Info is LUT_Point_XML)
                    {
                        (point.RGB_Info as LUT_Point_XML).StepSize = stepSize;
                    }
                }

                return true;
            }
            return false;
        }
        
        public Boolean IsGrayscaleAligned
        {
            get { return this._IsGrayscaleAligned; }
            set
            {
                if (value != this._IsGrayscaleAligned)
                {
                    this._IsGrayscaleAligned = value;
                    this.OnPropertyChanged("IsGrayscaleAligned");
                }
            }
        }

        public Boolean IsRampLUT
        {
            get { return this._IsRampLUT; }
            set
            {
                if (value != this._IsRampLUT)
                {
                    this._IsRampLUT = value;
                    this.OnPropertyChanged("IsRampLUT");
                }
            }
        }

        public Dictionary<int, GrayscaleLUTPoint> LUT
        {
            get
            {
                lock (this._SyncRoot)
                { 
                    return this.currentLut;
                }
            }            
        }

        public BitArray ActiveLUTPoints
        {
            get
            {
                lock (this._SyncRoot)
                {
                    return this._ActiveLUTPoints;
                }
            }
        }

        /// <summary>
        /// Returns the point with the smallest level above the given point's level. With keys 0,
        /// 64, 128 and 255, a point at 64 gives 128. It returns null for the highest point or for a
        /// point not in the LUT. Each LUT access takes the lock separately.
        /// </summary>
        public GrayscaleLUTPoint GetNextHigherPoint(GrayscaleLUTPoint value)
        {
            if (this.LUT.Values.Contains(value))
            {
                var nextPos = from keyVal in this.LUT.Keys
                              where keyVal > value.BitLevel
                              select keyVal;

                var validNextPos = nextPos.Count();
                if (validNextPos > 0)
                {
                    int nextPoint = nextPos.Min();
                    return this.LUT[nextPoint];
                }
            }
            return null;
        }

        private void OnPropertyChanged(String propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        
        /// <summary>
        /// Raises change notifications for the four values of every point, so bound views refresh
        /// after a bulk write.
        /// </summary>
        public void NotifyFullLUT_Update()
        {
            foreach (var point in this.LUT.Values)
            {
                point.OnPropertyChanged("Red");
                point.OnPropertyChanged("Green");
                point.OnPropertyChanged("Blue");
                point.OnPropertyChanged("Luma");
            }
        }
    }

    public static class InteractiveRequirement
    {
        /// <summary>
        /// A null context or null data gives false for all four outputs. Otherwise the used flags
        /// come from the options, and the set flags come from IsSet on the measurement at the 100%
        /// and 0% pattern indexes, with a missing measurement counting as not set.
        /// </summary>
        public static void CheckState(CalContext context, out Boolean WhiteUsed, out Boolean BlackUsed, out Boolean WhiteSet, out Boolean BlackSet)
        {
            if (context == null)
            {
                WhiteUsed = false;
                BlackUsed = false;
                WhiteSet = false;
                BlackSet = false;
                return;
            }

            if (context.Data == null)
            {
                WhiteUsed = false;
                BlackUsed = false;
                WhiteSet = false;
                BlackSet = false;
                return;
            }

            InteractiveRequirement.CheckState(context.Options, out WhiteUsed, out BlackUsed);

            int maxBit = Utility.GetBitFromPercent(100, context.Options.Is8Bit, context.Options.IsVideoLevels);
            int minBit = Utility.GetBitFromPercent(0, context.Options.Is8Bit, context.Options.IsVideoLevels);

            MeasureDataPoint maxMeasure = context.Data.GrayScaleData.Measurements.GetByPatternIndex(maxBit);
            MeasureDataPoint minMeasure = context.Data.GrayScaleData.Measurements.GetByPatternIndex(minBit);

            if (maxMeasure != null)
            {
                WhiteSet = maxMeasure.IsSet;
            }
            else
            {
                WhiteSet = false;
            }
            if (minMeasure != null)
            {
                BlackSet = minMeasure.IsSet;
            }
            else
            {
                BlackSet = false;
            }

        }

        /// <summary>
        /// Black counts as used when measured black is on or when a positive black level target is
        /// set.
        /// </summary>
        public static void CheckState(IOptions options, out Boolean WhiteUsed, out Boolean BlackUsed)
        {
            WhiteUsed = options.UseMeasuredWhite;
            BlackUsed = false;
            if (options.UseMeasuredBlack)
            {
                BlackUsed = true;
            }
            else if (options.BlackLevelTarget > 0)
            {
                BlackUsed = true;
            }
        }

        /// <summary>
        /// Needs a non-null context with data present. WhiteUsed from CheckState is replaced by the
        /// LUT mode: gamma, luma and single-channel modes make it false, and every other mode makes
        /// it true. Max throws on an empty LUT.
        /// </summary>
        public static void CheckStateForPoint(CalContext context, int level, out Boolean WhiteUsed, out Boolean BlackUsed, out Boolean WhiteSet, out Boolean BlackSet, out int WhiteLevel, out int BlackLevel)
        {
            CheckState(context, out WhiteUsed, out BlackUsed, out WhiteSet, out BlackSet);

            BlackLevel = Utility.GetBitFromPercent(0, context.Options.Is8Bit, context.Options.IsVideoLevels);
            WhiteLevel = Utility.GetBitFromPercent(100, context.Options.Is8Bit, context.Options.IsVideoLevels);

            switch (context.DisplayResponse.ActiveGrayscaleLUT.Mode)
            {
                case Grayscale_ControlType.Gamma:
                case Grayscale_ControlType.Luma:
                case Grayscale_ControlType.Red:
                case Grayscale_ControlType.Green:
                case Grayscale_ControlType.Blue:
                    WhiteUsed = false;
                    break;
                default:
                    WhiteUsed = true;
                    break;
            }

            int endPoint = context.DisplayResponse.ActiveGrayscaleLUT.LUT.Values.Max(point => point.BitLevel);
            // If the LUT extends above the 100% level, the highest LUT level becomes the white
            // level.
            if (endPoint > WhiteLevel)
            {
                WhiteLevel = endPoint;
            }

            // Asking about the black or white level itself reports that end as set, whatever was
            // measured.
            if (BlackLevel == level)
            {
                BlackSet = true;
            }

            if (WhiteLevel == level)
            {
                WhiteSet = true;
            }
        }
    }
}
