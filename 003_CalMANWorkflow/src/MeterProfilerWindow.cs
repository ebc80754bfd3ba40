/*
 * Hosts the meter profiler as a workflow child window registered as METER_PROFILER. It builds its
 * view model from the inner app context and disposes it together with the window's managed
 * resources.
 */
namespace CalMAN_Workflow
{
    using Cal.CalIO;

    public class MeterProfilerWindow : ChildWindow, IMeterProfilerDataContext
    {
        /// <summary>
        /// The MP_ViewModel for the window.
        /// </summary>
        public MeterProfilerVM ProfilerVM { get; private set; }

        /////////////////////////////
        #region Constructor(s)

        public MeterProfilerWindow(ChildWindowBaseVM childWindowBaseVM, DataHistoryReportPageBase parent, ChildWindowSaved restoreData) : base(childWindowBaseVM, ChildWindowTypes.METER_PROFILER, parent, restoreData, new ChartSubType[] { ChartSubType.Workflow }, Cal.CalIO.RunType.WorkflowNode)
        {
            // The view model takes TheAppContext from the child context, not the child context
            // itself.
            ProfilerVM = new MeterProfilerVM(childWindowBaseVM.TheAppContext);
        }

        #endregion //Constructor(s)
        //
        /////////////////////////////

        #region ChildWindow Interface

        protected override void DisposeManaged()
        {
            base.DisposeManaged();
            // Disposed after the base cleanup, so the view model outlives the base teardown.
            ProfilerVM.Dispose();
        }

        #endregion //ChildWindow Interface
    }
}
