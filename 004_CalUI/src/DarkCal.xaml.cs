using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using CalMAN_Workflow;

namespace CalUI
{
    /// <summary>
    /// Interaction logic for DarkCal.xaml
    /// </summary>
    public partial class DarkCal : UserControl, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Created in the constructor and set as the DataContext; this control holds the only
        /// reference and disposes it.
        /// </summary>
        protected DarkCalVM darkCalVM;

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        public DarkCal(ChildWindowBaseVM appContext)
        {
            InitializeComponent();
            darkCalVM = new DarkCalVM(appContext);

            this.DataContext = darkCalVM;
        }

        private void DarkCal_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again whenever the control is re-added to the visual tree, so the
            // scope is reset to Global each time.
            this.contextscope = ContextScopes.Global;
            // Only the calibrate button gets this control as its DataContext; every other element
            // keeps darkCalVM from the constructor.
            btnCalibrate.DataContext = this;
        }//end of DarkCal_Loaded

        public ContextScopes contextscope
        {
            get { return darkCalVM.contextscope; }
            set
            {
                // Only a changed value is written to the view model. This setter raises no
                // PropertyChanged of its own.
                if (darkCalVM.contextscope != value)
                {
                    darkCalVM.contextscope = value;
                }
            }
        }//end of contextscope

        private void Calibrate_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            darkCalVM.Calibrate();
            // Forces a re-render once Calibrate has returned.
            InvalidateVisual();
        }//end of Calibrate_Click

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }//end of PropertyChanged

        #endregion

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            var element = e.OriginalSource as FrameworkElement;

            if (e.Key == Key.Return)
            {
                // Marking Return handled stops it from going further, and focus moves to the next
                // element in tab order, so Enter acts like Tab.
                e.Handled = true;
                element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }//end of TextBox_KeyDown

        // IDisposable
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // The view model is disposed only on the explicit Dispose path, never from the
                    // finalizer.
                    darkCalVM.Dispose();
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
            // Keeps the finalizer from running Dispose(false) after an explicit dispose.
            GC.SuppressFinalize(this);
        }//end of Dispose()

        ~DarkCal()
        {
            Dispose(false);

        }//end of ~DarkCal()
        #endregion

    }//end of DarkCal()
}//end of CalUI namespace
