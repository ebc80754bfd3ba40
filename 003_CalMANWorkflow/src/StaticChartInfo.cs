using System;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Static class used to hold values that are reference through the different chart controls.
    /// </summary>
    public static class StaticChartInfo
    {
        // The amount of time that it takes for the data to animate into the chart.
        public static readonly int ChartDataTrasitionTimeMS = 500;
        /// <summary>
        /// Derived from the millisecond value, so changing ChartDataTrasitionTimeMS alone keeps
        /// both in step; 500 gives a span of half a second.
        /// </summary>
        public static readonly TimeSpan ChartDataTransionTimeSpan = new TimeSpan(0,0,0,0, ChartDataTrasitionTimeMS);

        /// <summary>
        /// Series name prefixes shared by the chart controls; "InteractiveTarget" also begins with
        /// "Interactive", so a prefix match on the shorter one catches both.
        /// </summary>
        public static readonly string MeasuredSeriesPrefix = "Measured";
        public static readonly string TargetSeriesPrefix = "Target";
        public static readonly string InteractiveSeriesPrefix = "Interactive";
        public static readonly string InteractiveTargetSeriesPrefix = "InteractiveTarget";
    }
}
