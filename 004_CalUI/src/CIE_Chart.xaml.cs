/*
 * A WPF chart control that plots target and measured colour points as scatter series and keeps the
 * view model's background image sized to the plot area. The constructor binds the target and
 * measured binding lists through this control's ChartVM property and the axis min/max pairs
 * through the DataContext. The reset overrides rebuild the scatter series from those lists. When
 * the DataContext changes, ChartVM is replaced, which moves the NewBackgroundRequest subscription
 * to the new model. SetBackground is reached from load, view-model requests, DataContext changes
 * and a debounced resize timer, and SyncRoot guards both the model swap and the background draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Diagnostics;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;

using CalMAN_Workflow;
using Cal.CalIO;
using System.Windows.Media.Effects;
using System.Timers;
using Application = System.Windows.Application;

namespace CalUI
{
    /// <summary>
    /// Interaction logic for CIE_Chart.xaml
    /// </summary>
    public partial class CIE_Chart : BaseChart
    {
        /// <summary>
        /// Backing field for ChartVM; it is replaced only inside SyncRoot so that the event unhook,
        /// the assignment and the rehook happen together.
        /// </summary>
        CIEChartVM _ChartVM;

        private readonly object SyncRoot = new object();

        public CIE_Chart()
        {
            InitializeComponent();

            // Source is this control, so the path runs through ChartVM rather than the
            // DataContext. Because the ChartVM setter raises a property change, these bindings
            // re-read the lists whenever the model is swapped.
            Binding newBinding = new Binding("ChartVM.TargetBindings") { Source = this };
            BindingOperations.SetBinding(this, CIE_Chart.TargetSeriesDataProperty, newBinding);

            newBinding = new Binding("ChartVM.MeasuredBindings") { Source = this };
            BindingOperations.SetBinding(this, CIE_Chart.MeasuredSeriesDataProperty, newBinding);

            // No Source is set here, so the axis pairs resolve against the current DataContext.
            Binding XMin = new Binding("AxisProp.X.MinMaxPair");
            BindingOperations.SetBinding(this, XMinMaxPairProperty, XMin);

            Binding YMin = new Binding("AxisProp.Y.MinMaxPair");
            BindingOperations.SetBinding(this, YMinMaxPairProperty, YMin);

            resizeTimer.Elapsed += resizeTimer_Elapsed;
        }

        public CIEChartVM ChartVM
        {
            get { return _ChartVM; }
            set
            {
                // Double-checked compare: the cheap test skips the lock when nothing changes, and
                // the second test inside the lock stops two callers from both swapping. The old
                // model is unhooked before the field changes, so its background requests stop
                // reaching this control. The notification is raised outside the lock.
                if (_ChartVM != value)
                {
                    lock (SyncRoot)
                    {
                        if (_ChartVM != value)
                        {
                            RemoveChartVM();
                            _ChartVM = value;
                            SetupChartVM();
                        }
                    }
                    this.OnPropertyChanged("ChartVM");
                }
            }
        }

        /// <summary>
        /// Must run before _ChartVM is overwritten, because it unsubscribes from whatever model the
        /// field still holds.
        /// </summary>
        private void RemoveChartVM()
        {
            if (ChartVM != null)
                lock(SyncRoot)
                    if (ChartVM != null)
                        ChartVM.NewBackgroundRequest -= ChartVM_BackgroundRequest;
        }

        private void SetupChartVM()
        {
            if (ChartVM != null)
                lock (SyncRoot)
                    if (ChartVM != null)
                        ChartVM.NewBackgroundRequest += ChartVM_BackgroundRequest;
        }

        private void ChartVM_BackgroundRequest(object sender, EventArgs e)
        {
            SetBackground();
        }

        protected override void ResetTargetSeriesData()
        {
            SetScatterSeries("Target", TargetSeriesData, (Style)this.Resources["TargetStyle"]);
        }

        protected override void ResetMeasuredSeriesData()
        {
            SetScatterSeries("Measured", MeasuredSeriesData, (Style)this.Resources["MeasuredStyle"]);
        }

        /// <summary>
        /// Shared by every instance and never reset, so it accumulates the time spent in all
        /// SetScatterSeries calls.
        /// </summary>
        public static readonly Stopwatch SetSeries = new Stopwatch();

        /// <summary>
        /// Replaces every series whose name, up to the first underscore, equals the prefix. With
        /// two bindings the new series are "Target_0" and "Target_1", while "Measured_0" is left
        /// alone. Matches are gathered first because the Series collection cannot be changed while
        /// it is being enumerated.
        /// </summary>
        private void SetScatterSeries(string prefix, List<SeriesBindingInfo> newBindings, Style seriesStyle)
        {
            // start stopwatch for debugging, if needed
            SetSeries.Start();

            List<ScatterSeries> resultList = new List<ScatterSeries>();

            foreach (var item in MainChart.Series)
            {
                if (item is ScatterSeries)
                {
                    ScatterSeries series = item as ScatterSeries;
                    // A name with no underscore is compared whole, so a series named exactly like
                    // the prefix also matches.
                    if (series.Name.Split(new[] { '_' })[0] == prefix)
                    {
                        resultList.Add(item as ScatterSeries);
                    }
                }
            }

            foreach (var item in resultList)
            {
                // Old series lose their data source and value paths before removal, so they stop
                // reading the old point lists; the Tag marks them as removed for this prefix.
                item.Tag = "removed_" + prefix;
                item.ItemsSource = new List<MeasureDataPoint>();
                item.ClearValue(ScatterSeries.ItemsSourceProperty);
                item.DependentValuePath = "";
                item.IndependentValuePath = "";
                MainChart.Series.Remove(item);
            }

            int i = 0;
            foreach (SeriesBindingInfo bind in newBindings)
            {
                // Every new series shares AxisX and AxisY, so target and measured points use the
                // same scale.
                var scatter = new ScatterSeries();

                scatter.DataPointStyle = seriesStyle;
                scatter.SetBinding(ScatterSeries.ItemsSourceProperty, Util.GetBinding(bind));
                scatter.DependentValuePath = bind.DependentPath;
                scatter.IndependentValuePath = bind.IndependentPath;
                scatter.DependentRangeAxis = AxisY;
                scatter.IndependentAxis = AxisX;
                scatter.Name = prefix + "_" + i;
                scatter.TransitionDuration = bind.TransitionDuration;

                ++i;

                MainChart.Series.Add(scatter);
            }
            
            SetSeries.Stop();
        }


        private void MainChart_Loaded(object sender, RoutedEventArgs e)
        {
            SetBackground();
        }

        /// <summary>
        /// Looks up PlotArea inside the chart's applied template and draws only when both it and a
        /// view model exist. The resize timer raises Elapsed off the UI thread, so a call from that
        /// path is posted to PlotArea's dispatcher instead of touching the element directly.
        /// </summary>
        private void SetBackground()
        {
            Stopwatch backGround = new Stopwatch();
            Stopwatch Pbackground = new Stopwatch();
            Stopwatch DoBackground = new Stopwatch();
            Pbackground.Start();
            backGround.Start();
            ControlTemplate template = (ControlTemplate)this.Resources["ChartControlTemplate1"];
            Grid PlotArea = template.FindName("PlotArea", MainChart) as Grid;
            Pbackground.Stop();
            if (PlotArea != null && ChartVM != null)
            {
                if (PlotArea.Dispatcher.CheckAccess())
                {
                    DoBackgroundRequest(PlotArea);
                }
                else
                {
                    PlotArea.Dispatcher.BeginInvoke (
                        (Action)(() => {
                            DoBackgroundRequest(PlotArea);
                        }));
                }
            }
            backGround.Stop();
        }

        /// <summary>
        /// Draws only while the CIE background option is effectively on. The requested size is the
        /// larger plot dimension, rounded down; for example, 612.7 by 400 gives 612. The lock keeps
        /// ChartVM from being swapped during the draw.
        /// </summary>
        private void DoBackgroundRequest(Grid PlotArea)
        {
            if (ChartVM != null)
            {
                lock (SyncRoot)
                {
                    if (ChartVM != null)
                    {
                        if (ChartVM.WindowData.CIEBackground.EffectiveCheck)
                        {
                            double size = Math.Max(PlotArea.ActualHeight, PlotArea.ActualWidth);
                            ChartVM.CurrentBackgroundSize = (int)Math.Floor(size);
                            ChartVM.DrawBackground();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Captures the mouse on the point, hides the cursor and sets transitions to zero so
        /// dragged points follow without animating.
        /// </summary>
        private void DataPoint_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Grid pointGrid = (Grid)sender;

            pointGrid.CaptureMouse();
            System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.None);
            SetDurationForInteractive(0);
        }

        /// <summary>
        /// Only series whose name prefix is "Interactive" are changed; series of other prefixes
        /// keep their own transition duration.
        /// </summary>
        private void SetDurationForInteractive(int ms)
        {
            TimeSpan t = TimeSpan.FromMilliseconds(ms);

            foreach (var item in MainChart.Series)
            {
                if (item is ScatterSeries)
                {
                    ScatterSeries series = item as ScatterSeries;
                    if (series.Name.Split(new[] { '_' })[0] == "Interactive")
                    {
                        series.TransitionDuration = t;
                    }
                }
            }
        }

        /// <summary>
        /// Restarting on each size change means the background is redrawn only after 500 ms pass
        /// with no further resize.
        /// </summary>
        private void PlotArea_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            resizeTimer.Stop();
            resizeTimer.Start();
        }

        private void resizeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopped first so that one burst of resizing produces a single redraw, even though
            // the timer would otherwise repeat.
            resizeTimer.Stop();
            SetBackground();
        }

        /// <summary>
        /// Timer from System.Timers, so Elapsed runs on a pool thread, which is why SetBackground
        /// checks dispatcher access.
        /// </summary>
        private readonly Timer resizeTimer = new Timer(500) { Enabled = false };

        /// <summary>
        /// Shared across every point of every chart; they are frozen in the static constructor so
        /// any thread can use them.
        /// </summary>
        private static readonly SolidColorBrush BlackBrush = new SolidColorBrush(Colors.Black);
        private static readonly SolidColorBrush WhiteBrush = new SolidColorBrush(Colors.White);

        /// <summary>
        /// Hovering raises a point to 0.7 opacity, and leaving drops it to 0.3.
        /// </summary>
        private void DataPoint_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Grid pointGrid = (Grid)sender;
            pointGrid.Opacity = 0.7;
        }

        private void DataPoint_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Grid pointGrid = (Grid)sender;
            pointGrid.Opacity = 0.3;
        }

        /// <summary>
        /// Freezing makes the shared brushes immutable, so they can be shared between elements and
        /// threads.
        /// </summary>
        static CIE_Chart()
        {
            BlackBrush.Freeze();
            WhiteBrush.Freeze();
        }

        /// <summary>
        /// Sets the first child border of a target marker to black for gray points and white for
        /// others. A point with no data or no children keeps its template colours.
        /// </summary>
        private void CIETargetLoaded(object sender, RoutedEventArgs e)
        {
            Grid pointGrid = (Grid)sender;
            ScatterDataPoint point = ((ScatterDataPoint)pointGrid.TemplatedParent);
            MeasureDataPoint info = (MeasureDataPoint)point.DataContext;
            if (pointGrid.Children.Count > 0)
            {
                Border target = (Border)pointGrid.Children[0];

                if (info != null)
                {
                    if (info.IsGray)
                        target.BorderBrush = BlackBrush;
                    else
                        target.BorderBrush = WhiteBrush;
                }
            }
        }


        /// <summary>
        /// The point's visibility follows its IsSet flag. Its fill is built from the point's own
        /// red, green and blue bytes and frozen, giving one brush per point.
        /// </summary>
        private void CIEDataPointLoaded(object sender, RoutedEventArgs e)
        {
            Grid pointGrid = (Grid)sender;
            ScatterDataPoint point = ((ScatterDataPoint)pointGrid.TemplatedParent);
            MeasureDataPoint info = (MeasureDataPoint)point.DataContext;

            BindingOperations.SetBinding(point, UIElement.VisibilityProperty,
                new Binding("IsSet") { Source = info , Converter=new BooleanToVisibilityConverter() });

            if (info != null)
            {
                if (pointGrid.Children.Count > 0)
                {
                    Ellipse datapoint = (Ellipse)pointGrid.Children[0];

                    SolidColorBrush br = new SolidColorBrush(System.Windows.Media.Color.FromRgb(info.PC_Red, info.PC_Green, info.PC_Blue));
                    br.Freeze();
                    datapoint.Fill = br;
                }
            }
        }

        /// <summary>
        /// A new CIE_ChartWindow context supplies GamutChartVM, binds both axes' grid lines to its
        /// GridLines setting and triggers a redraw. Any other value, including null, detaches the
        /// model.
        /// </summary>
        private void UpdateDataContext(object sender, DependencyPropertyChangedEventArgs e)
        {
            CIE_ChartWindow newVM = e.NewValue as CIE_ChartWindow;
            CIE_ChartWindow oldVM = e.OldValue as CIE_ChartWindow;

            if (newVM != null)
            {
                ChartVM = newVM.GamutChartVM;

                BindingOperations.SetBinding(AxisX, DisplayAxis.ShowGridLinesProperty, new Binding("GridLines.EffectiveCheck"));

                BindingOperations.SetBinding(AxisY, DisplayAxis.ShowGridLinesProperty, new Binding("GridLines.EffectiveCheck"));

                SetBackground();
            }
            else
            {
                //Store it.
                bool valueY = AxisY.ShowGridLines;
                // Reading and writing back the current values replaces the grid-line bindings with
                // fixed local values, so the last state stays after the context is gone.
                bool valueX = AxisX.ShowGridLines;

                AxisY.ShowGridLines = valueY;
                AxisX.ShowGridLines = valueX;

                // Both axes fall back to a fixed range of -1000 to 1000.
                AxisY.Minimum = -1000;
                AxisY.Maximum = 1000;

                AxisX.Minimum = -1000;
                AxisX.Maximum = 1000;

                ChartVM = null;
            }
        }

        /// <summary>
        /// Each change of the pair is applied to the matching axis through UpdateX_AxisValues or
        /// UpdateY_AxisValues.
        /// </summary>
        public static readonly DependencyProperty XMinMaxPairProperty =
            DependencyProperty.Register("XMinMaxPair", typeof(RangeAxisMinMaxPair), typeof(CIE_Chart),
            new PropertyMetadata(UpdateX_AxisValues));
        public RangeAxisMinMaxPair XMinMaxPair
        {
            get
            {
                return (RangeAxisMinMaxPair)GetValue(XMinMaxPairProperty);
            }
            set
            {
                SetValue(XMinMaxPairProperty, value);
            }
        }

        public static readonly DependencyProperty YMinMaxPairProperty =
            DependencyProperty.Register("YMinMaxPair", typeof(RangeAxisMinMaxPair), typeof(CIE_Chart),
            new PropertyMetadata(UpdateY_AxisValues));
        public RangeAxisMinMaxPair YMinMaxPair
        {
            get
            {
                return (RangeAxisMinMaxPair)GetValue(YMinMaxPairProperty);
            }
            set
            {
                SetValue(YMinMaxPairProperty, value);
            }
        }

        /// <summary>
        /// A null pair, or an owner that is not a CIE_Chart, leaves the axis unchanged.
        /// </summary>
        static void UpdateY_AxisValues(DependencyObject propertyOwner, DependencyPropertyChangedEventArgs e)
        {
            CIE_Chart source = propertyOwner as CIE_Chart;
            RangeAxisMinMaxPair newVal = (RangeAxisMinMaxPair)e.NewValue;
            if (source != null && newVal != null)
            {
                UpdateAxis(source.AxisY, newVal.Min, newVal.Max);
            }
        }

        static void UpdateX_AxisValues(DependencyObject propertyOwner, DependencyPropertyChangedEventArgs e)
        {
            CIE_Chart source = propertyOwner as CIE_Chart;
            RangeAxisMinMaxPair newVal = (RangeAxisMinMaxPair)e.NewValue;
            if (source != null && newVal != null)
            {
                UpdateAxis(source.AxisX, newVal.Min, newVal.Max);
            }
        }

        /// <summary>
        /// Picks the assignment order so the axis never holds a minimum above its maximum between
        /// the two writes. With current range 0 to 1 and new range 2 to 3, the test 2 &lt; 1 fails,
        /// so Maximum is set to 3 before Minimum becomes 2. With new range -1 to 0.5, the test -1
        /// &lt; 1 holds, so Minimum goes first. If either new bound is null, nothing is changed.
        /// </summary>
        static void UpdateAxis(LinearAxis axis, double? min, double? max)
        {
            bool prepend = true;
            if (axis.Maximum != null && min != null)
                prepend = min < axis.Maximum;
            else
                if (axis.Minimum != null && max != null)
                    prepend = !(max > axis.Minimum);

            if (min != null && max != null)
            {
                if (prepend)
                {
                    axis.Minimum = min;
                    axis.Maximum = max;
                }
                else
                {
                    axis.Maximum = max;
                    axis.Minimum = min;
                }
            }
        }
    }
}
