using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.Reflection;

namespace Cal.CalIO
{
    public class AggregatingCollection : MeasureCollection
    {
        private MeasureCollection[] _containedCollections;
        protected MeasureCollection[] containedCollections { get { return _containedCollections; } }

        // should never be called since this only exists for the purposes of combining existing meaurements
        internal AggregatingCollection(IColorspace colorspace, params MeasureCollection[] collections) : base(colorspace, typeof(MeasureDataPoint), false)
        {
            // The collections are copied once; changes to the sequence passed in later have no
            // effect.
            _containedCollections = collections.ToArray();
            foreach (MeasureCollection c in containedCollections)
            {
                // This is a bit of a hack since the measure collection index doesn't actually belong to any index on a specific sub-collection
                // But the only purpose of this override is to guarantee a reset when any sub-collection index or item is changed
                foreach(MeasureDataPoint d in c)
                {
                    // Removing before adding keeps one handler per point even when a point sits in
                    // several collections or the list is rebuilt.
                    d.PropertyChanged -= OnMeasureDataPropertyChanged;
                    d.PropertyChanged += OnMeasureDataPropertyChanged;
                    d.MeasurementUpdated -= MeasurePointDataUpdated;
                    d.MeasurementUpdated += MeasurePointDataUpdated;

                    // Points go straight into items, bypassing the add path, so no change
                    // notifications are raised while building.
                    items.Add(d);                    
                }
                // Any change in a sub-collection rebuilds the whole list and raises a Reset.
                c.CollectionChanged += collection_CollectionChanged;
            }

            // Needs at least one collection; the first one supplies the pattern mask and index
            // mapping.
            PatternMask = containedCollections[0].PatternMask;
        }

        void collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The list is rebuilt from scratch rather than patched, so callers only ever get a
            // Reset.
            items.Clear();
            foreach (MeasureCollection c in containedCollections)
            {
                foreach (MeasureDataPoint d in c)
                {
                    d.PropertyChanged -= OnMeasureDataPropertyChanged;
                    d.PropertyChanged += OnMeasureDataPropertyChanged;
                    d.MeasurementUpdated -= MeasurePointDataUpdated;
                    d.MeasurementUpdated += MeasurePointDataUpdated;

                    items.Add(d);
                }                               
            }
            PatternMask = containedCollections[0].PatternMask;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public override PropertyInfo[] ColorspaceProperties
        {
            get { return MeasureDataPoint.ColorspaceProperties; }
        }

        public override ulong GetColorspaceIndexFromCollectionIndex(int index)
        {
            // Indexes are mapped through the first collection only.
            return containedCollections[0].GetColorspaceIndexFromCollectionIndex(index);
        }

        /// <summary>
        /// Left empty because the contents come only from the contained collections.
        /// </summary>
        protected override void DoUpdateList()
        {            
        }

        protected override void UpdateLabels()
        {
        }
    }
}
