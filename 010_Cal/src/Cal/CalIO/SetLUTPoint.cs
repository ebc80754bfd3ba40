/*
 * Hardware action that writes one intensity into the display LUT at a given level for one channel,
 * or for red, green and blue together. Success means every set call returned 1.
 */
namespace Cal.CalIO
{
    public class SetLUTPoint : DisplayHardwareAction
    {
        int level;
        LuminanceTypes channelToUpdate;
        bool updateNow;
        /// <summary>
        /// The value written into the LUT at level for the chosen channel or channels.
        /// </summary>
        double intesity;

        public SetLUTPoint(DisplayHardwareResponse display, LuminanceTypes luminanceChannel, int level, double intesity, bool updateNow)
            : base(display)
        {
            this.channelToUpdate = luminanceChannel;
            this.level = level;
            this.intesity = intesity;
            this.updateNow = updateNow;
        }

        internal SetLUTPoint(CalDisplay display, LuminanceTypes luminanceChannel, int level, double intesity, bool updateNow)
            : base(display)
        {
            this.channelToUpdate = luminanceChannel;
            this.level = level;
            this.intesity = intesity;
            this.updateNow = updateNow;
        }


        /// <summary>
        /// Set calls return 1 on success. Any channel type not listed gives false without touching
        /// the display.
        /// </summary>
        protected override bool DoExecute()
        {
            switch (channelToUpdate)
            {
                case LuminanceTypes.Red:
                    return theDisplay.SetRed(level, intesity, updateNow) == 1;
                case LuminanceTypes.Green:
                    return theDisplay.SetGreen(level, intesity, updateNow) == 1;
                case LuminanceTypes.Blue:
                    return theDisplay.SetBlue(level, intesity, updateNow) == 1;
                case LuminanceTypes.White:
                    return theDisplay.SetGamma(level, intesity, updateNow) == 1;
                case LuminanceTypes.All:
                    // Because && short-circuits, a failed red write skips green and blue. White
                    // (gamma) is not written in this case.
                    return (theDisplay.SetRed(level, intesity, updateNow) == 1) &&
                           (theDisplay.SetGreen(level, intesity, updateNow) == 1) &&
                           (theDisplay.SetBlue(level, intesity, updateNow) == 1);
                default:
                    return false;
            }
        }


    }
}
