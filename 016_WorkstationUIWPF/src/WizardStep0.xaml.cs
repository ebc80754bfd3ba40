using System.Windows;
using System.Windows.Controls;
using WorkstationUI_Model;

namespace WorkstationUI_WPF
{
    /// <summary>
    /// Step0 of the Calibrate wizard
    /// </summary>
    public partial class WizardStep0 : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WizardStep0" /> class.
        /// </summary>
        public WizardStep0()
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
                // Internal builds never go back to the monitor page. Back always closes the wizard
                // there.
                if (WorkstationFeatures.InternalOnly)
                {
                    CloseWindow();
                }
                else
                {
                    // The monitor page is only offered when there is more than one monitor to
                    // pick. With a single monitor, Back closes the window.
                    if (Vm.MonObserver.AvailableMonitors.Count > 1)
                    {
                        Vm.CurrentStep = WizardSteps.Monitor;
                    }
                    else
                    {
                        CloseWindow();
                    }
                }
            }
        }

        private void CloseWindow()
        {
            Window parentWin = Window.GetWindow(this);
            if (parentWin != null)
            {
                parentWin.Close();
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
                // IsChecked is bool?, so HasValue is tested before Value, and an indeterminate
                // button counts as unchecked. If no button is checked, Next does nothing.
                if (recalButton.IsChecked.HasValue && recalButton.IsChecked.Value)
                {
                    // Recalibration skips straight to Step5 and turns off the expert preference.
                    WorkstationMainContext.AppSettings.UseExpert = false;
                    Vm.CurrentStep = WizardSteps.Step5;
                }
                else if (wizardButton.IsChecked.HasValue && wizardButton.IsChecked.Value)
                {
                    WorkstationMainContext.AppSettings.UseExpert = false;
                    Vm.CurrentStep = WizardSteps.Step1;
                }
                else if (expertButton.IsChecked.HasValue && expertButton.IsChecked.Value)
                {
                    // Choosing expert is remembered, so the monitor page later opens the expert
                    // page directly.
                    WorkstationMainContext.AppSettings.UseExpert = true;
                    Vm.CurrentStep = WizardSteps.Expert;
                }
            }
        }
    }
}
