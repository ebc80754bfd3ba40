using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using CalMAN_Workflow;

namespace CalUI
{
    /// <summary>
    /// The plain visual of a child window: its view model (the data context) shown as content.
    /// The visuals factory names one class of this kind per child-window type.
    /// </summary>
    public class ChildWindowVisual : UserControl
    {
        public ChildWindowVisual()
        {
            ContentPresenter presenter = new ContentPresenter();
            presenter.SetBinding(ContentPresenter.ContentProperty, new Binding());
            Content = presenter;
        }
    }

    /// <summary>
    /// The hardware settings window: the meter, source or display settings or the dark calibration
    /// panel, as the window's sub type chooses; the panel follows a change of the sub type.
    /// </summary>
    public class HardwareSettingsControl : UserControl
    {
        private HardwareSettingsWindow window;

        public HardwareSettingsControl()
        {
            DataContextChanged += (s, e) =>
            {
                if (window != null)
                    window.SubTypeProps.PropertyChanged -= SubTypeChanged;
                window = DataContext as HardwareSettingsWindow;
                if (window != null)
                    window.SubTypeProps.PropertyChanged += SubTypeChanged;
                ShowPanel();
            };
        }

        private void SubTypeChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedSubType")
                ShowPanel();
        }

        private void ShowPanel()
        {
            (Content as System.IDisposable)?.Dispose();
            Content = null;
            if (window == null)
                return;
            switch (window.SubTypeProps.SelectedSubType)
            {
                case ChartSubType.SOURCESETTINGS:
                    Content = new SourceSettings(window.ChildContext);
                    break;
                case ChartSubType.DISPLAYSETTINGS:
                    Content = new DisplaySettings(window.ChildContext);
                    break;
                case ChartSubType.DARKCAL:
                    Content = new DarkCal(window.ChildContext);
                    break;
                default:
                    Content = new MeterSettings(window.ChildContext);
                    break;
            }
        }
    }

    /// <summary>
    /// The log settings; the context handed to it becomes its data context.
    /// </summary>
    public class Logging : ChildWindowVisual
    {
        public ChildWindowBaseVM ControlContext
        {
            get { return DataContext as ChildWindowBaseVM; }
            set { DataContext = value; }
        }
    }

    /// <summary>
    /// A chart of line series: the target and measured series of the chart window's view model,
    /// each drawn against the chart's two axes.
    /// </summary>
    public class SeriesChart : BaseChart
    {
        protected readonly Chart MainChart = new Chart();
        protected readonly LinearAxis AxisX = new LinearAxis() { Orientation = AxisOrientation.X };
        protected readonly LinearAxis AxisY = new LinearAxis() { Orientation = AxisOrientation.Y };

        public SeriesChart()
        {
            MainChart.Axes.Add(AxisX);
            MainChart.Axes.Add(AxisY);
            Content = MainChart;
            SetBinding(TargetSeriesDataProperty, new Binding("CurrentChartVM.TargetBindings"));
            SetBinding(MeasuredSeriesDataProperty, new Binding("CurrentChartVM.MeasuredBindings"));
        }

        protected override void ResetTargetSeriesData()
        {
            SetLineSeries("Target", TargetSeriesData);
        }

        protected override void ResetMeasuredSeriesData()
        {
            SetLineSeries("Measured", MeasuredSeriesData);
        }

        private void SetLineSeries(string group, System.Collections.Generic.List<SeriesBindingInfo> bindings)
        {
            for (int i = MainChart.Series.Count - 1; i >= 0; i--)
            {
                DataPointSeries old = MainChart.Series[i] as DataPointSeries;
                if (old != null && (string)old.Tag == group)
                    MainChart.Series.RemoveAt(i);
            }
            foreach (SeriesBindingInfo bind in bindings)
            {
                DataPointSeries series = NewSeries();
                series.Tag = group;
                series.SetBinding(DataPointSeries.ItemsSourceProperty, Util.GetBinding(bind));
                series.DependentValuePath = bind.DependentPath;
                series.IndependentValuePath = bind.IndependentPath;
                series.IndependentAxis = AxisX;
                MainChart.Series.Add(series);
            }
        }

        protected virtual DataPointSeries NewSeries()
        {
            return new LineSeries() { DependentRangeAxis = AxisY };
        }
    }

    public class LineChart : SeriesChart { }
    public class SpectrumChart : SeriesChart { }
}
