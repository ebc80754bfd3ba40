using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Panel of the display matching tool; the work is in its DisplayMatchingVM.
    /// </summary>
    public class DisplayMatchingWindow : ChildWindow, IDisplayMatchingDataContext
    {
        public DisplayMatchingVM MatchingVM { get; private set; }

        public DisplayMatchingWindow(ChildWindowBaseVM childContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
            : base(childContext, ChildWindowTypes.DISPLAY_MATCHING_TOOL, parent, restoreData, new ChartSubType[] { ChartSubType.Workflow }, RunType.WorkflowNode)
        {
            MatchingVM = new DisplayMatchingVM(childContext);
        }

        protected override void DisposeManaged()
        {
            base.DisposeManaged();
            MatchingVM.Dispose();
        }
    }
}
