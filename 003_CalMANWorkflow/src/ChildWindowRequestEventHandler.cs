/*
 * Declares the handler through which a ChildWindow sends a ChildWindowRequestEventArgs.
 */
namespace CalMAN_Workflow
{
    public delegate void ChildWindowRequestEventHandler(ChildWindow sender, ChildWindowRequestEventArgs e);
}
