using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cal.CalIO.ColorSpace;

namespace Cal.CalIO
{
    /// <summary>
    /// The measured 3D cube: a point for every combination of the luminance levels of the
    /// selected cube description. Its patterns are the packed cube indexes of its points, so the
    /// cursor walks the points in order rather than a pattern mask.
    /// </summary>
    public class CubeDataSet : XYZ_CalDataSet
    {
        internal CubeDataSet(Colorspace colorspace, IOptionsProvider options)
            : base(options, new CubeCollection(colorspace, Levels(options.Options), Chroma(options.Options)), RunType.Cube, typeof(MeasureDataPoint))
        {
            UpdateActiveDataPoints();
            // The points a calibration adds to the cube description are measured in this cube.
            var controller = options.Options.SelectedCubeController as LuminanceRampCubeDescription;
            if (controller != null)
            {
                controller.PropertyChanged += (sender, e) =>
                {
                    ((CubeCollection)Measurements).AddPoints(controller.DynamicPoints);
                    UpdateActiveDataPoints();
                };
            }
        }

        /// <summary>
        /// The cube description's luminance levels; black and white when none is selected.
        /// </summary>
        static BitArray Levels(IOptions options)
        {
            var levels = options.SelectedCubeController?.WhiteRamp ?? options.SelectedCubeDescription?.LuminanceLevels?.PatternMask;
            if (levels == null)
            {
                levels = new BitArray(options.Is8Bit ? 256 : 1024);
                levels[options.BlackLevel] = true;
                levels[options.WhiteLevel] = true;
            }
            return levels;
        }

        static BitArray Chroma(IOptions options)
        {
            return options.SelectedCubeController?.GetChromaPoints() ?? Levels(options);
        }

        public BitArray LuminanceRamps { get { return Measurements.PatternMask; } }
        public BitArray ChromaRamps { get { return ((CubeCollection)Measurements).ChromaPoints; } }
        public ushort[] AvailableIndexes { get { return Enumerable.Range(0, LuminanceRamps.Count).Where(bit => LuminanceRamps[bit]).Select(bit => (ushort)bit).ToArray(); } }

        #region cursor over the points
        internal override void UpdateActiveDataPoints()
        {
            activeDataPoints = Measurements.Select(point => point.PatternIndex).ToArray();
            activeDataPointNames = Measurements.Select(point => point.Label).ToArray();
            OnPropertyChanged(nameof(ActiveDataPoints));
            OnDataPointsUpdated();
        }

        internal override bool SetPosition(int Pos)
        {
            lock (syncRoot)
            {
                if (!activeDataPoints.Contains(Pos))
                {
                    return false;
                }
                PatternCursor = Pos;
                OnCursorMoved();
                return true;
            }
        }

        internal override bool GoToFirstPattern()
        {
            return activeDataPoints.Length > 0 && SetPosition(activeDataPoints[0]);
        }

        internal override bool NextPattern()
        {
            int index = System.Array.IndexOf(activeDataPoints, PatternCursor);
            return index >= 0 && index < activeDataPoints.Length - 1 && SetPosition(activeDataPoints[index + 1]);
        }

        public override bool TryGetSingleMeasure(int index, out MeasureDataPoint point)
        {
            point = GetSingleMeasure(index);
            return point != null;
        }
        #endregion

        #region colour volume
        /// <summary>
        /// The colour volume of the last complete volume read; null until one is read.
        /// </summary>
        public GamutVolume Volume { get; private set; }

        /// <summary>
        /// The points of the volume read in progress; null outside one.
        /// </summary>
        public MeasureCollection FilteredPoints { get; private set; }

        public void ResetVolumes()
        {
            Volume = null;
            OnPropertyChanged(nameof(Volume));
        }

        public void FreezeFilteredPoints(IEnumerable<ulong> points)
        {
            var wanted = new HashSet<ulong>(points);
            FilteredPoints = new FilteredCollection(ColorSpace, Measurements.Where(point => wanted.Contains(point.ColorspaceIndex)));
            OnPropertyChanged(nameof(FilteredPoints));
        }

        public void ThawFilteredPoints()
        {
            FilteredPoints = null;
            OnPropertyChanged(nameof(FilteredPoints));
        }

        public void UpdateVolumes(double maxLuminance, IEnumerable<ulong> points)
        {
            Volume = new GamutVolume(this, theOptionsProvider.Options.GamutCoordinates);
            OnPropertyChanged(nameof(Volume));
        }
        #endregion

        private static PropertyInfo[] _DataSetProps = typeof(CubeDataSet).GetProperties();
        protected override PropertyInfo[] DataSetProps => _DataSetProps;
    }
}
