using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using System.Threading;
using CalAppPlatform;

namespace Cal.CalIO
{
    /// <summary>
    /// The saturation ramp of one gamut colour, from the options' saturation source. A point's
    /// pattern index carries its colour and its place in the ramp (colour * RampSize + place), so
    /// the index alone names the ramp it belongs to.
    /// </summary>
    public class SaturationRampCollection : MeasureCollection
    {
        const int RampSize = 256;
        readonly GamutColor rampColor;

        internal SaturationRampCollection(IColorspace theColorspace, GamutColor rampColor) : base(theColorspace, typeof(MeasureDataPoint), true)
        {
            this.rampColor = rampColor;
            UpdateList();
        }

        public override PropertyInfo[] ColorspaceProperties => MeasureDataPoint.ColorspaceProperties;

        public static void GetSaturationFromPatternIndex(int patternIndex, bool isVideoLevels, out int rampPlace, out int colorCode, out GamutColor color)
        {
            colorCode = patternIndex / RampSize;
            rampPlace = patternIndex % RampSize;
            color = (GamutColor)colorCode;
        }

        protected override void OptionsChanged(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(IOptions.SaturationLevels):
                case nameof(IOptions.GamutCoordinates):
                case nameof(IOptions.GamutBit):
                case nameof(IOptions.Gamma):
                    UpdateList();
                    break;
                default:
                    base.OptionsChanged(propertyName);
                    break;
            }
        }

        protected override void DoUpdateList()
        {
            var triplets = (options.SaturationSource as BaseSaturationSource)?.GetTriplets(rampColor, options) ?? new List<SourceSaturationBitPoint>();
            var points = new List<MeasureDataPoint>();
            for (int place = 0; place < triplets.Count; place++)
            {
                var triplet = triplets[place];
                var point = new MeasureDataPoint(FullColorspace, (int)rampColor * RampSize + place, triplet.Red, triplet.Green, triplet.Blue, true);
                point.Label = rampColor + " " + triplet.SaturationPercentLabel + "%";
                point.PropertyChanged += OnMeasureDataPropertyChanged;
                point.MeasurementUpdated += MeasurePointDataUpdated;
                points.Add(point);
            }
            List<MeasureDataPoint> oldPoints;
            lock (syncRoot)
            {
                oldPoints = Interlocked.Exchange(ref items, points);
                PatternMask = new System.Collections.BitArray(((int)rampColor + 1) * RampSize);
                foreach (var point in points)
                {
                    PatternMask[point.PatternIndex] = true;
                }
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            foreach (var point in oldPoints)
            {
                point.PropertyChanged -= OnMeasureDataPropertyChanged;
                point.MeasurementUpdated -= MeasurePointDataUpdated;
                point.Dispose();
            }
        }
    }
}
