using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Brightness chart: the normalised target and measured luminance of each point, drawn by BrightnessVM.
    /// </summary>
    public class BrightnessWindow : BaseLineChartWindow
    {
        public BrightnessWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
            : base(newContext,
                    ChildWindowTypes.BRIGHTNESS,
                    parent,
                    new AxisProperty(false, true, new ZeroRootedAxis(1.0) { StepDownValues = new double[] { 0.1, 0.5, 1.0, 1.5 }, IncrementsAboveMax = 0.5 }),
                    restoreData,
                    new ChartSubType[] { ChartSubType.BRIGHTNESS },
                    new RunType[] { RunType.GrayScale })
        {
            SetScale();
        }

        protected override IBarLineColumnVM GetLineChartVM()
        {
            return new BrightnessVM(this, childWindowContext);
        }
    }
}
