using System.Windows.Controls;

namespace WorkstationUI_WPF.Controls
{
    /// <summary>
    /// Wizard step FindMeter: the external meter is looked for and the calibration begun. Its DataContext is the CalibrateWizardWindowVM.
    /// </summary>
    public partial class CalibrationPage : UserControl
    {
        public CalibrationPage()
        {
            InitializeComponent();
        }
    }
}
