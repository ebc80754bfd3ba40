using System.Windows.Controls;

namespace WorkstationUI_WPF.Controls
{
    /// <summary>
    /// Wizard step Completed. Its DataContext is the CalibrateWizardWindowVM.
    /// </summary>
    public partial class CalibrationCompleted : UserControl
    {
        public CalibrationCompleted()
        {
            InitializeComponent();
        }
    }
}
