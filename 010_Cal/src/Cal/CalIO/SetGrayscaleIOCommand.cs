/*
 * Applies one grayscale step at a single LUT level chosen by a component. The constructor
 * snapshots the component's level and its video and 8-bit options. Execute reads the display's
 * current intensities at that level, lets the component adjust them and pick a channel, and writes
 * that channel with the immediate flag set. If the component reports a bottomed-out channel and
 * has a previous LUT point, red, green and blue are instead scaled from that point and written
 * together as All.
 */
using CalAppPlatform;

namespace Cal.CalIO
{
    internal class SetGrayscaleIOCommand : IDisplayIOCommand
    {
        public int Level { get; private set; }


        public bool RedActive { get; set; }
        public bool GreenActive { get; set; }
        public bool BlueActive { get; set; }
        public bool WhiteActive { get; set; }
        public bool IsVideo { get; private set; }
        public bool IsEightBit { get; private set; }

        



        private IGrayscaleSingleComponent Parent { get; set; }


        public bool IsLongRunning { get; } = false;
      

        public SetGrayscaleIOCommand(IGrayscaleSingleComponent parent)
        {
            Parent = parent;
            // Level and options are copied here, so later changes on the parent do not alter a
            // queued command. Parent itself is still read at Execute time for GetChange and the
            // bottom-out state.
            Level = parent.Level;
            IsVideo = parent.Options.IsVideoLevels;
            IsEightBit = parent.Options.Is8Bit;

        }

        public void Execute(CalDisplay myDisplay)
        {
            int numChannelActive = 0;
            if (RedActive) numChannelActive++;
            if (GreenActive) numChannelActive++;
            if (BlueActive) numChannelActive++;



            double startRed = myDisplay.GetRed(Level);
            double startGreen = myDisplay.GetGreen(Level);
            double startBlue = myDisplay.GetBlue(Level);
            double startGamma = myDisplay.GetGamma(Level);

            double redInt = startRed;
            double greenInt = startGreen;
            double blueInt = startBlue;
            double gammaInt = startGamma;

            GrayscaleLUTPoint lutPoint = myDisplay.ActiveGrayscaleLUT.LUT[Level];

            LuminanceTypes luminanceChannel;

            // The four values start at the display's current intensities and are passed by ref, so
            // any channel GetChange leaves alone keeps its current value.
            Parent.GetChange(ref redInt, ref greenInt, ref blueInt,ref gammaInt, out luminanceChannel);

            // if we bottomed out now elected to keep the channel constant but adjust the others
            if (Parent.ChannelBottomedOut && Parent.PreviousLUT_Point != null)
            {
                // calculate the percentacual
                double percentactualcurrent = Utility.GetPercentActualFromBit(Level, IsEightBit, IsVideo);
                double percentactualCompare = Utility.GetPercentActualFromBit(Parent.PreviousLUT_Point.BitLevel, IsEightBit, IsVideo);
                // Scales by the ratio of percent-actual values. For example, the current level at
                // 40% and the previous point at 50% gives 0.8, so a previous Red of 60 becomes 48.
                double lumratio = percentactualcurrent / percentactualCompare;
                redInt = lumratio * Parent.PreviousLUT_Point.Red;
                greenInt = lumratio * Parent.PreviousLUT_Point.Green;
                blueInt = lumratio * Parent.PreviousLUT_Point.Blue;
                // The scaled RGB is written through the All case.
                luminanceChannel = LuminanceTypes.All;
            }



            // Every branch writes with true as the last argument; Mono, RGB_G and any other
            // channel match no case and write nothing.
            switch (luminanceChannel)
            {
                case LuminanceTypes.Red:
                    // only adjust red value
                    myDisplay.SetRed(Level, redInt, true);
                    break;
                case LuminanceTypes.Green:
                    // only adjust green value
                    myDisplay.SetGreen(Level, greenInt, true);
                    break;
                case LuminanceTypes.Blue:
                    // only adjust blue value
                    myDisplay.SetBlue(Level, blueInt, true);
                    break;
                case LuminanceTypes.White:
                    // only adjust Gamma
                    myDisplay.SetGamma(Level, gammaInt, true);

                    break;
                case LuminanceTypes.All:
                    // adjust  all
                    myDisplay.SetRGB(Level, redInt, greenInt, blueInt, luminanceChannel == LuminanceTypes.White,
                        true);
                    break;




            }

        }// execute

    }// class
}
