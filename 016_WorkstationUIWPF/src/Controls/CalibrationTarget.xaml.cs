using System.Windows.Controls;

namespace WorkstationUI_WPF.Controls
{
    /// <summary>
    /// Wizard step Target: the external meter is placed on the target for the built-in sensor calibration. Its DataContext is the CalibrateWizardWindowVM.
    /// </summary>
    public partial class CalibrationTarget : UserControl
    {
        public CalibrationTarget()
        {
            InitializeComponent();
        }
    }
}
