namespace CalMAN_Workflow
{
    /// <summary>
    /// A page of a report. Its panels take their data from the report's sources, so it has no
    /// context of its own; it prints only while its visibility statement is true.
    /// </summary>
    public class ReportPage : DataHistoryReportPageBase, IVisibilityWorkflowComponent
    {
        public VisibilityBoolLogicProperty VisibilityProp { get; private set; }

        public bool HasVisibleChildren { get { return true; } }

        public ReportPage(XML_DataHistory savedData, CalAppContext mainAppContext, Report parent)
            : base(mainAppContext, parent, savedData)
        {
            InitContextComponents(savedData);
        }

        public override void InitContextComponents(IWorklfowComponent_XML savedData)
        {
            base.InitContextComponents(savedData);
            VisibilityProp = new VisibilityBoolLogicProperty(MainAppContext, ParentWorkflow, this);
            if (savedData != null) { VisibilityProp.RestoreData(savedData.Properties); }
            _Properties.Add(VisibilityProp);
        }

        public override XML_DataHistory GetSaveData(WorkflowSaveRestoreTypes saveType)
        {
            return GetBaseSaveData(XML_DataHistoryType.ReportPage);
        }

        public override void ClearData()
        {
        }

        public override Cal.CalIO.CalContext GetSelectedContext()
        {
            return MainAppContext.CurrentIOContext;
        }
    }
}
