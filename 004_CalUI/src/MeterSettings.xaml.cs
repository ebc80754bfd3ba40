using System;
using System.Windows;
using System.Windows.Controls;
using CalMAN_Workflow;
using System.ComponentModel;


namespace CalUI
{
    /// <summary>
    /// Interaction logic for MeterSettings.xaml
    /// </summary>
    public partial class MeterSettings : UserControl, INotifyPropertyChanged, IDisposable
    {
        #region MeterSettings
        private MeterSettingsVM settingsVM; //viewmodel.
        /// <summary>
        /// Kept so the click handlers can reach TheAppContext.
        /// </summary>
        private ChildWindowBaseVM childWindowContext; // Helper, points to the parent context 

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        public MeterSettings(ChildWindowBaseVM theAppContext)
        {
            InitializeComponent();
            settingsVM = new MeterSettingsVM(theAppContext);
            this.childWindowContext = theAppContext;
            this.DataContext = settingsVM;
            // Set after DataContext is assigned. The scope starts as Global, and a notification is
            // raised only if that differs from the view model's value.
            this.contextscope = ContextScopes.Global;
        }//end of Sub New()

        public string Title
        {
            get { return headerLabel.Text; }
        }//end of Title

        public ContextScopes contextscope
        {
            get { return settingsVM.contextscope; }
            set
            {
                if (settingsVM.contextscope != value)
                {
                    settingsVM.contextscope = value;
                    // The event carries the name "ContextScopes", so only listeners watching that
                    // name see the change.
                    OnPropertyChange("ContextScopes");
                }

            }
        }//end of contextscope

        /// <summary>
        /// A list that holds this control shows its heading.
        /// </summary>
        public override string ToString()
        {
            return this.headerLabel.Text;
        }//end of ToString

        private void FindMeter_Click(object sender, RoutedEventArgs e)
        {
            // The host context must be a Window1VM for the finder to be shown.
            var window1VM = (childWindowContext.TheAppContext as Window1VM);

            window1VM.ShowFindMeter();
        }//end of FindMeterClick

        /// <summary>
        /// Calls Initialize(true, true) on the selected meter to recalibrate it. A
        /// MeterHardwareResponse must be selected in MeterListCB.
        /// </summary>
        private void Calibrate_Click(object sender, RoutedEventArgs e)
        {
            (this.MeterListCB.SelectedItem as Cal.CalIO.MeterHardwareResponse).Meter.Initialize(true, true); // just calling initialize as this is recalibration of the meter.

        }//end of Calibrate_Click

        protected void OnPropertyChange(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

        }//end of OnPropertyChange

        private void RemoveMeter(object sender, RoutedEventArgs e)
        {
            settingsVM.RemoverCurrentMeter();
        }//end of RemoveMeter

        private void ShowMeterProfileWindow(object sender, RoutedEventArgs e)
        {
            var window1VM = (childWindowContext.TheAppContext as Window1VM);
            window1VM.ShowMeterProfiler();
        }//end of ShowMeterProfileWindow

        private void SearchForCalTable(object sender, RoutedEventArgs e)
        {
            settingsVM.SearchForCalTable();
        }//end of SearchForCalTable

        #region IDisposable Support
        // IDisposable
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // The view model is disposed only on the explicit Dispose path.
                    settingsVM.Dispose();
                }
                try { }
                catch { }//end of Try Catch
            }//end of if (!disposedValue)
            this.disposedValue = true;
        }

        public void Dispose()
        {
            // Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }//end of Dispose()

        ~MeterSettings()
        {
            Dispose(false);
           
        }//end of Sub Finalize()
        #endregion

        #endregion

    }//end of MeterSettings
}//end of namespace
