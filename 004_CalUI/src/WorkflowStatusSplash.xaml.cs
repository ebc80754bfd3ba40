/*
 * Shows a modal status window while a caller-supplied handler runs on a BackgroundWorker. SetWork
 * must be called before the window loads, because Window_Loaded starts the worker with the stored
 * argument. When the work ends, workCompleted records the result, raises CompletedSuccessfully and
 * closes the window. Status can be set from the worker thread, because its setter passes the text
 * to the UI thread.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CalAppPlatform;
using CalMAN_Workflow;
using System.Threading;

namespace CalUI
{
    /// <summary>
    /// Interaction logic for WorkflowStatusSplash.xaml
    /// </summary>
    public partial class WorkflowStatusSplash : Window, INotifyPropertyChanged, IWorkflowStatusSplash, IDisposable
    {
        #region "Fields"
        /// <summary>
        /// Null until SetWork runs; Window_Loaded, OnClosed, workCompleted and Dispose all use it.
        /// </summary>
        private BackgroundWorker myBackgroundWork = null;
        private WorkflowStatusSplashArg workEventArg = new WorkflowStatusSplashArg();
        private string _Status = "Loading...";
        /// <summary>
        /// Stays null while the work runs; afterwards it holds the handler's result cast to bool?,
        /// or false if the handler threw.
        /// </summary>
        private Nullable<bool> completedSuccessfully = null;
        private bool _ClearedPreviousWorkflow;
        private DoWorkEventHandler WorkHandler;
        #endregion //Fields

        #region "Properties"
        public bool ClearedPreviousWorkflow
        {
            get { return _ClearedPreviousWorkflow; }
            set { _ClearedPreviousWorkflow = value; }
        }
        #endregion //Properties

        #region "Methods"
        public WorkflowStatusSplash()
        {
            this.Owner = System.Windows.Application.Current.MainWindow;
            InitializeComponent();
            ShowInTaskbar = true;
            Owner = System.Windows.Application.Current.MainWindow;
            this.DataContext = this;
            this.Title = Localizer.LOC("INIT_LOADING_WORKFLOW");
        }

        /// <summary>
        /// Each call makes a new worker and wires up the completion handler. The caller's argument,
        /// this window and the restore type are packed into one WorkflowStatusSplashArg, which
        /// Window_Loaded passes to RunWorkerAsync.
        /// </summary>
        public void SetWork(DoWorkEventHandler workHandler, Object arg, WorkflowSaveRestoreTypes restoreType)
        {
            myBackgroundWork = new BackgroundWorker();
            myBackgroundWork.DoWork += workHandler;
            myBackgroundWork.RunWorkerCompleted += workCompleted;
            workEventArg.arg = arg;
            workEventArg.sender = this;
            workEventArg.restoreType = restoreType;
            WorkHandler = workHandler;
        }

        private void workCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Error is checked first, because reading Result after a failed run throws.
            completedSuccessfully = e.Error == null ? (Nullable<bool>)e.Result : false;
            NotifyPropertyChanged("CompletedSuccessfully");
            myBackgroundWork.Dispose();
            this.Close();
        }

        public string Status
        {
            get { return _Status; }
            set
            {
                // Writes the text block directly rather than through a binding, always on the UI
                // thread. After that, Util.DoAllDrawEvents runs on this dispatcher so the new text
                // is drawn while the work continues.
                if (this.Dispatcher.CheckAccess())
                { StatusText.Text = value; } //Manually set, avoid problem with IBinding Bindings.
                else 
                {this.Dispatcher.Invoke((Action)(() => { StatusText.Text = value; })); }

                _Status = value;
                Util.DoAllDrawEvents(this.Dispatcher);
            }
        }
        #endregion //Methods

        public Nullable<bool> CompletedSuccessfully
        {
            get { return completedSuccessfully; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            { PropertyChanged(this, new PropertyChangedEventArgs(info)); }
        }

        /// <summary>
        /// While the worker is busy, base.OnClosed is skipped, so the Closed event isn't raised for
        /// that close.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if(!myBackgroundWork.IsBusy)
                base.OnClosed(e);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            int workThreads;
            int portThreads;
            ThreadPool.GetAvailableThreads(out workThreads, out portThreads);
            int maxWorkThreads;
            int maxPortThreads;
            ThreadPool.GetMaxThreads(out maxWorkThreads, out maxPortThreads);
            System.Diagnostics.Debug.WriteLine("WorkflowStatusSplash");
            myBackgroundWork.RunWorkerAsync(workEventArg);
        }

        /// <summary>
        /// Hides the WPF ShowDialog and converts its bool? result to a Windows Forms DialogResult
        /// through Util.
        /// </summary>
        public new System.Windows.Forms.DialogResult ShowDialog()
        {
            return Util.Convert_WPF_ShowDiaglog( base.ShowDialog() );
        }

        #region "IDisposable Support"

        // To detect redundant calls
        bool disposedValue = false;


        /// <summary>
        /// disposedValue is set on every call, so later calls do nothing; on the finalizer path no
        /// managed object is touched.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    myBackgroundWork.Dispose();
                }
            }
            disposedValue = true;
        }

        ~WorkflowStatusSplash()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion //IDisposable Support
    }
}
