/*
 * Builds the measured and target series for a gamut luminance chart, plotted against each point's
 * "Label" on a category axis. The reference-type setting picks the measured value: Y_Absolute for
 * absolute and Yn otherwise. Only the absolute reference gets a target series, Target_Yn. A change
 * of reference type rebuilds both lists, and both come from GetSeriesByRunType with the window's
 * single-point and chart-style settings.
 */
using Cal.CalIO;
using System.Collections.Generic;
using System;
using System.Linq.Expressions;
using System.Drawing;
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    public class GamutLuminanceVM : BaseChartVM,IBarLineColumnVM 
    {
        #region Presenter Properties

        public IBaseLineChartWindow LineChartWindow
        {
            get { return ChartWindow as BaseLineChartWindow; }
        }

        public GamutLuminanceWindow WindowData
        {
            get { return ChartWindow as GamutLuminanceWindow; }
        }

        #endregion

        public GamutLuminanceVM(GamutLuminanceWindow ownerWindow, ChildWindowBaseVM windowContext) : base(ownerWindow, windowContext)
        {
            WindowData.AbsoluteRelProp.PropertyChanged += AbsoluteRelProp_PropertyChanged;
            SetMeasured();
            SetTargets();

        }

        /// <summary>
        /// Both lists are rebuilt because the reference type decides the measured property and
        /// whether any target series exists.
        /// </summary>
        void AbsoluteRelProp_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedRefType")
            {
                SetMeasured();
                SetTargets();
            }
        }
        /// <summary>
        /// Points are labelled rather than numeric, so the x axis is always Category.
        /// </summary>
        protected override AxisType GetXAxisType()
        {
            return AxisType.Category;
        }
        public override void SetTargets()
        {
            Expression<Func<MeasureDataPoint, double>> targetDepPath = null;
            string chartIndep = "Label";
            bool isSinglePoint = WindowData.SinglePoint.EffectiveCheck;
            ChartStyle selectedStyle = LineChartWindow.ChartStyleProp.SelectedChartStyle;

            // Targets are yellow under LINE style and gray under every other style.
            Color clr = selectedStyle == ChartStyle.LINE ? Color.Yellow : Color.Gray;

            // Only the absolute reference shows a target; relative leaves the target list empty.
            if (WindowData.AbsoluteRelProp.SelectedRefType == Reference.Absolute)
            {
                targetDepPath = point => point.Target_Yn;
                TargetBindings = GetSeriesByRunType(ChildWindowContext, chartIndep, targetDepPath, isSinglePoint,  new UniformSeriesColor(clr), selectedStyle);
            }
            else
            {
                targetDepPath = point => point.Target_Yn;
                TargetBindings = new List<SeriesBindingInfo>();
            }
        }

        public override void SetMeasured()
        {
            
            Expression<Func<MeasureDataPoint, double>> depPath = null;
            string chartIndep = "Label";
            bool isSinglePoint = WindowData.SinglePoint.EffectiveCheck;
            ChartStyle selectedStyle = LineChartWindow.ChartStyleProp.SelectedChartStyle;

            // Example: Absolute binds Y_Absolute; any other reference binds the normalised Yn.
            if (Reference.Absolute == WindowData.AbsoluteRelProp.SelectedRefType)
                depPath = point => point.Y_Absolute;
            else
                depPath = point => point.Yn;

            MeasuredBindings = GetSeriesByRunType(ChildWindowContext, chartIndep, depPath, isSinglePoint, null, selectedStyle);
        }
    }
}
