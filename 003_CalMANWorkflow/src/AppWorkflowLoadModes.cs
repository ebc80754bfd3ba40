/*
 * Declares the three ways a workflow can be loaded: none, the last one, or a specific one.
 */
namespace CalMAN_Workflow
{
    public enum AppWorkflowLoadModes
    {
        NoWorkflow,
        LoadLast,
        LoadSpecific
    }


}
