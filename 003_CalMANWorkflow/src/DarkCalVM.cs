using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The dark calibration panel: calibrates the black of the meter the scope's hardware uses.
    /// </summary>
    public class DarkCalVM : HardwareVMBase
    {
        public DarkCalVM(ChildWindowBaseVM childWindowVM) : base(childWindowVM) { }

        /// <summary>
        /// Runs the meter's dark calibration now; false when there is no meter or it failed.
        /// </summary>
        public bool Calibrate()
        {
            MeterHardwareResponse meter = HardwareTarget.MeterResponse;
            return meter != null && meter.Meter.DoDarkCalibration(true, true);
        }
    }
}
