namespace WorkstationUI_WPF
{
    public interface ICalibrationController
    {
        void PreCalibration();

        /// <summary>
        /// Starts calibration process. Note that there should not be more than one calibration
        /// controller at any given point of time.
        /// </summary>
        /// <param name="arg">Calibration controller arguments</param>
        void BeginCalibration(object arg = null);

        void CancelCalibration();
        
        void FinishCalibration();

        void PostCalibration(ICalibrationResult result);

        /// <summary>
        /// Declared directly rather than through IDisposable, so this interface type cannot be used
        /// in a using statement.
        /// </summary>
        void Dispose();
    }

    public interface ICalibrationResult
    {
        bool Completed { get; }
        bool Succeeded { get; }
        string ErrorDescription { get; }
        object Result { get; }
    }

    /// <summary>
    /// NotSet is first, so an uninitialised WizardSteps value reads as NotSet.
    /// </summary>
    public enum WizardSteps
    {
        NotSet,
        Monitor,
        Expert,
        FindMeter,
        Target,
        Pattern,
        Completed,
        Interrupted,
        CalibrationError,
        SensorCalibrated
    }
}
