using System.Windows.Controls;

namespace WorkstationUI_WPF.Controls
{
    /// <summary>
    /// Wizard step CalibrationError: shows CalibrationErrorMessage. Its DataContext is the CalibrateWizardWindowVM.
    /// </summary>
    public partial class CalibrationError : UserControl
    {
        public CalibrationError()
        {
            InitializeComponent();
        }
    }
}
