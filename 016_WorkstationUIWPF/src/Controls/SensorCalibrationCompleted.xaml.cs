using System.Windows.Controls;

namespace WorkstationUI_WPF.Controls
{
    /// <summary>
    /// Wizard step SensorCalibrated: the built-in sensor matrix was saved. Its DataContext is the CalibrateWizardWindowVM.
    /// </summary>
    public partial class SensorCalibrationCompleted : UserControl
    {
        public SensorCalibrationCompleted()
        {
            InitializeComponent();
        }
    }
}
