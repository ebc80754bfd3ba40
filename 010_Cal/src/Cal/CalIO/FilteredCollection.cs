using System.Collections.Generic;
using System.Reflection;

namespace Cal.CalIO
{
    /// <summary>
    /// A view holding a chosen part of another collection's points (a page, a ramp); it builds
    /// nothing itself and follows no options.
    /// </summary>
    public class FilteredCollection : MeasureCollection
    {
        internal FilteredCollection(IColorspace colorspace, IEnumerable<MeasureDataPoint> points) : base(colorspace, typeof(MeasureDataPoint), true)
        {
            items.AddRange(points);
            foreach (var point in items)
            {
                point.PropertyChanged += OnMeasureDataPropertyChanged;
                point.MeasurementUpdated += MeasurePointDataUpdated;
            }
        }

        public override PropertyInfo[] ColorspaceProperties => MeasureDataPoint.ColorspaceProperties;

        protected override void DoUpdateList()
        {
        }

        protected override void OptionsChanged(string propertyName)
        {
        }
    }
}
