/*
 * Line chart window for gamma, limited to uniformity and grayscale runs, with a Breakout check box
 * restored from saved data. Its Y axis is a RangeTargetAxis whose target range SetScale refreshes
 * from the chart view model before the base scaling runs.
 */
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    public class GammaWindow : BaseLineChartWindow
    {
        public CheckBoxProperty Breakout { get { return _Breakout; } }
        private readonly CheckBoxProperty _Breakout = new CheckBoxProperty(CheckBoxTypes.BREAKOUT);

        public GammaWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
            : base(newContext, ChildWindowTypes.GAMMA, parent, new AxisProperty(false, true, new RangeTargetAxis(2.2, 0.8, 0.2) { AbsoluteMin = 0.0 }), restoreData,
            new ChartSubType[] { ChartSubType.POINT, ChartSubType.ABSOLUTE_POINT, ChartSubType.GammChart_PQ, ChartSubType.PQ_Diff },
            new RunType[] { RunType.Uniformity, RunType.GrayScale })
        {
            Breakout.RestoreData(restoreData);
            CheckBoxProps.CheckBoxes.Add(Breakout);
            SubTypeProps.PropertyChanged += SubTypeProps_PropertyChanged;
        }

        protected override IBarLineColumnVM GetLineChartVM()
        {
            return new GammaVM(this, childWindowContext);
        }

        private void SubTypeProps_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedSubType")
            {
            }
        }

        protected override void SetScale()
        {
            double min, max;
            bool rangeValid = false;
            // Bar style sizes the axis from measured values, passing true; every other style sizes
            // it from target values.
            if (ChartStyleProp.SelectedChartStyle != ChartStyle.BAR)
                rangeValid = CurrentChartVM.GetTargetMinMax_(out min, out max);
            else
                rangeValid = CurrentChartVM.GetMeasuredMinMax_(out min, out max, true);
            // If the view model reports no valid range, the axis keeps its previous target range.
            if (rangeValid)
            {
                // Relies on YAxisLogic still being the RangeTargetAxis set in the constructor; no
                // code in this class replaces it.
                RangeTargetAxis axis = AxisProp.YAxisLogic as RangeTargetAxis;
                axis.SetTargetRangeMinMax(min, max);
            }
            base.SetScale();
        }
    }
}
