/*
 * Holds a cancel flag that several queued actions can share.
 */
namespace CalMAN_Workflow
{
    public class AppActionContainer
    {
        public bool IsCancled { get; set; }
    }
}
