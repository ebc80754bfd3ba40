/*
 * Code-behind for the meter settings panel. Most button handlers take the UI_MeterSettingsVM from
 * DataContext and do nothing when it is missing. They route each action either to that view model
 * or to the main window's Window1VM: opening the find-meter and profiler windows, removing the
 * current meter, searching for a cal table, queueing the meter-init panel command, or showing a
 * certificate viewer. Calibrate works from the meter selected in MeterListCB instead of the view
 * model.
 */
using Cal.CalIO;
using CalMAN_Workflow;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace CalUI
{
    /// <summary>
    /// Interaction logic for UI_MeterSettings.xaml
    /// </summary>
    public partial class UI_MeterSettings : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public UI_MeterSettings()
        {
            InitializeComponent();
        }

        private void FindMeter_Click(object sender, RoutedEventArgs e)
        {
            UI_MeterSettingsVM vm = DataContext as UI_MeterSettingsVM;
            if(vm != null)
            {
                Window1VM wmv = vm.MainAppContext as Window1VM;
                if(wmv != null)
                    wmv.ShowFindMeter();
            }
        }

        /// <summary>
        /// Does nothing when nothing is selected or the selection is not a MeterHardwareResponse.
        /// </summary>
        private void Calibrate_Click(object sender, RoutedEventArgs e)
        {
            MeterHardwareResponse response = MeterListCB.SelectedItem as MeterHardwareResponse;
            if (response != null)
                response.Meter.Initialize(true, true);
        }

        protected void OnPropertyChange(string propertyName)
        {
            // Raise the PropertyChanged event, passing the name of the property whose value has changed.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void RemoveMeter(object sender, RoutedEventArgs e)
        {
            UI_MeterSettingsVM vm = DataContext as UI_MeterSettingsVM;
            if (vm != null)
                vm.RemoverCurrentMeter();
        }

        private void ShowMeterProfileWindow(object sender, RoutedEventArgs e)
        {
            UI_MeterSettingsVM vm = DataContext as UI_MeterSettingsVM;
            // Unlike FindMeter_Click, this does not check the cast result, so MainAppContext must
            // be a Window1VM here.
            if (vm != null)
                (vm.MainAppContext as Window1VM).ShowMeterProfiler();
        }

        private void SearchForCalTable(object sender, RoutedEventArgs e)
        {
            UI_MeterSettingsVM vm = DataContext as UI_MeterSettingsVM;
            if (vm != null)
                vm.SearchForCalTable();
        }

        private void ShowMeterInit(object sender, RoutedEventArgs e)
        {
            UI_MeterSettingsVM vm = DataContext as UI_MeterSettingsVM;
            // Queued as a synchronous command identified by the action name string, carrying both
            // the app context and the meter IO context.
            if (vm != null)
                AppActionQueue.Instance.EnqueueSyncCommand(new DecodedAppAction("APPLICATION_SHELL.OpenMeterInitPanel", vm.MainAppContext, vm.CurrentIOContext, null));
        }

        private void ViewCert(object sender, RoutedEventArgs e)
        {
            UI_MeterSettingsVM viewModel = DataContext as UI_MeterSettingsVM;
            if(viewModel != null)
            {
                // The certificate path is set before ShowDialog, which blocks until the viewer
                // closes.
                NIST_Viewer nistCert = new NIST_Viewer();
                nistCert.SetNIST_Path(viewModel.HardwareTarget.MeterResponse.NIST_Path);
                nistCert.ShowDialog();
            }
        }
    }
}
