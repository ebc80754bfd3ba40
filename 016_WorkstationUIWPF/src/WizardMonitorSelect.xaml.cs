using System.Windows;
using System.Windows.Controls;

namespace WorkstationUI_WPF
{
    /// <summary>
    /// Interaction logic for WizardMonitorSelect.xaml
    /// </summary>
    public partial class WizardMonitorSelect : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WizardMonitorSelect"/> class.
        /// </summary>
        public WizardMonitorSelect()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Nexts the click.
        /// </summary>
        private void NextClick(object sender, RoutedEventArgs e)
        {
            CalibrateWizardWindowVM Vm = this.DataContext as CalibrateWizardWindowVM;
            if (Vm != null)
            {
                Window parent = Window.GetWindow(this);
                // Moves the wizard window onto the chosen monitor before the next step appears.
                Utility.SetWindowToMonitor(Vm.MonObserver.CurrentMonitor, parent);

                // UseExpert lives in the app settings, so the expert page opens directly when it
                // was the last mode used.
                if (Vm.AppSettings.UseExpert)
                {
                    Vm.CurrentStep = WizardSteps.Expert;
                }
                else
                {
                    Vm.CurrentStep = WizardSteps.Expert; // the current wizard has no basic steps: Expert is its next page
                }
            }
        }

        /// <summary>
        /// Clicked the Back button, closes the window
        /// </summary>
        private void BackClick(object sender, RoutedEventArgs e)
        {
            Window parentWindow = Window.GetWindow(this);
            if (parentWindow != null)
            {
                // Back on the first page leaves the wizard entirely.
                parentWindow.Close();
            }
        }
    }
}
