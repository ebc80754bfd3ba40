using System.Windows.Controls.DataVisualization.Charting;

namespace CalUI
{
    /// <summary>
    /// The 3D CIE window drawn flat: the target and measured points of its chart view model in the
    /// plane of its sub type (xy, u'v', ab, ...), each series a scatter against the two axes.
    /// </summary>
    public class CIE_3D_Chart : SeriesChart
    {
        protected override DataPointSeries NewSeries()
        {
            return new ScatterSeries() { DependentRangeAxis = AxisY };
        }
    }
}
