/*
 * Builds the view model for a CCT chart. Each measured point's CCT value is plotted against its
 * label on a category axis, and one horizontal trend line marks the target CCT. The target is a
 * dependency property bound to the gamut white-point CCT option of the window context. Each change
 * to it replaces the trend line list through the static change callback.
 */
using System;
using System.Collections.Generic;
using Cal.CalIO;
using System.Drawing;
using System.Data.SqlClient;
using System.IO;
using System.ComponentModel;
using System.Linq.Expressions;
using CalBinding;
namespace CalMAN_Workflow
{
    public class CCT_VM : BaseChartVM, IBarLineColumnVM
    {
        public static readonly SimpleDependencyProperty CCT_TargetProperty =
            SimpleDependencyProperty.Register(
                "CCT_Target", typeof(double), typeof(CCT_VM),
                new PropertyChangedCallback(UpdateTrendLine), null);

        public IBaseLineChartWindow LineChartWindow { get { return ChartWindow as BaseLineChartWindow; } }
        public CCTWindow WindowData { get { return ChartWindow as CCTWindow; } }

        public CCT_VM( CCTWindow ownerWindow, ChildWindowBaseVM windowContext)
            : base(ownerWindow, windowContext)
        {
            SetMeasured();

            // When the bound option supplies a new value, UpdateTrendLine runs and rebuilds
            // TrendLines, so the constructor makes no explicit SetTrendLine call.
            SetBinding(CCT_TargetProperty, new Binding
            {
                Source = this,
                Path = new PropertyPath("ChildWindowContext.ChildCalContext.Options.GamutWhitePoint_CCT")
            });
        }

        public double CCT_Target
        {
            get { return (double)GetValue(CCT_TargetProperty); }
            set { SetValue(CCT_TargetProperty, value); }
        }

        private static void UpdateTrendLine(SimpleDependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CCT_VM cctVM = d as CCT_VM;
            if (cctVM != null)
            {
                cctVM.SetTrendLine();
            }
        }

        protected override AxisType GetXAxisType()
        {
            return AxisType.Category;
        }

        public void SetTrendLine()
        {
            // Replaces the whole list rather than editing it, so anything watching TrendLines sees
            // a new instance. For example, a CCT_Target of 6500 gives one goldenrod line at 6500.
            TrendLines = new List<TrendLineInfo>() { new TrendLineInfo(CCT_Target, Color.Goldenrod) };
        }

        public override void SetTargets()
        {

        }

        public override void SetMeasured()
        {
            string dataPath = "";
            Expression<Func<MeasureDataPoint, double>> dataExpression = null;
            string nextDataPath = "Label";
            bool checkState = WindowData.SinglePoint.EffectiveCheck;

            // The series source path depends on whether single-point mode is effectively checked.
            // Labels come from each point's Label and values from its CCT.
            dataPath = GetRunTypeDataPath(checkState);

            ChartStyle seriesType = LineChartWindow.ChartStyleProp.SelectedChartStyle;
            dataExpression = point => point.CCT;
            MeasuredBindings = new List<SeriesBindingInfo>()
                {
                    new SeriesBindingInfo(
                        ChildWindowContext, dataPath, nextDataPath, dataExpression, new SeriesColorByMeasuredPointColor(Color.FromArgb(150,150,150)))
                        {
                            SeriesDisplayType = seriesType
                        }
                };


        }
        public int LogBase
        {
            get { return 10; }
        }
    }
}
