/*
 * Hosts the calibration wizard, with a view model as its DataContext. Close requests arrive
 * through the event aggregator. A request that needs a restart launches a new copy with "delay"
 * and shuts this one down. Any other close only hides the window, which is reused. Step changes
 * switch the window between maximized, borderless, topmost mode for the FindMeter, Pattern and
 * Target steps and a window sized to its content for the other steps. Visibility changes decide
 * whether prompts use this window or the tray window as their owner. Each page the frame loads is
 * handed to the view model's command.
 */
namespace WorkstationUI_WPF
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using hpdca.ux.Common;
    using hpdca.ux.Events;

    public partial class CalibrateWizardWindow : Window, hpdca.ux.Common.IHandleEvent<hpdca.ux.Events.CloseAppRequestEvent>
    {
        private TrayWindow trayParent;
        private CalibrateWizardWindowVM VM;
        private bool isFullscreen = false;

        public CalibrateWizardWindow(TrayWindow parent, CalibrateWizardWindowVM vm)
        {
            this.VM = vm;
            this.trayParent = parent;

            this.InitializeComponent();

            this.Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/WUI;component/Images/RalteRenLogo.ico"));

            DataContext = this.VM;

            this.VM.PropertyChanged += this.VM_PropertyChanged;
            // Registers this instance, so Handle is called whenever a CloseAppRequestEvent is
            // published.
            EventAggregator.Instance.Subscribe(this);
        }

        public void Handle(CloseAppRequestEvent message)
        {
            if (message.IsRestartRequired)
            {
                // The "delay" argument makes the new instance's DoStartup wait before taking the
                // mutex that this process still holds.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(System.Windows.Application.ResourceAssembly.Location) { Arguments = @"delay" });
                System.Windows.Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                System.Windows.Application.Current.Shutdown();
            }
            else
            {
                // Close is intercepted by OnClosing, so this only hides the window.
                this.Close();
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // all-lways hide this window, prevent shutdown
            // this main window gets created only once per app lifetime
            this.Hide();
            // Cancelling keeps the window object alive so it can be shown again later.
            e.Cancel = true;
            base.OnClosing(e);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // If the view model or its monitor observer is null, null is passed as the monitor.
            Utility.PositionWindowToMonitor(this.VM?.MonObserver?.CurrentMonitor, this, sizeInfo.NewSize);
        }

        private void MainFrame_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Each page the frame loads for CurrentView gets its view model from the wizard.
            this.VM.FrameContentLoadedCommand.Execute(this.MainFrame.Content);
        }

        private void CaptionMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void VM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only CurrentStep changes affect the window layout.
            if (e.PropertyName == nameof(CalibrateWizardWindowVM.CurrentStep))
            {
                // If we are going to findmeter we need to go full screen
                if (this.VM.CurrentStep == WizardSteps.FindMeter || this.VM.CurrentStep == WizardSteps.Pattern || this.VM.CurrentStep == WizardSteps.Target)
                {
                    // Sizing is switched to Manual, so the maximized state sets the window size
                    // rather than the content.
                    this.SizeToContent = System.Windows.SizeToContent.Manual;
                    this.WindowStyle = System.Windows.WindowStyle.None;
                    this.VM.ShowCaption = false;
                    this.WindowState = System.Windows.WindowState.Maximized;
                    this.isFullscreen = true;
                    this.Topmost = true;
                }
                else
                {
                    this.VM.ShowCaption = true;
                    // restore original size
                    if (this.isFullscreen)
                    {
                        // Size is restored only when leaving full screen. Moving between two
                        // normal steps leaves the window size unchanged.
                        this.WindowState = System.Windows.WindowState.Normal;
                        this.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
                    }

                    this.isFullscreen = false;
                    this.Topmost = false;
                }
            }
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
            {
                // While the wizard is visible it owns prompts. When hidden, ownership returns to
                // the tray window.
                CalIOPrompt.MainWindow = this;
            }
            else
            {
                CalIOPrompt.MainWindow = trayParent;
            }
        }
    }
}
