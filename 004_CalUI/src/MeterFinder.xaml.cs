using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using CalMAN_Workflow;
using System.IO.Ports;

namespace CalUI
{
    /// <summary>
    /// Interaction logic for MeterFinder.xaml
    /// </summary>
    public partial class MeterFinder : Window, IDisposable
    {
        public MeterFinderVM FinderVM { get; private set; }
        public bool USB_Only { get; set; }

        /// <summary>
        /// -1 means no override, and flags are built from the enabled SerialMeters choices. Any
        /// other value is used directly and also starts the search on load.
        /// </summary>
        public int CustomSerialFlags { get; set; } //intended to be overriden by power user

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls
        private BackgroundWorker findMetersWorker = new BackgroundWorker();
        private bool cancled;

        public MeterFinder(CalAppContext mainAppContext)
        {
            CustomSerialFlags = -1; //to default
            // Owned by the main window, so it stays above it and closes with it.
            this.Owner = Application.Current.MainWindow;
            InitializeComponent();
            FinderVM = new MeterFinderVM(mainAppContext);

            this.DataContext = FinderVM;

            findMetersWorker.DoWork += findMetersWorker_DoWork;
            findMetersWorker.RunWorkerCompleted += findMetersWorker_RunWorkerCompleted;
        }//end of Sub New()

        private void findMetersWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // DoWork clears Searching as its last step, so by now OnClosing lets this close go
            // through.
            this.Close();

            findMetersWorker.Dispose();
        }//end of findMetersWorker_RunWorkerCompleted

        /// <summary>
        /// Runs on the worker thread. Searching is set and cleared here and read by OnClosing on
        /// the UI thread.
        /// </summary>
        private void findMetersWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            FinderVM.Searching = true;
            int flags = 0;

            if (CustomSerialFlags == -1)
            {
                foreach (var choice in FinderVM.SerialMeters)
                {
                    int choiceFlags;
                    // Disabled choices and values that do not parse as an int are skipped. Values
                    // are summed, so enabled "1" and "4" give 5, and two choices both "2" give 4.
                    if (choice.Enabled && Int32.TryParse(choice.Value, out choiceFlags))
                    {
                        flags += choiceFlags;
                    }//end of if
                }//end of foreach
            }
            else
            {
                //Overridden by a power user
                flags = CustomSerialFlags;
            }

            // USB-only search ignores the serial flags entirely.
            try
            {
                if (USB_Only)
                {
                    FinderVM.FindMeters();
                }
                else
                {
                    FinderVM.FindMeters(flags);
                }//end of if (USB_Only)
            }
            finally
            {
                FinderVM.Searching = false;
            }
        }//end of findMetersWorker_DoWork

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }//end of Cancel_Click

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (!findMetersWorker.IsBusy)
                findMetersWorker.RunWorkerAsync();
        }//end of OK_Click

        private void ComportSelector_DropDownOpened(object sender, EventArgs e)
        {
            FinderVM.UpdateComPorts();
        }//end of ComportSelector_DropDownOpened

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // With USB only or an override there is nothing for the user to pick, so the search
            // starts without waiting for OK.
            if (USB_Only || CustomSerialFlags != -1)
            {
                findMetersWorker.RunWorkerAsync();
            }//end of if USB_Only
        }//end of Window_Loaded

        protected override void OnClosing(CancelEventArgs e)
        {
            //if we are searching then we want to cancel first
            if(FinderVM.Searching)
            {
                // A close during a search is refused and the meter connect is cancelled instead.
                // The window then closes from RunWorkerCompleted once FindMeters returns.
                e.Cancel = true;
                CancelConnect(null, new RoutedEventArgs());
            }//end of if(FinderVM.Searching)
            base.OnClosing(e);
        }//end of OnClosing

        // IDisposable
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    findMetersWorker.Dispose();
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

        ~MeterFinder()
        {
            Dispose(false);
            
        }//end of Sub Finalize()
        #endregion

        private void CancelConnect(object sender, RoutedEventArgs e)
        {
            // Double-checked lock so CancelMeterConnect runs at most once when the close and the
            // cancel button both trigger it. cancled is never reset, so later calls do nothing.
            if (!cancled)  //try just checking first
            {
                lock (this)
                {
                    if (!cancled)  // then again once we have the lock
                    {
                        FinderVM.MainAppContext.TheContextManager.CancelMeterConnect();
                        SearchingText.Text = CalAppPlatform.Localizer.LOC("CANCELING");
                        cancled = true;
                    }
                }
            }
        }
    }//end of Window
}//end of namespace CalUI
