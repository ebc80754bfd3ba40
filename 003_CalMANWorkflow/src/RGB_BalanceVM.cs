/*
 * View model for the RGB balance chart. It plots red, green and blue series from the run's
 * measurements, using either absolute values or percentages depending on AbsoluteRelProp's
 * SelectedRefType. The constructor hooks that property's change event and builds the measured
 * series once. SetTargets is empty, so this chart sets no target series. Whether the run is an
 * 11-point or 256-point staircase decides both the X label and, together with SinglePoint and the
 * chart style, the X axis type.
 */
using Cal.CalIO;
using CalBinding;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    internal class RGB_BalanceVM : BaseChartVM, IBarLineColumnVM
    {
        #region Properties
        public IBaseLineChartWindow LineChartWindow
        {
            get { return ChartWindow as BaseLineChartWindow; }
        }

        public RGB_BalanceWindow WindowData
        {
            get { return ChartWindow as RGB_BalanceWindow; }
        }
        #endregion //Properties

        #region Constructors
        public RGB_BalanceVM(RGB_BalanceWindow ownerWindow, ChildWindowBaseVM windowContext) : base(ownerWindow, windowContext)
        {
            WindowData.AbsoluteRelProp.PropertyChanged += AbsoluteRelProp_PropertyChanged;
            SetMeasured();
            SetTargets();
        }

        private void AbsoluteRelProp_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a SelectedRefType change rebuilds, since that alone switches the accessors
            // between absolute and percent.
            if (e.PropertyName == "SelectedRefType")
            {
                SetMeasured();
            }
        }
        #endregion //Constructors

        #region Methods
        protected override AxisType GetXAxisType()
        {
            bool bSinglePoint = WindowData.SinglePoint.EffectiveCheck;
            bool bIsStimulusModel = WindowData.RunTypeProp.CurrentRunType == RunType.Staircase_11_Pt
                || WindowData.RunTypeProp.CurrentRunType == RunType.Staircase_256_Pt;
            bool bIsLineStyle = LineChartWindow.ChartStyleProp.SelectedChartStyle == ChartStyle.LINE;

            // Range only when all three hold. For example, a multi-point line chart of a 256-point
            // staircase gets a range axis, while the same run shown as bars, or in single-point
            // mode, gets a category axis.
            if (!bSinglePoint && bIsLineStyle && bIsStimulusModel)
            {
                return AxisType.Range;
            }
            else
            {
                return AxisType.Category;
            }
        }

        /// <summary>
        /// Empty, so TargetBindings is never assigned here.
        /// </summary>
        public override void SetTargets()
        {
        }

        public override void SetMeasured()
        {
            string strPath;
            Expression<Func<MeasureDataPoint, double>> pyAccessorR;
            Expression<Func<MeasureDataPoint, double>> pyAccessorG;
            Expression<Func<MeasureDataPoint, double>> pyAccessorB;
            String sXLabel;

            // Staircase runs place points by stimulus percentage; every other run type uses the
            // point's Label.
            if (WindowData.RunTypeProp.CurrentRunType == RunType.Staircase_11_Pt
                || WindowData.RunTypeProp.CurrentRunType == RunType.Staircase_256_Pt)
            {
                sXLabel = "UnitStimulusPercent";
            }
            else
            {
                sXLabel = "Label";
            }

            var bSinglePoint = WindowData.SinglePoint.EffectiveCheck;
            strPath = this.GetRunTypeDataPath(bSinglePoint);
            pyAccessorR = null;
            pyAccessorG = null;
            pyAccessorB = null;

            // Absolute selects the absolute channel values; any other Reference value falls to the
            // percent accessors.
            if (WindowData.AbsoluteRelProp.SelectedRefType == Reference.Absolute)
            {
                pyAccessorR = point => point.RedAbsolute;
                pyAccessorG = point => point.GreenAbsolute;
                pyAccessorB = point => point.BlueAbsolute;
            }
            else
            {
                pyAccessorR = point => point.Percent_Red;
                pyAccessorG = point => point.Percent_Green;
                pyAccessorB = point => point.Percent_Blue;
            }

            // Each channel is requested separately with its own fixed colour, using the same path,
            // X label, single-point flag and chart style.
            var redSeries = this.GetSeriesByRunType(this.ChildWindowContext, sXLabel, pyAccessorR, bSinglePoint, new UniformSeriesColor(System.Drawing.Color.Red), LineChartWindow.ChartStyleProp.SelectedChartStyle);
            var greenSeries = this.GetSeriesByRunType(this.ChildWindowContext, sXLabel, pyAccessorG, bSinglePoint, new UniformSeriesColor(System.Drawing.Color.Green), LineChartWindow.ChartStyleProp.SelectedChartStyle);
            var blueSeries = this.GetSeriesByRunType(this.ChildWindowContext, sXLabel, pyAccessorB, bSinglePoint, new UniformSeriesColor(System.Drawing.Color.Blue), LineChartWindow.ChartStyleProp.SelectedChartStyle);

            var newBindings = new List<SeriesBindingInfo>();
            // Appended red, then green, then blue, so the series keep that order in the published
            // list.
            newBindings.AddRange(redSeries);
            newBindings.AddRange(greenSeries);
            newBindings.AddRange(blueSeries);

            this.MeasuredBindings = newBindings;
        }

        /// <summary>
        /// Constant 10; this view model has no log-axis option that changes it.
        /// </summary>
        public int LogBase
        {
            get { return 10; }
        }
        #endregion //Methods
    }
}
