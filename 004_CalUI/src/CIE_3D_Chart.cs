using System.Collections.Generic;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using CalMAN_Workflow;

namespace CalUI
{
    /// <summary>
    /// The 3D CIE window drawn flat: the target and measured points of its chart view model in the
    /// plane of its sub type (xy, u'v', ab, ...), each series a scatter against the two axes.
    /// </summary>
    public class CIE_3D_Chart : BaseChart
    {
        private readonly Chart MainChart = new Chart();
        private readonly LinearAxis AxisX = new LinearAxis() { Orientation = AxisOrientation.X };
        private readonly LinearAxis AxisY = new LinearAxis() { Orientation = AxisOrientation.Y };

        public CIE_3D_Chart()
        {
            MainChart.Axes.Add(AxisX);
            MainChart.Axes.Add(AxisY);
            Content = MainChart;
            SetBinding(TargetSeriesDataProperty, new Binding("CurrentChartVM.TargetBindings"));
            SetBinding(MeasuredSeriesDataProperty, new Binding("CurrentChartVM.MeasuredBindings"));
        }

        protected override void ResetTargetSeriesData()
        {
            SetScatterSeries("Target", TargetSeriesData);
        }

        protected override void ResetMeasuredSeriesData()
        {
            SetScatterSeries("Measured", MeasuredSeriesData);
        }

        private void SetScatterSeries(string group, List<SeriesBindingInfo> bindings)
        {
            for (int i = MainChart.Series.Count - 1; i >= 0; i--)
            {
                if ((string)((ScatterSeries)MainChart.Series[i]).Tag == group)
                    MainChart.Series.RemoveAt(i);
            }
            foreach (SeriesBindingInfo bind in bindings)
            {
                ScatterSeries series = new ScatterSeries() { Tag = group };
                series.SetBinding(DataPointSeries.ItemsSourceProperty, Util.GetBinding(bind));
                series.DependentValuePath = bind.DependentPath;
                series.IndependentValuePath = bind.IndependentPath;
                series.DependentRangeAxis = AxisY;
                series.IndependentAxis = AxisX;
                MainChart.Series.Add(series);
            }
        }
    }
}
