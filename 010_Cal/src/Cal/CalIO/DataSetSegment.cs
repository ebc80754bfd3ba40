namespace Cal.CalIO
{
    /// <summary>
    /// One page of a long data set: its zero-based index and its one-based, inclusive first and
    /// last measurement.
    /// </summary>
    public class DataSetSegment
    {
        public DataSetSegment(int segmentIndex, int segmentStart, int segmentEnd) : this(segmentIndex, segmentStart, segmentEnd, 0)
        {
        }

        public DataSetSegment(int segmentIndex, int segmentStart, int segmentEnd, int generation)
        {
            SegmentIndex = segmentIndex;
            SegmentStart = segmentStart;
            SegmentEnd = segmentEnd;
            Generation = generation;
        }

        public int SegmentIndex { get; private set; }
        public int SegmentStart { get; private set; }
        public int SegmentEnd { get; private set; }
        public int Generation { get; private set; }

        public override string ToString()
        {
            return SegmentStart + " - " + SegmentEnd;
        }
    }
}
