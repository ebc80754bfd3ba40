/*
 * Hosts the gamut target editor as a workflow child window registered as GAMUT_EDITOR. It owns a
 * view model built from the child context, and releases it when the window's managed resources are
 * disposed.
 */
namespace CalMAN_Workflow
{
    using Cal.CalIO;

    public class GamutTargetEditorWindow : ChildWindow, IGamutTargetDataContext
    {
        //////////////////////////
        #region ChildWindow Interface

        public GamutTargetEditorVM GamutVM { get; private set; }

        public GamutTargetEditorWindow(ChildWindowBaseVM theAppContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData) :
            base(theAppContext, ChildWindowTypes.GAMUT_EDITOR, parent, restoreData, new ChartSubType[] { ChartSubType.Workflow }, Cal.CalIO.RunType.WorkflowNode)
        {
            GamutVM = new GamutTargetEditorVM(theAppContext);
        }

        protected override void DisposeManaged()
        {
            base.DisposeManaged();

            // Runs after the base cleanup, so the view model is still alive while the base window
            // tears down.
            GamutVM.Dispose();
        }

        #endregion //ChildWindow Interface
        //
        //////////////////////////
    }
}
