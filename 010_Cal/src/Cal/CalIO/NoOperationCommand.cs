/*
 * An IDisplayIOCommand that does nothing when executed and is never long-running.
 */
namespace Cal.CalIO
{
    public class NoOperationCommand : IDisplayIOCommand
    {
        public bool IsLongRunning { get { return false; } }

        public NoOperationCommand()
        {
        }

        public void Execute(CalDisplay myDisplay)
        {
        }
    }
}
