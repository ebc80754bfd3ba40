namespace CalMAN_Workflow
{
    /// <summary>
    /// Handles the LINK agent. LinkActions has only NOACTION, so a link action does nothing.
    /// </summary>
    public class LinkActionAgent : ActionBase
    {
        public static void ExecuteLinkCommand(IAppAction action)
        {
        }
    }
}
