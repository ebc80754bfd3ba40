using CalAppPlatform;

namespace Cal.CalIO
{
    /// <summary>
    /// A point of the gamut run; its pattern index is the gamut colour it shows.
    /// </summary>
    public class GamutMeasureDataPoint : MeasureDataPoint
    {
        internal GamutMeasureDataPoint(IColorspace theColorSpace, int collectionIndex, ushort red, ushort green, ushort blue, bool isMeasureable)
            : base(theColorSpace, collectionIndex, red, green, blue, isMeasureable)
        {
        }

        public GamutColor Color { get { return (GamutColor)PatternIndex; } }
    }
}
