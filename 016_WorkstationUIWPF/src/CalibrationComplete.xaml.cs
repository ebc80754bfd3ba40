/*
 * Code-behind for the completion panel: Exit closes the hosting window, and Restart begins a new
 * session on the wizard view model taken from the DataContext.
 */
using System.Windows;
using System.Windows.Controls;

using WorkstationUI_WPF;

namespace WorkstationUI_WPF
	{
	/// <summary>
	/// Interaction logic for CalibrationComplete.xaml
	/// </summary>
	public partial class CalibrationComplete : UserControl
		{
		public CalibrationComplete()
			{
			InitializeComponent();
			}
		private void ExitClick (object sender, RoutedEventArgs e)
			{
			Window window = Window.GetWindow(this);
			// GetWindow returns null when the control has no hosting window.
			if (window != null)
				window.Close();
			}

		private void RestartClick(object sender, RoutedEventArgs e)
			{
			if (this.DataContext is CalibrateWizardWindowVM wizContext)
				wizContext.StartCalSession();
			}
		}
	}
