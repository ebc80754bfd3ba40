/*
 * Hosts license settings as a workflow child window registered as LICENSING. No separate view
 * model is built; the window exposes the context it was created with.
 */
namespace CalMAN_Workflow
{
    using Cal.CalIO;

    public class LicenseSettingsWindow : ChildWindow, ILicenseSettingsDataContext
    {
        /// <summary>
        /// A copy of the context the window was created with.
        /// </summary>
        public ChildWindowBaseVM LicenseContext { get; private set; }

        //////////////////////////
        #region ChildWindow Interface

        public LicenseSettingsWindow(ChildWindowBaseVM childContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData) : base(childContext, ChildWindowTypes.LICENSING, parent, restoreData, new ChartSubType[] { ChartSubType.Workflow }, Cal.CalIO.RunType.WorkflowNode)
        {
            // Keeps the same object passed to the base constructor, so bindings reach the child
            // context directly.
            LicenseContext = childContext;
        }

        #endregion //ChildWindow Interface
        //
        //////////////////////////
    }
}
