/*
 * Builds a workflow child window registered as PASS_FAIL_LOGIC from two property panels: boolean
 * pass/fail logic and a label. Each panel is restored from the saved data and then added to the
 * base window's property list.
 */
namespace CalMAN_Workflow
{
    using Cal.CalIO;



    public class PassFailWindow : ChildWindow
    {

        public LabelProperty LabelProp { get; private set; }
        public GenericBoolLogicProperty PassFailProp { get; private set; }


        public PassFailWindow(ChildWindowBaseVM childContext, DataHistoryReportPageBase workflowParent, ChildWindowSaved savedData) : base(childContext, ChildWindowTypes.PASS_FAIL_LOGIC, workflowParent, savedData, new ChartSubType[] { ChartSubType.Workflow }, Cal.CalIO.RunType.WorkflowNode)
        {

            // Receives the saved data in its constructor, while the label below is restored
            // through a separate RestoreData call after construction.
            PassFailProp = new GenericBoolLogicProperty(childContext, savedData);
            
			LabelProp = new LabelProperty();
			LabelProp.RestoreData(savedData);

            // Adding pass/fail before the label sets their order in the base property list.
            _Properties.Add((PropertiesControlVM)PassFailProp);
			_Properties.Add((PropertiesControlVM)LabelProp);
        }

        protected override void DisposeManaged()
        {
            base.DisposeManaged();
        }        
        
    }
}
