using System.Windows;
using System.Windows.Controls;
using WorkstationUI_Model;

namespace WorkstationUI_WPF
{
    /// <summary>
    /// Step3 of the Calibrate wizard
    /// </summary>
    public partial class WizardStep3 : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WizardStep3" /> class.
        /// </summary>
        public WizardStep3()
        {
            InitializeComponent();
            // Visibility is watched so the brightness can be normalized when the page is entered
            // from Step2.
            this.IsVisibleChanged += Step3_VisibleChanged;
        }

        private void Step3_VisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == System.Windows.Visibility.Visible)
            {
                CalibrateWizardWindowVM Vm = this.DataContext as CalibrateWizardWindowVM;
                // Only arrival from Step2 resets the brightness. Coming back from Step4 keeps the
                // user's choice.
                if (Vm != null && (Vm.LastStep == WizardSteps.Step2))
                {
                    // This page offers only 50, 100, 200 and 300. Any other value, such as a
                    // custom level, falls back to 300.
                    switch (Vm.BrightnessTarget)
                    {
                        case BrightnessTargets._50: case BrightnessTargets._100:
                        case BrightnessTargets._200: case BrightnessTargets._300:
                            break;
                        default:
                            Vm.BrightnessTarget = BrightnessTargets._300;
                            break;
                    }
                }
            }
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
                Vm.CurrentStep = WizardSteps.Step2;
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
                // Intent To Name
                Vm.Targets.Name = IntentNameLocalizer.Convert(Vm.Targets.Intent,
                                                              Vm.Targets.TargetNits);
                // The name is generated from the intent and nits before Step4. It replaces any
                // name already on Targets, including one set through rename.
                Vm.CurrentStep = WizardSteps.Step4;
            }
        }
    }
}
