namespace hpdca.ux.Events
{
    using hpdca.ux.Common;

    /// <summary>
    /// Numbered as the meter reports its lid (TryGetLidState): 0 when it cannot tell, 1 when the
    /// sensor answers true (open), 2 when it answers false (closed).
    /// </summary>
    public enum LaptopLidState
    {
        Open = 1,
        Closed = 2,
        Null = 0
    }

    /// <summary>
    /// Meters the calibration context can be switched to; values are meter type IDs (84 is the
    /// built-in meter in the workstation's supported-meter table).
    /// </summary>
    public enum MeterType
    {
        Buildin = 84,
        AmsReaderCal
    }

    public class LaptopLidStateChanged : IMessage
    {
        public LaptopLidStateChanged(LaptopLidState newState)
        {
            NewState = newState;
        }

        public LaptopLidState NewState { get; private set; }
    }

    public class CloseAppRequestEvent : IMessage
    {
        public CloseAppRequestEvent(bool isRestartRequired)
        {
            IsRestartRequired = isRestartRequired;
        }

        public bool IsRestartRequired { get; private set; }
    }

    public class BeginCalibrationEvent : IMessage
    {
    }

    public class CancelCalibrationEvent : IMessage
    {
    }

    public class SensorCalibrationEvent : IMessage
    {
    }

    public class BrightnessChangedEvent : IMessage
    {
        public BrightnessChangedEvent(double newBrightness, int presetId)
        {
            NewBrightness = newBrightness;
            PresetId = presetId;
        }

        public double NewBrightness { get; private set; }
        public int PresetId { get; private set; }
    }

    public class ChangeMeterInContextEvent : IMessage
    {
        public ChangeMeterInContextEvent(MeterType meter)
        {
            Meter = meter;
        }

        public MeterType Meter { get; private set; }
    }

    public class DataAcquisitionCompleteEvent : IMessage
    {
        /// <summary>
        /// isFinalStep is true when the last step of the data collection finished.
        /// </summary>
        public DataAcquisitionCompleteEvent(bool isFinalStep = false)
        {
            IsFinalStep = isFinalStep;
        }

        public bool IsFinalStep { get; private set; }
    }

    public class ReadyForInternalCalibrationRequestEvent : IMessage
    {
        public ReadyForInternalCalibrationRequestEvent(bool isReady)
        {
            IsReady = isReady;
        }

        public bool IsReady { get; private set; }
    }
}
