using WorkstationUI_Model;

namespace WorkstationUI_WPF
{
    /// <summary>
    /// Platform and CloseLidViewModel are read-only here. The step and the progress and prompt
    /// flags can be set by any holder of the interface.
    /// </summary>
    public interface ICalibrationWindowViewModel
    {
        WorkstationMainContext Platform { get; }

        ICloseLidViewModel CloseLidViewModel { get; }
        
        /// <summary>
        /// Calibration wizard control step.
        /// </summary>
        WizardSteps CurrentStep { get; set; }

        /// <summary>
        /// Is meter scanning in progress.
        /// </summary>
        bool IsMeterScanningInProgress { get; set; }

        bool IsCalibrationInProgress { get; set; }

        bool IsCloseLidPromptShown { get; set; }
    }
}
