/*
 * Pairs a trend value with a color; both are set once in the constructor and cannot be set from
 * outside the class.
 */
using System.Drawing;

namespace CalMAN_Workflow
{
    public class TrendLineInfo
    {
        public double TrendValue { get; private set; }
        public Color TrendColor { get; private set; }

        public TrendLineInfo(double trendValue, Color trendColor)
        {
            TrendValue = trendValue;
            TrendColor = trendColor;
        }
    }
}
