using System.Linq;
using System.Reflection;

namespace Cal.CalIO
{
    /// <summary>
    /// The measured patches of a CGT patch set. Its patterns are the packed cube indexes of the
    /// patches, so the cursor walks the patches in order.
    /// </summary>
    public class CGTDataSet : XYZ_CalDataSet
    {
        internal CGTDataSet(Colorspace colorspace, IOptionsProvider options)
            : base(options, new CGTCollection(colorspace, options), RunType.CGT, typeof(MeasureDataPoint))
        {
            UpdateActiveDataPoints();
        }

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

        private static PropertyInfo[] _DataSetProps = typeof(CGTDataSet).GetProperties();
        protected override PropertyInfo[] DataSetProps => _DataSetProps;
    }
}
