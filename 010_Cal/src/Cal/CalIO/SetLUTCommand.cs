/*
 * Carries a single intensity for one channel at one LUT level and writes it to the display on
 * Execute. Red, green and blue go to their own setters, and White goes to the gamma setter. The
 * updateNow flag is passed through unchanged.
 */
namespace Cal.CalIO
{
    class SetLUTCommand:IDisplayIOCommand        
    {
        int level;
        LuminanceTypes channelToUpdate;
        double intesity;
        bool updateNow;

        public bool IsLongRunning { get { return false; }  }

        public SetLUTCommand(LuminanceTypes luminanceChannel,int level , double intesity, bool updateNow)
       {
            channelToUpdate = luminanceChannel;
            this.level = level;
            this.intesity = intesity;
            this.updateNow = updateNow;
        }

        public void Execute(CalDisplay myDisplay)
        {
            // Any other channel, such as All, Mono or RGB_G, reaches default, so a command built
            // with one of them does nothing.
            switch (channelToUpdate)
            {
                case LuminanceTypes.Red:
                    myDisplay.SetRed(level, intesity, updateNow);
                    break;
                case LuminanceTypes.Green:
                    myDisplay.SetGreen(level, intesity, updateNow);
                    break;
                case LuminanceTypes.Blue:
                    myDisplay.SetBlue(level, intesity, updateNow);
                    break;
                case LuminanceTypes.White:
                    myDisplay.SetGamma(level, intesity, updateNow);
                    break;
                default:
                    break;

            }
        }
    }
}
