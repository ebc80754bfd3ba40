/*
 * Hosts logging output as a workflow child window registered as LOGGING. Its view model is built
 * from the child context.
 */
namespace CalMAN_Workflow
{
    using Cal.CalIO;

    public class LoggingWindow : ChildWindow, ILoggingDataContext
    {
        public LoggingVM LogVM { get; private set; }

        public LoggingWindow(ChildWindowBaseVM childContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData) : base(childContext, ChildWindowTypes.LOGGING, parent, restoreData, new ChartSubType[] { ChartSubType.Workflow }, Cal.CalIO.RunType.WorkflowNode)
        {
            LogVM = new LoggingVM(childContext);
        }

        /// <summary>
        /// Adds no restore steps of its own, so saved state is restored entirely by the base
        /// window.
        /// </summary>
        public override void RestoreChildWindow2(ChildWindowSaved restoreData)
        {
            base.RestoreChildWindow2(restoreData);
        }
        
    }
}
