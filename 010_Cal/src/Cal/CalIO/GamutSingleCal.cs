using CalAppPlatform;

namespace Cal.CalIO
{
    /// <summary>
    /// Class to represent a single command within the struct of a composable command.
    /// Used to get the measurements from the seperate parts of one command, in that all need to use the same measurements.
    /// </summary>
    public class GamutSingleCal : DisplayCommand
    {
        internal IGamutSingleCommand CalElement { get; private set; }

        internal GamutSingleCal() { }

        /// <summary>
        /// Must be called before any other member is used; every override below dereferences
        /// CalElement.
        /// </summary>
        internal void SetCalElement(IGamutSingleCommand containedCommand) { CalElement = containedCommand; }

        public override DisplayCommandTypes DisplayCommandType
        {
            get { return DisplayCommandTypes.SetGamutSingle; }
        }

        internal override RunType RunType
        {
            get { return this.CalElement.GamutRunType; }
        }

        public override void SetMeasuredState(CalDisplay display)
        {
            CalElement.SetMeasuredState(display);
        }

        internal override bool IsInitialized
        {
            get { return this.CalElement.IsInitialized; }
        }

        public override bool Completed
        {
            get { return CalElement.Completed; }
        }

        public override bool CompletedSuccessfully
        {
            get { return CalElement.CompletedSuccessfully; }
        }

        internal override int[] CurrentReadPositions()
        {
            return CalElement.CurrentReadPositions();
        }

        /// <summary>
        /// A new IO command wraps the same element each call, so all parts of the single command
        /// share one set of measurements.
        /// </summary>
        internal override IDisplayIOCommand GetCurrentIOCommand()
        {
            return new SetSingleGamut(CalElement);
        }
    }
}
