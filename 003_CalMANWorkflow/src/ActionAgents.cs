using Cal.CalIO;

namespace CalMAN_Workflow
{
    public enum ActionAgents
    {
        /// <summary>
        /// NOAGENT is 0, so an unset field means no agent.
        /// </summary>
        NOAGENT = 0,
        DATASET,
        METER,
        SOURCE,
        DISPLAYACTION,
        WORKFLOW,
        OPTIONS,
        APPLICATION_SHELL,
        LINK,
        OUTPUT,
        /// <summary>
        /// Output commands of the console (READXYZ, READSPECTRUM, WRITELINE); the queue runs none.
        /// </summary>
        Misc
    }
}
