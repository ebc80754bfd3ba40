using System;
using System.Linq;
using CalMAN_Workflow;

namespace CalUI
{
    /// <summary>
    /// An agent of the action language, with the commands it takes, as the action creator offers
    /// them: AGENT.Command.
    /// </summary>
    public class ActionableObject
    {
        public ActionableObject(ActionAgents agent, Type commands)
        {
            Command = agent.ToString();
            ObjectActions = Enum.GetNames(commands).Select(name => new aoAction(name)).ToArray();
        }

        public string Command { get; private set; }

        public aoAction[] ObjectActions { get; private set; }

        public override string ToString()
        {
            return Command;
        }

        /// <summary>
        /// The agents the action queue runs, each with its command enumeration.
        /// </summary>
        public static ActionableObject[] GetActions()
        {
            return new[]
            {
                new ActionableObject(ActionAgents.DATASET, typeof(DataSetActions)),
                new ActionableObject(ActionAgents.METER, typeof(MeterActions)),
                new ActionableObject(ActionAgents.SOURCE, typeof(SourceActions)),
                new ActionableObject(ActionAgents.DISPLAYACTION, typeof(DisplayActions)),
                new ActionableObject(ActionAgents.WORKFLOW, typeof(WorkflowActions)),
                new ActionableObject(ActionAgents.OPTIONS, typeof(OptionActions)),
                new ActionableObject(ActionAgents.APPLICATION_SHELL, typeof(ApplicationShellActions)),
                new ActionableObject(ActionAgents.LINK, typeof(LinkActions)),
            };
        }
    }

    /// <summary>
    /// One command of an agent.
    /// </summary>
    public class aoAction
    {
        public aoAction(string command)
        {
            Command = command;
        }

        public string Command { get; private set; }

        public override string ToString()
        {
            return Command;
        }
    }
}
