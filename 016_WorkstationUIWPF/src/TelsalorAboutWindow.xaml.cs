/*
 * Runs an about window that the user drags by its title bar and closes through a custom close
 * button. Closing never destroys it: it is hidden and kept, and the tray parent is told it no
 * longer has a child open, so the same instance can be shown again. Backup and restore buttons
 * pass the work to the TrayWindowVM found in the DataContext. A license button opens a file whose
 * path comes from brand information. The window also exposes its native handle through the
 * WinForms IWin32Window interface.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace WorkstationUI_WPF
{
    /// <summary>
    /// TelsalorAboutWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TelsalorAboutWindow : Window, System.Windows.Forms.IWin32Window
    {
        private TrayWindow trayParent;

        // 1 closeBrn has been down; 0 not;
        private int TelsalorCloseBtnStatus = 0;

        public TelsalorAboutWindow(TrayWindow parent)
        {
            trayParent = parent;
            InitializeComponent();

            TelsalorTitlebar.MouseLeftButtonDown += (delegate
            {
                this.DragMove();
            });

            // A press on the close button sets the flag, so releasing the mouse anywhere over the
            // title bar afterwards still closes the window.
            TelsalorTitlebar.MouseLeftButtonUp += (delegate
            {
                // if user have pressed down TelsalorCloseWndBtn last,
                // and inside the button rectangle,
                // and release mouse left button,
                if (TelsalorCloseBtnStatus == 1)
                {
                    // Close goes through OnClosing, which only hides the window, so the flag must
                    // be reset for the next showing.
                    this.Close();
                    TelsalorCloseBtnStatus = 0;
                }
            });

            TelsalorCloseWndBtn.MouseLeftButtonDown += (delegate
            {
                TelsalorCloseBtnStatus = 1;
            });

            TelsalorCloseWndBtn.MouseLeftButtonUp += (delegate
            {
                this.Close();
                TelsalorCloseBtnStatus = 0;
            });
        }

        private void RestoreDBClick(object sender, RoutedEventArgs e)
        {
            // If the DataContext is not a TrayWindowVM, the click does nothing.
            var model = this.DataContext as TrayWindowVM;
            if(model != null)
                model.RestoreDB(this);
        }

        private void ShowLicennse(object sender, RoutedEventArgs e)
        {
            // The XPath string() call reads the LicenseFile attribute of Identity; if that
            // attribute is missing or no such file exists, nothing is opened.
            var licence = (string)WorkstationUI_Model.WorkstationFeatures.NavBrandInfo.Evaluate("string(//Identity/@LicenseFile)");
            if(File.Exists(licence))
                System.Diagnostics.Process.Start(licence);
        }



        private void BackupDBClick(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as TrayWindowVM;
            if (model != null)
                model.BackupDB(this);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Hiding and then cancelling keeps this instance alive, so later Close calls only hide
            // it again and never dispose it.
            this.Hide();
            e.Cancel = true;
            // The base method runs with Cancel already true, so any Closing handlers see a
            // cancelled close.
            base.OnClosing(e);

            // parent is TrayWindow.
            this.trayParent.HasChildOpen = false;
        }


        public IntPtr Handle
        {
            get
            {
                // A new helper is built on each read; the handle is zero until the window's native
                // window has been created.
                var w = new System.Windows.Interop.WindowInteropHelper(this);
                return w.Handle;
            }
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each time the window becomes visible again, the close button is repainted and
            // pending drawing work is flushed so it shows its current state.
            if(this.Visibility == Visibility.Visible)
            {
                TelsalorCloseWndBtn.InvalidateVisual();
                TelsalorCloseWindowBtnView.InvalidateVisual();
                WorkstationUI_WPF.Utility.DoAllDrawEvents(this.Dispatcher);
            }
        }
    }
}
