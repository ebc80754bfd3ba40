/*
 * Describes an action command as an agent, a command name, and parsed and raw parameter arrays.
 */
namespace CalMAN_Workflow
{
    public interface IAppActionCommand
    {
        ActionAgents Agent { get; }

        string Command { get; }

        string[] Parameters { get; }

        string[] RawParameters { get; }
    }
}
