/*
 * Extends an action command with its container, the application and IO contexts and an async flag.
 * It also adds completion callbacks and a Validate check.
 */
using System.Threading;

using Cal.CalIO;

namespace CalMAN_Workflow
{
    public interface IAppAction : IAppActionCommand
    {
        AppActionContainer Container { get; }

        CalAppContext CurrentAppContext { get; }

        CalContext IO_Context { get; }

        bool Async { get; }

        SendOrPostCallback CompletedCallback { get; }

        SendOrPostCallback CopyAndClearCallback();

        bool Validate();
    }
}
