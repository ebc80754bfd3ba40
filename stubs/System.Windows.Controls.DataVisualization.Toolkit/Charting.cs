// Stands in for the chart, series, axis and data-point types of the WPF toolkit's charting library
// (System.Windows.Controls.DataVisualization.Charting): a chart holding series and axes, scatter and line
// series bound to items, and a linear axis that maps pixel positions to values.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Markup;

namespace System.Windows.Controls.DataVisualization.Charting
{
    public interface IAxis
    {
        AxisOrientation Orientation { get; set; }
    }

    public interface IRangeAxis : IAxis
    {
        IComparable GetValueAtPosition(UnitValue position);
    }

    public enum AxisOrientation
    {
        None,
        X,
        Y,
    }

    [ContentProperty("Series")]
    public class Chart : Control
    {
        public static readonly DependencyProperty ChartAreaStyleProperty =
            DependencyProperty.Register("ChartAreaStyle", typeof(Style), typeof(Chart));

        public static readonly DependencyProperty PlotAreaStyleProperty =
            DependencyProperty.Register("PlotAreaStyle", typeof(Style), typeof(Chart));

        public Chart()
        {
            Series = new Collection<ISeries>();
            Axes = new Collection<IAxis>();
        }

        public Style ChartAreaStyle
        {
            get { return (Style)GetValue(ChartAreaStyleProperty); }
            set { SetValue(ChartAreaStyleProperty, value); }
        }

        public Style PlotAreaStyle
        {
            get { return (Style)GetValue(PlotAreaStyleProperty); }
            set { SetValue(PlotAreaStyleProperty, value); }
        }

        public Collection<ISeries> Series { get; set; }

        public Collection<IAxis> Axes { get; set; }
    }

    public interface ISeries
    {
    }

    public abstract class Series : Control, ISeries
    {
    }

    public abstract class DataPointSeries : Series
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(DataPointSeries));

        public static readonly DependencyProperty DataPointStyleProperty =
            DependencyProperty.Register("DataPointStyle", typeof(Style), typeof(DataPointSeries));

        public static readonly DependencyProperty TransitionDurationProperty =
            DependencyProperty.Register("TransitionDuration", typeof(TimeSpan), typeof(DataPointSeries),
            new PropertyMetadata(TimeSpan.FromSeconds(0.5)));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public Style DataPointStyle
        {
            get { return (Style)GetValue(DataPointStyleProperty); }
            set { SetValue(DataPointStyleProperty, value); }
        }

        public TimeSpan TransitionDuration
        {
            get { return (TimeSpan)GetValue(TransitionDurationProperty); }
            set { SetValue(TransitionDurationProperty, value); }
        }

        public string DependentValuePath { get; set; }

        public string IndependentValuePath { get; set; }

        public IAxis IndependentAxis { get; set; }
    }

    public class ScatterSeries : DataPointSeries
    {
        public IRangeAxis DependentRangeAxis { get; set; }
    }

    public class LineSeries : DataPointSeries
    {
        public IRangeAxis DependentRangeAxis { get; set; }
    }

    public abstract class DataPoint : Control
    {
    }

    public class ScatterDataPoint : DataPoint
    {
    }

    public class LineDataPoint : DataPoint
    {
    }

    public abstract class DisplayAxis : Control, IAxis
    {
        public static readonly DependencyProperty ShowGridLinesProperty =
            DependencyProperty.Register("ShowGridLines", typeof(bool), typeof(DisplayAxis));

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(AxisOrientation), typeof(DisplayAxis));

        public bool ShowGridLines
        {
            get { return (bool)GetValue(ShowGridLinesProperty); }
            set { SetValue(ShowGridLinesProperty, value); }
        }

        public AxisOrientation Orientation
        {
            get { return (AxisOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }
    }

    public class LinearAxis : DisplayAxis, IRangeAxis
    {
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double?), typeof(LinearAxis));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double?), typeof(LinearAxis));

        public double? Minimum
        {
            get { return (double?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double? Maximum
        {
            get { return (double?)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// The value at a pixel position along the axis: the range spread linearly over the axis length
        /// (Y grows upwards). Null while the axis has no range or no size.
        /// </summary>
        public IComparable GetValueAtPosition(UnitValue position)
        {
            double length = Orientation == AxisOrientation.Y ? ActualHeight : ActualWidth;
            if (Minimum == null || Maximum == null || length <= 0 || position.Unit != Unit.Pixels)
                return null;
            double fraction = position.Value / length;
            if (Orientation == AxisOrientation.Y)
                fraction = 1 - fraction;
            return Minimum.Value + fraction * (Maximum.Value - Minimum.Value);
        }
    }
}
