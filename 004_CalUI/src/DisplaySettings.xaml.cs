using System;
using System.Windows;
using System.Windows.Controls;






using CalMAN_Workflow;

namespace CalUI
{
    /// <summary>
    /// Interaction logic for DisplaySettings.xaml
    /// </summary>
    public partial class DisplaySettings : UserControl, IDisposable
    {
        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        private DisplaySettingsVM displayVM;

        public DisplaySettings(ChildWindowBaseVM appContext)
        {
            InitializeComponent();

            displayVM = new DisplaySettingsVM(appContext);
            DataContext = displayVM;
        }//end of Sub New()

        /// <summary>
        /// Returns whatever the header label currently shows.
        /// </summary>
        public string Title
        {
            get { return headerLabel.Text; }
        }//end of Title

        public ContextScopes contextscope
        {
            get
            {
                return displayVM.contextscope;
            }
            set
            {
                // Every assignment is passed to the view model, even an unchanged value, and no
                // change notification is raised here.
                displayVM.contextscope = value;
            }
        }//end of contextscope

        private void DisconnectDisplay(object sender, RoutedEventArgs e)
        {
            displayVM.DisconnectCurrent();
        }//end of DisconnectDisplay

        /// <summary>
        /// Ports are rescanned each time the list opens, so newly attached adapters appear.
        /// </summary>
        private void ComportSelector_DropDownOpened(object sender, EventArgs e)
        {
            displayVM.UpdateComPorts();
        }//end ComportSelector_DropDownOpened

        private void ReInitDisplay(object sender, RoutedEventArgs e)
        {
            displayVM.ReInitDisplay();
        }//end of ReInitDisplay

        private void MemoriesSelector_DropDownOpened(object sender, EventArgs e)
        {
            // With no device selected the list opens without a refresh.
            if (displayVM.SelectedDeviceInfo != null) displayVM.SelectedDeviceInfo.UpdateMemoriesAvailable();
        }//end of MemoriesSelector_DropDownOpened

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Opens the display finder through the app context rather than from this control.
            displayVM.CurrentAppContext.ShowFindDisplay();
        }//end of Button_Click

        // IDisposable
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // The view model is disposed only on the explicit Dispose path, never from the
                    // finalizer.
                    displayVM.Dispose();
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

        ~DisplaySettings()
        {
            Dispose(false);
          
        }//end of Sub Finalize()
        #endregion
    }
}//end of namespace
