/*
 * A display command marked long-running whose execution only calls Init_LUT_CMS on the given
 * display.
 */
namespace Cal.CalIO
{
    class Reset_Full_Command : IDisplayIOCommand
    {
        public bool IsLongRunning
        {
            get { return true; }
        }

        public void Execute(CalDisplay myDisplay)
        {
            myDisplay.Init_LUT_CMS();
        }
    }
}
