
/*
 * Runs one adjustment of the display's red, green and blue gains and cuts. Execute reads the six
 * current values, copies them, and passes the copies by ref to the parent's GetChange so it can
 * propose new values. Each proposal is then compared with its starting value. Only a changed value
 * whose key the display offers is written, with a 50 ms pause after each write, and
 * DoStandardUpdates runs once at the end.
 */
namespace Cal.CalIO
{
    internal class SetDDC_CutsAndGains : IDisplayIOCommand
    {
        public bool IsLongRunning
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Parent to return the proposed change
        /// </summary>
        private I_CutsAndGains_Adjust Parent
        {
            get;
            set;
        }

        public bool RedActive { get; set; }
        public bool GreenActive { get; set; }
        public bool BlueActive { get; set; }
        public bool WhiteActive { get; set; }
        public bool IsVideo { get; private set; }
        public bool IsEightBit { get; private set; }

        public SetDDC_CutsAndGains(I_CutsAndGains_Adjust parent)
        {
            Parent = parent;
        }
        public void Execute(CalDisplay myDisplay)
        {
            double startingVal = myDisplay.GetControlValue(CalDisplay.RedGainKey);
            double GreenStarting = myDisplay.GetControlValue(CalDisplay.GreenGainKey);
            double BlueStarting = myDisplay.GetControlValue(CalDisplay.BlueGainKey);

            double proposedRed = startingVal;
            double proposedGreen = GreenStarting;
            double proposedBlue = BlueStarting;

            var redStartingCut = myDisplay.GetControlValue(CalDisplay.RedCutKey);
            var greenStartingCut = myDisplay.GetControlValue(CalDisplay.GreenCutKey);
            var blueStartingCut = myDisplay.GetControlValue(CalDisplay.BlueCutKey);

            double proposedRedCut = redStartingCut;
            double proposedBlueCut = blueStartingCut;
            double proposedGreeenCut = greenStartingCut;

            // GetChange edits the proposed values in place. Any value it leaves alone stays equal
            // to its start and is not written back.
            Parent.GetChange(ref proposedRed, ref proposedGreen, ref proposedBlue, ref proposedRedCut, ref proposedGreeenCut,
                ref proposedBlueCut);

            setCheck(myDisplay, startingVal, proposedRed, CalDisplay.RedGainKey);
            setCheck(myDisplay, GreenStarting, proposedGreen, CalDisplay.GreenGainKey);
            setCheck(myDisplay, BlueStarting, proposedBlue, CalDisplay.BlueGainKey);

            setCheck(myDisplay, redStartingCut, proposedRedCut, CalDisplay.RedCutKey);
            setCheck(myDisplay, greenStartingCut, proposedGreeenCut, CalDisplay.GreenCutKey);
            setCheck(myDisplay, blueStartingCut, proposedBlueCut, CalDisplay.BlueCutKey);

            myDisplay.DoStandardUpdates();
        }

        private void setCheck(CalDisplay display, double oldVal, double newVal, string key)
        {
            // The comparison is exact, so only a proposal that differs from its start by any
            // amount is sent. A key missing from AvailableControls is skipped without error.
            if (oldVal != newVal && display.AvailableControls.ContainsKey(key))
            {
                display.SetControlValue(key, newVal, true);
                // Each write is followed by a 50 ms pause, so six changed values add about 300 ms
                // before DoStandardUpdates runs.
                System.Threading.Thread.Sleep(50);
            }
        }
    }
}
