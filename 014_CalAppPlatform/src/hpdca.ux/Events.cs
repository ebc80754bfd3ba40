namespace hpdca.ux.Events
{
    using hpdca.ux.Common;

    public enum LaptopLidState
    {
        Open,
        Closed,
        Null
    }

    /// <summary>
    /// Meters the calibration context can be switched to; values are meter type IDs.
    /// </summary>
    public enum MeterType
    {
        Buildin,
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
