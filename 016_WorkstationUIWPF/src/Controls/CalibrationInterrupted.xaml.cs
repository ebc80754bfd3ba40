using System.Windows.Controls;

namespace WorkstationUI_WPF.Controls
{
    /// <summary>
    /// Wizard step Interrupted: the lid was opened or the run cancelled. Its DataContext is the CalibrateWizardWindowVM.
    /// </summary>
    public partial class CalibrationInterrupted : UserControl
    {
        public CalibrationInterrupted()
        {
            InitializeComponent();
        }
    }
}
