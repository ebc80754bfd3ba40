using System;
using System.Windows;
using System.Windows.Controls;
using Cal.CalIO;
using CalMAN_Workflow;
namespace CalUI
{
    /// <summary>
    /// Interaction logic for SourceSettings.xaml
    /// </summary>
    public partial class SourceSettings : UserControl, IDisposable
    {
        SourceSettingsVM sourceVM;
        /// <summary>
        /// The view model is created from the passed context and becomes the DataContext, so
        /// bindings in the XAML resolve against SourceSettingsVM.
        /// </summary>
        public SourceSettings(CalMAN_Workflow.ChildWindowBaseVM appContext)
        {
            InitializeComponent();
            sourceVM = new SourceSettingsVM(appContext);
            this.DataContext = sourceVM;
        }

        public string Title { get { return this.headerLabel.Text; } }
        /// <summary>
        /// Forwards straight to the view model; this control keeps no copy of the scope.
        /// </summary>
        public ContextScopes contextscope 
        {
            get
            {
                return this.sourceVM.contextscope;
            }
            set
            {
                this.sourceVM.contextscope = value;
            }
        }

        private void DisconnectMeter(object sender, RoutedEventArgs e)
        {
            sourceVM.DisconnectCurrent();
        }

        private void ComportSelector_DropDownOpened(object sender, EventArgs e)
        {
            //Fill up the com port box with available ports
            sourceVM.UpdateComPorts();
        }
        /// <summary>
        /// Only a CalContext can resync; any other kind of current context is ignored without a
        /// message.
        /// </summary>
        private void ResyncSource_Click(object sender, RoutedEventArgs e)
        {
            if (sourceVM.CurrentIOContext is CalContext)
            {
                (sourceVM.CurrentIOContext as CalContext).SyncSource();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            sourceVM.MainAppContext.ShowFindSource();
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// The view model is disposed only on an explicit Dispose call. The finalizer path passes
        /// false and leaves it alone, because managed objects may already be finalized then.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    this.sourceVM.Dispose();
                }

                try
                {

                }
                catch
                {
                }
            }

            // Set even on repeated calls, so a second Dispose is a no-op.
            disposedValue = true;
        }

        ~SourceSettings()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
