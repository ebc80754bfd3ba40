using System.Windows;
using System.Windows.Controls;
using WorkstationUI_Model;

namespace WorkstationUI_WPF
{
    /// <summary>
    /// Step2 of the Calibrate wizard
    /// </summary>
    public partial class WizardStep2 : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WizardStep2" /> class.
        /// </summary>
        public WizardStep2()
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
                Vm.CurrentStep = WizardSteps.Step1;
            }
        }

        /// <summary>
        /// Handles the Click event of the NextClick control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void NextClick(object sender, RoutedEventArgs e)
        {
            // Only the view model is checked for null. Targets is assumed to be set.
            CalibrateWizardWindowVM Vm = this.DataContext as CalibrateWizardWindowVM;
            if (Vm != null)
            {
                // Runs on every Next, so going back to this step and pressing Next again
                // re-applies the intent to Targets before the brightness step.
                Vm.Targets.SetTargetByIntent(Vm.Targets.Intent);

                Vm.CurrentStep = WizardSteps.Step3;
            }
        }
    }
}
