/*
 * Dialog asking the user to choose a meter mode. It fills itself in from a CalibrateWizardWindowVM
 * when that becomes the DataContext, and Back just closes it.
 */
using System;
using System.Windows;
using CalAppPlatform;

namespace WorkstationUI_WPF {
	public partial class MeterModeDialog : System.Windows.Window {
		public MeterModeDialog() {
			InitializeComponent();
		}

		private void BackClick(object sender, RoutedEventArgs e) {
			Close();
		}

		private void Window_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) {
			CalibrateWizardWindowVM vm = this.DataContext as CalibrateWizardWindowVM;
			// Any other or null DataContext leaves the label text and window position untouched.
			if (vm != null) {
				string start = Localizer.LOC("s5SelectMeterMode");
				start = start.Replace("{0}", vm.Platform.CalContextManager.MeterResponse.Meter.MeterName);
				ModeLabel.Text = start;

				var screen = vm.MonObserver.CurrentMonitor;
				// Manual startup location makes Left and Top take effect, placing the window 10
				// units in from the current monitor's top-left corner.
				WindowStartupLocation = WindowStartupLocation.Manual;
				Left = screen.MonitorBounds.Left + 10;
				Top = screen.MonitorBounds.Top + 10;
			}
		}
	}
}
