/*
 * Hosts the Disc IR editor as a workflow child window. The base constructor registers it as a
 * DISC_IR_EDITOR window that charts only the Workflow subtype under a WorkflowNode run. The window
 * exposes its editor view model through the data context interface it implements.
 */
namespace CalMAN_Workflow
{
    using Cal.CalIO;

    public class Disc_IR_EditorWindow : ChildWindow, IDisc_IR_EditorDataContext
    {

        /// <summary>
        /// The Disc IR Editor View Model for the window.
        /// </summary>
        public Disc_IR_EditorVM DiscEditorVM { get; private set; }

		//////////////////////////////
		#region Constructor(s)
		public Disc_IR_EditorWindow(ChildWindowBaseVM theAppContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData) :
            base(theAppContext, ChildWindowTypes.DISC_IR_EDITOR, parent, restoreData, new ChartSubType[] { ChartSubType.Workflow }, Cal.CalIO.RunType.WorkflowNode)
        {
            // The view model gets the whole child-window context, not its inner app context, and
            // is created only after the base constructor has finished setting up the window.
            DiscEditorVM = new Disc_IR_EditorVM(theAppContext);
        }
		#endregion //Constructor
		//
		/////////////////////////////

		//////////////////////////
		#region ChildWindow interface

		protected override void DisposeManaged()
		{
			base.DisposeManaged();
		}

        #endregion //ChildWindow interface
        //
        //////////////////////////
    }
}
