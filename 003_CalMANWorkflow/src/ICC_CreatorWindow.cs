/*
 * Hosts the ICC creator as a workflow child window registered as ICC_CREATOR. Its view model is
 * built from the inner app context and is released on the native disposal path rather than the
 * managed one.
 */
namespace CalMAN_Workflow
{
    using Cal.CalIO;

    public class ICC_CreatorWindow : ChildWindow, IiccCreatorDataContext
    {
        //////////////////////////
        #region ChildWindow Interface

        public ICC_CreatorVM ICC_VM { get; private set; }

        public ICC_CreatorWindow(ChildWindowBaseVM theAppContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData) : 
            base(theAppContext, ChildWindowTypes.ICC_CREATOR, parent, restoreData, new ChartSubType[] { ChartSubType.Workflow }, Cal.CalIO.RunType.WorkflowNode)
        {
            // Unlike the gamut editor, this passes the TheAppContext inside the child context
            // rather than the child context itself.
            ICC_VM = new ICC_CreatorVM(theAppContext.TheAppContext);
        }

        protected override void DisposeNative()
        {
            base.DisposeNative();
            // Called after the base native cleanup has run.
            ICC_VM.Dispose();
        }

        #endregion //ChildWindow Interface
        //
        //////////////////////////
    }
}
