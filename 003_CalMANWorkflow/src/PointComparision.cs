using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// One cell of the delta E cross-check matrix: two points of a data set, the colour difference
    /// between their measurements (dE) and between their targets (Target_dE).
    /// </summary>
    public class PointComparision
    {
        public MeasureDataPoint Point1 { get; private set; }
        public MeasureDataPoint Point2 { get; private set; }
        public DeltaEs dE { get; private set; }
        public DeltaEs Target_dE { get; private set; }

        /// <summary>
        /// Point1 is the reference; its luminance scale (Y / Yn) turns the normalised values into
        /// absolute ones, as for the other colour differences.
        /// </summary>
        public PointComparision(MeasureDataPoint point1, MeasureDataPoint point2, IXnYnZn white)
        {
            Point1 = point1;
            Point2 = point2;
            double maxY = (point1.Yn != 0) ? point1.Y / point1.Yn : 1.0;
            dE = new DeltaEs(point2.XnYnZn, point1.XnYnZn, white, maxY);
            Target_dE = new DeltaEs(new XnYnZn(point2.Target_Xn, point2.Target_Yn, point2.Target_Zn),
                new XnYnZn(point1.Target_Xn, point1.Target_Yn, point1.Target_Zn), white, maxY);
        }
    }
}
