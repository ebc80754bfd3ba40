namespace CalMAN_Workflow
{
    /// <summary>
    /// WORKFLOW.EXPORT_SKY_CDF: exports the current workflow with its data as a .cdfx file.
    /// </summary>
    public static class BrinoRiaAction
    {
        public static void DoExport(CalAppContext appContext)
        {
            appContext.SaveAsWorkflowWithData();
        }
    }
}
