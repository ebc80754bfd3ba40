using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Correlated colour temperature chart: the CCT of each point against the target line, drawn by
    /// CCT_VM.
    /// </summary>
    public class CCTWindow : BaseLineChartWindow
    {
        public CCTWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
            : base(newContext,
                    ChildWindowTypes.CCT,
                    parent,
                    new AxisProperty(false, true, new AutoRangeAxis()),
                    restoreData,
                    new ChartSubType[] { ChartSubType.NOSUBTYPE },
                    new RunType[] { RunType.GrayScale })
        {
            SetScale();
        }

        protected override IBarLineColumnVM GetLineChartVM()
        {
            return new CCT_VM(this, childWindowContext);
        }
    }
}
