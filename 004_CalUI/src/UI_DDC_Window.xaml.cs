/*
 * Window that lists the controls of a UI_DDC_VM built from the application context, with buttons
 * that cycle the view model's DDC_Mode through DDC_Modes in either direction. Closing is turned
 * into hiding, so the same window instance can be shown again, and IsOpen records that it is no
 * longer visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;

using System.ComponentModel;
using CalMAN_Workflow;
using System.Windows.Data;

namespace CalUI
{
    /// <summary>
    /// Interaction logic for DDC_Window.xaml
    /// </summary>
    public partial class UI_DDC_Window : Window
    {

        private UI_DDC_VM DDC_ControlsVM = null;

        public UI_DDC_Window(CalAppContext appContext)
        {
            // The DataContext is set before InitializeComponent so that XAML bindings resolve
            // against the view model as soon as they are created. UpdateDataContext runs
            // afterwards because ddcControls exists only once the XAML is loaded.
            DDC_ControlsVM = new UI_DDC_VM(appContext);
            this.DataContext = DDC_ControlsVM;
            InitializeComponent();
            UpdateDataContext(DDC_ControlsVM);

        }

        private void UpdateDataContext(UI_DDC_VM ddcVM)
        {
            if (ddcVM != null)
            {
                ddcControls.ControlsList = ddcVM.ControlsList;
                ddcControls.ShowTitle = true;
                // Binding to the view model as an explicit Source keeps the grid's SubType
                // following DDC_Mode whenever it changes.
                ddcControls.SetBinding(DisplayDatagridControl.SubTypeProperty, new Binding("DDC_Mode") { Source = ddcVM });
            }
        }

        #region DDC_Mode Buttons

        private void Prev_DDC_Mode(object sender, RoutedEventArgs e)
        {
            UI_DDC_VM ddcVM = this.DataContext as UI_DDC_VM;
            if (ddcVM != null)
            {
                int indexCurrent = Array.IndexOf(ddcVM.DDC_Modes, ddcVM.DDC_Mode);

                // Wraps backwards. With four modes and the current mode at index 0, the index
                // becomes 4 and then 3, which selects the last mode.
                if (indexCurrent == 0) { indexCurrent = ddcVM.DDC_Modes.Length; }

                indexCurrent -= 1;
                ddcVM.DDC_Mode = ddcVM.DDC_Modes[indexCurrent];
            }
        }

        private void Next_DDC_Mode(object sender, RoutedEventArgs e)
        {
            UI_DDC_VM ddcVM = this.DataContext as UI_DDC_VM;
            if (ddcVM != null)
            {
                int indexCurrent = Array.IndexOf(ddcVM.DDC_Modes, ddcVM.DDC_Mode);

                // Wraps forwards. With four modes and index 3, the index becomes 4 and resets to
                // 0. A mode not found in the array gives -1 + 1 = 0, the first mode.
                indexCurrent += 1;
                if (indexCurrent == ddcVM.DDC_Modes.Length) { indexCurrent = 0; }

                ddcVM.DDC_Mode = ddcVM.DDC_Modes[indexCurrent];
            }
        }

        #endregion



        public bool IsOpen { get; set; }
        /// <summary>
        /// Cancelling after the base call keeps the window alive, so callers can check IsOpen and
        /// show it again rather than creating a new one.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            this.Hide();
            this.IsOpen = false;
            e.Cancel = true;

        }
    }
}
