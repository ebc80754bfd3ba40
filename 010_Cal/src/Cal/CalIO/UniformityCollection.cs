using System.Collections.Specialized;
using System.Linq;
using System.Reflection;

namespace Cal.CalIO
{
    /// <summary>
    /// One zone of a uniformity grid: the zone's own measurements, each point linked to the same
    /// pattern in the zone to the right, the zone below and the centre zone, so its uniformity
    /// against them can be read.
    /// </summary>
    public class UniformityCollection : MeasureCollection
    {
        UniformityCollection _RightCollection;
        UniformityCollection _BottomCollection;
        UniformityCollection _CenterCollection;

        internal UniformityCollection(MeasureCollection containedCollection, int col, int row) : base(containedCollection.FullColorspace, typeof(UniformityDataPoint), true)
        {
            ContainedCollection = containedCollection;
            Col = col;
            Row = row;
            ContainedCollection.CollectionChanged += ContainedCollection_CollectionChanged;
            UpdateList();
        }

        public MeasureCollection ContainedCollection { get; private set; }
        public int Col { get; private set; }
        public int Row { get; private set; }

        /// <summary>
        /// The zone's number counted from the last zone (the last zone is 1).
        /// </summary>
        public int ReverseIndex { get; set; }
        public int CursorPosition { get; private set; }

        public override PropertyInfo[] ColorspaceProperties => ContainedCollection.ColorspaceProperties;

        public double Y_Max { get { var set = items.Where(point => point.IsSet).ToList(); return set.Count > 0 ? set.Max(point => point.Y) : 0; } }
        public double Y_Min { get { var set = items.Where(point => point.IsSet).ToList(); return set.Count > 0 ? set.Min(point => point.Y) : 0; } }

        public UniformityCollection RightCollection { get { return _RightCollection; } set { _RightCollection = value; LinkNeighbours(); } }
        public UniformityCollection BottomCollection { get { return _BottomCollection; } set { _BottomCollection = value; LinkNeighbours(); } }
        public UniformityCollection CenterCollection { get { return _CenterCollection; } set { _CenterCollection = value; LinkNeighbours(); } }

        public void SetCursorPosition(int patternIndex)
        {
            CursorPosition = patternIndex;
            OnPropertyChanged(nameof(CursorPosition));
        }

        void ContainedCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateList();
        }

        protected override void DoUpdateList()
        {
            lock (syncRoot)
            {
                items = ContainedCollection.Select(point => (MeasureDataPoint)new UniformityDataPoint(point)).ToList();
                PatternMask = ContainedCollection.PatternMask;
            }
            LinkNeighbours();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        static UniformityDataPoint Match(UniformityCollection zone, MeasureDataPoint point)
        {
            return zone?.items.FirstOrDefault(other => other.PatternIndex == point.PatternIndex) as UniformityDataPoint;
        }

        /// <summary>
        /// Points each of this zone's points at the same pattern in its neighbour zones.
        /// </summary>
        void LinkNeighbours()
        {
            foreach (UniformityDataPoint point in items)
            {
                point.RightPoint = Match(_RightCollection, point);
                point.BottomPoint = Match(_BottomCollection, point);
                point.CenterPoint = Match(_CenterCollection, point);
            }
        }

        protected override void DisposeManaged()
        {
            ContainedCollection.CollectionChanged -= ContainedCollection_CollectionChanged;
            base.DisposeManaged();
        }
    }
}
