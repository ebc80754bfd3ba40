/*
 * Works out, by reflection, which public properties of CompositeDataPoint count as data columns,
 * and builds luminance composite points from seven measurement ramps. The column list is every
 * property minus a per-class exclusion list, sorted by name with Label moved to the front, and
 * cached in a static array that all instances of that class share. ColorCheckerCompositeDataPoints
 * swaps in a longer exclusion list and its own cache through the virtual members.
 * LuminanceCompositeDataCollection walks the white ramp in ascending stimulus order and pairs each
 * step with the other six ramps by exact stimulus value. It records the black and white extremes
 * and replaces CompositePoints with one composite point per white step.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Cal.CalIO
{
    public class CompositeDataPoints : List<CompositeDataPoint>, IMeasureCollection
    {

        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;

        public event System.ComponentModel.PropertyChangedEventHandler MeasurementPropertyChanged;

        /// <summary>
        /// Passes the original sender through to subscribers. Copying the delegate to a local first
        /// keeps it from becoming null between the check and the call if the last handler
        /// unsubscribes meanwhile.
        /// </summary>
        public void OnMeasureDataPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler PropertyChanged = this.MeasurementPropertyChanged;
            if (PropertyChanged != null)
            {
                PropertyChanged(sender, e);
            }
        }

        internal virtual List<string> GetNonDataProperties()
        {
            return CompositeDataPoints.NonDataProperties;
        }

        /// <summary>
        /// Maps to a static field, so the cache is shared by all instances of a class. Overriding
        /// both accessors in a subclass makes GetCompositeDataProperties fill that subclass's own
        /// cache.
        /// </summary>
        internal virtual PropertyInfo[] PropInfo { get => propertyInfos; set => propertyInfos = value; }

        /// <summary>
        /// Builds the list lazily on the first call and returns the cached array after that. Later
        /// changes to the exclusion list have no effect once the cache is filled.
        /// </summary>
        internal virtual PropertyInfo[] GetCompositeDataProperties()
        {
            if (PropInfo == null)
            {
                List<PropertyInfo> propertyInfos = typeof(CompositeDataPoint).GetProperties().ToList();

                foreach (string tempName in GetNonDataProperties())
                {
                    // An excluded name that matches no property gives null and is skipped, so
                    // listing a name a second time does nothing.
                    PropertyInfo tempProperty = propertyInfos.FirstOrDefault(b => b.Name == tempName);

                    if (tempProperty != (PropertyInfo)null)
                    {
                        propertyInfos.Remove(tempProperty);
                    }
                }


                // Sorts by name with the default string comparer, which gives the column order
                // that callers receive.
                propertyInfos = propertyInfos.OrderBy(p => p.Name).ToList();

                // Moves Label to index 0; for example [Delta_Y, Label, X] becomes [Label, Delta_Y,
                // X]. If no Label property exists, the sorted order is left as is.
                PropertyInfo label = propertyInfos.FirstOrDefault(p => p.Name == "Label");

                if (label != (PropertyInfo)null)
                {
                    propertyInfos.Remove(label);
                    propertyInfos.Insert(0, label);
                }

                PropInfo = propertyInfos.ToArray();
            }

            return PropInfo;
        }

        private static List<string> NonDataProperties = new List<string> { "CompositeDataProperties", "UnitStimulusPercent", "PropertyChanged", "PC_Red", "PC_Green", "PC_Blue",
            "Red", "Green", "Blue", "DataPoint", "RedDataPoint", "GreenDataPoint", "BlueDataPoint", "CyanDataPoint", "MagentaDataPoint", "YellowDataPoint", "Predicted_X", "Predicted_Z",  "PaddedLabel"};
        private static PropertyInfo[] propertyInfos = null;
    }

    public class ColorCheckerCompositeDataPoints : CompositeDataPoints
    {
        internal override List<string> GetNonDataProperties()
        {
            return ColorCheckerCompositeDataPoints.NonDataProperties;
        }

        internal override PropertyInfo[] PropInfo { get => colorCheckerPropertyInfos; set => colorCheckerPropertyInfos = value; }

        /// <summary>
        /// Same idea as the base list, with additional cyan, magenta and yellow measured,
        /// predicted, delta and percent-error names removed.
        /// </summary>
        private static List<string> NonDataProperties = new List<string> { "CompositeDataProperties", "UnitStimulusPercent", "PropertyChanged", "PC_Red", "PC_Green", "PC_Blue",
            "Red", "Green", "Blue", "UnitStimulusPercent", "DataPoint", "RedDataPoint", "GreenDataPoint", "BlueDataPoint", "CyanDataPoint", "MagentaDataPoint", "YellowDataPoint", "Measured_Cyan", "Measured_Magenta", "Measured_Yellow", "Predicted_X", "Predicted_Z",  "PaddedLabel",
            "Predicted_Cyan", "Delta_Cyan", "PercentErrorCyan", "PercentErrorCyan_Abs", "Predicted_Magenta", "Delta_Magenta", "PercentErrorMagenta", "PercentErrorMagenta_Abs", "Predicted_Yellow", "Delta_Yellow", "PercentErrorYellow", "PercentErrorYellow_Abs"};
        private static PropertyInfo[] colorCheckerPropertyInfos = null;
    }

    public class LuminanceCompositeDataCollection : CompositeDataCollection
    {
        public GamutLuminanceRampCollection WhiteMeasurements;
        public GamutLuminanceRampCollection RedMeasurements;
        public GamutLuminanceRampCollection BlueMeasurements;
        public GamutLuminanceRampCollection GreenMeasurements;
        public GamutLuminanceRampCollection CyanMeasurements;
        public GamutLuminanceRampCollection MagentaMeasurements;
        public GamutLuminanceRampCollection YellowMeasurements;

        internal LuminanceCompositeDataCollection(IColorspace theColorspace,
            GamutLuminanceRampCollection white, GamutLuminanceRampCollection red, GamutLuminanceRampCollection green, GamutLuminanceRampCollection blue,
            GamutLuminanceRampCollection cyan, GamutLuminanceRampCollection magenta, GamutLuminanceRampCollection yellow)
        {
            // Until UpdateCompositePoints runs with data requested, the collection holds this
            // single point with an empty label.
            this._compositePoints = new CompositeDataPoints() { new CompositeDataPoint("", this) };
            WhiteMeasurements = white;
            RedMeasurements = red;
            GreenMeasurements = green;
            BlueMeasurements = blue;
            CyanMeasurements = cyan;
            MagentaMeasurements = magenta;
            YellowMeasurements = yellow;
            FullColorspace = theColorspace;
            // Subscribes to TargetsChanged so that target changes reach this collection.
            FullColorspace.TargetsChanged += FullColorspace_TargetsChanged;
        }

        public override void UpdateCompositePoints()
        {
            // If data has not been requested, the update does nothing and the existing points stay
            // in place.
            if (!_dataRequested)
            {
                return;
            }

            CompositeDataPoints _luminanceRamp = new CompositeDataPoints();

            //we need matching data points from each collection;
            foreach (MeasureDataPoint mdp in this.WhiteMeasurements.OrderBy(m => m.UnitStimulusPercent))
            {
                // Other ramps are matched by exact double equality. A ramp with no point at this
                // stimulus yields null, and the composite point gets null for that channel.
                double stimulus = mdp.UnitStimulusPercent;

                // The black reference is taken from the white ramp. If more than one black point
                // exists, the last one in stimulus order wins.
                if (mdp.IsBlack)
                {
                    K_X = mdp.X;
                    K_Y = mdp.Y;
                    K_Z = mdp.Z;
                }

                MeasureDataPoint rdp = this.RedMeasurements.FirstOrDefault(m => m.UnitStimulusPercent == stimulus);
                MeasureDataPoint gdp = this.GreenMeasurements.FirstOrDefault(m => m.UnitStimulusPercent == stimulus);
                MeasureDataPoint bdp = this.BlueMeasurements.FirstOrDefault(m => m.UnitStimulusPercent == stimulus);
                MeasureDataPoint cdp = this.CyanMeasurements.FirstOrDefault(m => m.UnitStimulusPercent == stimulus);
                MeasureDataPoint mgdp = this.MagentaMeasurements.FirstOrDefault(m => m.UnitStimulusPercent == stimulus);
                MeasureDataPoint ydp = this.YellowMeasurements.FirstOrDefault(m => m.UnitStimulusPercent == stimulus);

                // A point flagged both black and white only sets the minimums, because of the
                // else-if.
                if (mdp.IsBlack)
                {
                    // A channel with no matching point records 0 rather than failing.
                    Min_White = mdp?.Y ?? 0;
                    Min_Red = rdp?.Y ?? 0;
                    Min_Green = gdp?.Y ?? 0;
                    Min_Blue = bdp?.Y ?? 0;
                    Min_Cyan = cdp?.Y ?? 0;
                    Min_Magenta = mgdp?.Y ?? 0;
                    Min_Yellow = ydp?.Y ?? 0;

                    Target_Min_White = mdp?.Target_Y ?? 0;
                    Target_Min_Red = rdp?.Target_Y ?? 0;
                    Target_Min_Green = gdp?.Target_Y ?? 0;
                    Target_Min_Blue = bdp?.Target_Y ?? 0;
                    Target_Min_Cyan = cdp?.Target_Y ?? 0;
                    Target_Min_Magenta = mgdp?.Target_Y ?? 0;
                    Target_Min_Yellow = ydp?.Target_Y ?? 0;
                }
                else if (mdp.IsWhite)
                {
                    Max_White = mdp?.Y ?? 0;
                    Max_Red = rdp?.Y ?? 0;
                    Max_Green = gdp?.Y ?? 0;
                    Max_Blue = bdp?.Y ?? 0;
                    Max_Cyan = cdp?.Y ?? 0;
                    Max_Magenta = mgdp?.Y ?? 0;
                    Max_Yellow = ydp?.Y ?? 0;

                    Target_Max_White = mdp?.Target_Y ?? 0;
                    Target_Max_Red = rdp?.Target_Y ?? 0;
                    Target_Max_Green = gdp?.Target_Y ?? 0;
                    Target_Max_Blue = bdp?.Target_Y ?? 0;
                    Target_Max_Cyan = cdp?.Target_Y ?? 0;
                    Target_Max_Magenta = mgdp?.Target_Y ?? 0;
                    Target_Max_Yellow = ydp?.Target_Y ?? 0;
                }

                // Each white step gives exactly one composite point, so the ramp length equals the
                // white ramp's length.
                CompositeDataPoint compositeDataPoint = new CompositeDataPoint(stimulus, this, mdp, rdp, gdp, bdp, cdp, mgdp, ydp);
                _luminanceRamp.Add(compositeDataPoint);

                // The colour is set after the point is added to the list. The list holds the same
                // object, so the values still show up there.
                compositeDataPoint.PC_Red = 255;
                compositeDataPoint.PC_Green = 255;
                compositeDataPoint.PC_Blue = 0;
            }

            // Swaps in the whole new list at once instead of editing the old one in place.
            CompositePoints = _luminanceRamp;
        }
    }

}
