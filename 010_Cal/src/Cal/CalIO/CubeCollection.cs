using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Cal.CalIO
{
    /// <summary>
    /// The points of a 3D cube: every combination of the levels in PatternMask on the three
    /// channels. A point's pattern index is its packed code value (PackTo32Bit).
    /// </summary>
    public class CubeCollection : MeasureCollection
    {
        internal CubeCollection(IColorspace theColorspace, BitArray levels, BitArray chromaPoints) : base(theColorspace, typeof(MeasureDataPoint), true)
        {
            PatternMask = levels;
            ChromaPoints = chromaPoints;
            UpdateList();
        }

        /// <summary>
        /// The levels whose saturated colours the cube also measures.
        /// </summary>
        public BitArray ChromaPoints { get; private set; }

        public override PropertyInfo[] ColorspaceProperties => MeasureDataPoint.ColorspaceProperties;

        /// <summary>
        /// Ten bits a channel, red highest: (red, green, blue) = (1, 2, 3) gives 0x100803.
        /// </summary>
        public static int PackTo32Bit(ushort red, ushort green, ushort blue)
        {
            return ((red & 0x3FF) << 20) | ((green & 0x3FF) << 10) | (blue & 0x3FF);
        }

        public static void Unpack32Bit(int packed, out ushort red, out ushort green, out ushort blue)
        {
            red = (ushort)((packed >> 20) & 0x3FF);
            green = (ushort)((packed >> 10) & 0x3FF);
            blue = (ushort)(packed & 0x3FF);
        }

        public override ulong GetColorspaceIndexFromCollectionIndex(int index)
        {
            ushort red, green, blue;
            Unpack32Bit(items[index].PatternIndex, out red, out green, out blue);
            return Colorspace.EncodeRGB_Index(red, green, blue);
        }

        /// <summary>
        /// Adds a point for each colour space index (8-bit codes) the cube does not hold yet.
        /// </summary>
        internal void AddPoints(IEnumerable<ulong> colorspaceIndexes)
        {
            lock (syncRoot)
            {
                foreach (ulong index in colorspaceIndexes)
                {
                    Colorspace.DecodeIndexRGB(index, out ushort red, out ushort green, out ushort blue);
                    int packed = PackTo32Bit(red, green, blue);
                    if (items.Any(point => point.PatternIndex == packed))
                        continue;
                    var point = new MeasureDataPoint(FullColorspace, packed, red, green, blue, true);
                    point.PropertyChanged += OnMeasureDataPropertyChanged;
                    point.MeasurementUpdated += MeasurePointDataUpdated;
                    items.Add(point);
                }
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void DoUpdateList()
        {
            var levels = Enumerable.Range(0, PatternMask.Count).Where(bit => PatternMask[bit]).Select(bit => (ushort)bit).ToArray();
            var points = new List<MeasureDataPoint>();
            foreach (var red in levels)
            {
                foreach (var green in levels)
                {
                    foreach (var blue in levels)
                    {
                        var point = new MeasureDataPoint(FullColorspace, PackTo32Bit(red, green, blue), red, green, blue, true);
                        point.PropertyChanged += OnMeasureDataPropertyChanged;
                        point.MeasurementUpdated += MeasurePointDataUpdated;
                        points.Add(point);
                    }
                }
            }
            List<MeasureDataPoint> oldPoints;
            lock (syncRoot)
            {
                oldPoints = Interlocked.Exchange(ref items, points);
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
