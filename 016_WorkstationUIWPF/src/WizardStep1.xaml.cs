using System.Windows;
using System.Windows.Controls;

namespace WorkstationUI_WPF
{
    /// <summary>
    /// Step1 of the Calibrate wizard
    /// </summary>
    public partial class WizardStep1 : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WizardStep1" /> class.
        /// </summary>
        public WizardStep1()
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
            // Each handler reads the view model from DataContext and does nothing when it is
            // absent.
            CalibrateWizardWindowVM Vm = this.DataContext as CalibrateWizardWindowVM;
            if (Vm != null)
            {
                // Back from Step1 returns to the choice page, not the monitor page.
                Vm.CurrentStep = WizardSteps.Step0;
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
                // Step1 only advances. Nothing on Targets is changed here.
                Vm.CurrentStep = WizardSteps.Step2;
            }
        }
    }
}
