/*
 * Wraps one grayscale adjustment component as a DisplayCommand. Every state query, measurement,
 * read position and completion check is forwarded to the contained element, and each IO request
 * returns a new SetGrayscaleIOCommand for that element.
 */
namespace Cal.CalIO
{
    // The whole purpose of this class is to allow for the typeof(GrayscaleSingleCal) checks to pass in process alerts
    public class GrayscaleSingleCal : DisplayCommand
    {
        internal IGrayscaleSingleComponent CalElement { get; private set; }

        internal GrayscaleSingleCal()
        {

        }

        /// <summary>
        /// Must be called before any other member is used, because every override dereferences
        /// CalElement.
        /// </summary>
        internal void SetCalElement(IGrayscaleSingleComponent containedCommand)
        {
            this.CalElement = containedCommand;
        }

        public override DisplayCommandTypes DisplayCommandType => DisplayCommandTypes.SetGrayscaleSingle;

        internal override RunType RunType => RunType.GrayScale;

        public override void SetMeasuredState(Cal.CalIO.CalDisplay display)
        {
            this.CalElement.SetMeasuredState(display);
        }

        internal override bool IsInitialized => this.CalElement.IsInitialized;

        public override bool Completed => this.CalElement.Completed;

        public override bool CompletedSuccessfully => this.CalElement.CompletedSuccessfully;

        internal override int[] CurrentReadPositions()
        {
            return this.CalElement.CurrentReadPositions();
        }

        internal override IDisplayIOCommand GetCurrentIOCommand()
        {
            return new SetGrayscaleIOCommand(this.CalElement);
        }
    }

}
