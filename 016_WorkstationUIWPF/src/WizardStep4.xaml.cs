using System.Windows;
using System.Windows.Controls;

namespace WorkstationUI_WPF
{
    /// <summary>
    /// Step4 of the Calibrate wizard
    /// </summary>
    public partial class WizardStep4 : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WizardStep4" /> class.
        /// </summary>
        public WizardStep4()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles the Click event of the BackClick control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void BackClick(object sender, RoutedEventArgs e)
        {
            CalibrateWizardWindowVM Vm = this.DataContext as CalibrateWizardWindowVM;
            if (Vm != null)
            {
                // Back goes to Step3. Brightness is only reset there when arriving from Step2, so
                // the current choice is kept.
                Vm.CurrentStep = WizardSteps.Step3;
            }
        }

        /// <summary>
        /// Handles the Click event of the NextClick control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void NextClick(object sender, RoutedEventArgs e)
        {
            CalibrateWizardWindowVM Vm = this.DataContext as CalibrateWizardWindowVM;
            if (Vm != null)
            {
                // Next goes straight to calibration. Unlike Calibrate on the expert page, no
                // target validation runs here.
                Vm.CurrentStep = WizardSteps.Step5;
            }
        }

        /// <summary>
        /// Handles the Click event of the ExpertClick control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void ExpertClick(object sender, RoutedEventArgs e)
        {
            CalibrateWizardWindowVM Vm = this.DataContext as CalibrateWizardWindowVM;
            if (Vm != null)
            {
                // UseExpert is not set here, so the monitor page still routes by the earlier
                // preference.
                Vm.CurrentStep = WizardSteps.Expert;
            }
        }

        /// <summary>
        /// Handles the Click event of the RestartClick control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void RestartClick(object sender, RoutedEventArgs e)
        {
            CalibrateWizardWindowVM Vm = this.DataContext as CalibrateWizardWindowVM;
            if (Vm != null)
            {
                // Restart returns to the choice page and leaves Targets as they are.
                Vm.CurrentStep = WizardSteps.Step0;
            }
        }
    }
}
