/*
 * Declares four event handler delegate types, each taking the sender as object and a matching
 * event-args type, the usual .NET event signature.
 */
namespace CalMAN_Workflow
{
    public delegate void ProfileModeChangedEventHandler(object sender, ProfileModeChangedEventArgs e);

    public delegate void ReportRequestEventHandler(object sender, ReportRequestEventArgs e);

    public delegate void WorkflowChildSelectRequestEvent(object sender, WorkflowChildSelectRequestEventArgs e);

    public delegate void WorkflowElementSelctionChangedEvent(object sender, WorkflowElementSelctionChangedEventArgs e);
}
