using System.Linq;

namespace Cal.CalIO
{
    /// <summary>
    /// One rolling grayscale step: calibrates the low level while the two already calibrated
    /// levels above it keep their values, so the LUT between the three points is rebuilt from the
    /// low level's candidate values. LowAdjusted tells whether the low level needed changing
    /// after its first reading.
    /// </summary>
    public class CalibrationInteractivePointSet : IComposableCalibrationCommand, I_MultiPoint_RGB_G_Adjust
    {
        private readonly IGrayscaleSingleComponent low;
        private readonly IGrayscaleSingleComponent mid;
        private readonly IGrayscaleSingleComponent high;
        private readonly DisplayHardwareResponse hwResponse;

        public CalibrationInteractivePointSet(IGrayscaleSingleComponent low, IGrayscaleSingleComponent mid, IGrayscaleSingleComponent high, DisplayHardwareResponse hwResponse, IOptionsForIO options)
        {
            this.low = low;
            this.mid = mid;
            this.high = high;
            this.hwResponse = hwResponse;
            Options = options;
        }

        public IOptionsForIO Options { get; private set; }

        public bool LowAdjusted { get; private set; }

        public bool Completed { get { return low.Completed; } }

        public bool CompletedSuccessfully { get { return low.CompletedSuccessfully; } }

        public bool IsInitialized { get { return low.IsInitialized; } }

        public string StatusMessage { get { return low.StatusMessage; } }

        public void SetMeasuredState(CalDisplay display)
        {
            low.SetMeasuredState(display);
            if (low.SetMeasuredCount > 1)
                LowAdjusted = true;
        }

        public int[] CurrentReadPositions()
        {
            return low.CurrentReadPositions();
        }

        /// <summary>
        /// Answers for whichever of the three levels is asked; other levels stay untouched.
        /// </summary>
        public void GetChange(int currentLevel, ref double redLutVal, ref double greenLutVal, ref double blueLutVal, ref double gammaLutVal, out LuminanceTypes channelsToUpdate)
        {
            channelsToUpdate = LuminanceTypes.All;
            var command = new[] { low, mid, high }.FirstOrDefault(c => c != null && c.Level == currentLevel);
            if (command != null)
                command.GetChange(ref redLutVal, ref greenLutVal, ref blueLutVal, ref gammaLutVal, out channelsToUpdate);
        }
    }
}
