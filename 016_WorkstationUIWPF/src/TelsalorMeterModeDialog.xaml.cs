/*
 * Dialog that sets its label text and position once its DataContext becomes a
 * CalibrateWizardWindowVM. The label uses a localized string with the meter's name inserted, and
 * the window is placed 10 pixels in from the top-left corner of the current monitor. Dragging the
 * title bar moves it, and the close glyph and Back button both close it.
 */
using CalAppPlatform;
using System;
using System.Windows;
using System.Windows.Controls;

namespace WorkstationUI_WPF
{
    public partial class TelsalorMeterModeDialog : Window
    {
        public TelsalorMeterModeDialog()
        {
            InitializeComponent();

            // Handle the title bar dragging mouse event here.
            TelsalorTitlebar.MouseLeftButtonDown += (delegate
            {
                this.DragMove();
            });

            TelsalorCloseWndBtn.MouseLeftButtonDown += (delegate
            {
                this.Close();
            });
        }

        private void BackClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// This runs on every DataContext change; a value of any other type leaves the label and
        /// position unchanged.
        /// </summary>
        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            CalibrateWizardWindowVM vm = this.DataContext as CalibrateWizardWindowVM;
            if (vm != null)
            {
                String modeLabelText = Localizer.LOC("s5SelectMeterMode");
                // Replace swaps every literal {0} and leaves other braces alone, so a template
                // like "Select mode for {0}" with meter X becomes "Select mode for X".
                modeLabelText = modeLabelText.Replace("{0}", vm.Platform.CalContextManager.MeterResponse.Meter.MeterName);
                ModeLabel.Text = modeLabelText;

                var mon = vm.MonObserver.CurrentMonitor;
                // Manual placement is needed so the Left and Top values below are used instead of
                // the startup location.
                this.WindowStartupLocation = WindowStartupLocation.Manual;
                // For monitor bounds starting at Left 1920 and Top 0, the window is placed at
                // 1930, 10.
                this.Left = mon.MonitorBounds.Left + 10;
                this.Top = mon.MonitorBounds.Top + 10;
            }
        }
    }
}
