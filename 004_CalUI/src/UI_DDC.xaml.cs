/*
 * Hosts a DisplayDatagridControl for a UI_DDC_VM view model and lets the user step through its
 * DDC_Modes with previous and next buttons. Whenever the DataContext is a UI_DDC_VM, at
 * construction or on change, the grid takes its controls list. Its SubType is also bound to the
 * view model's DDC_Mode, so setting DDC_Mode from the buttons updates the grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CalMAN_Workflow;

namespace CalUI
{
    /// <summary>
    /// Interaction logic for UI_DDC.xaml
    /// </summary>
    public partial class UI_DDC : UserControl
    {
        public UI_DDC()
        {
            InitializeComponent();
            this.UpdateDataContext(this.DataContext as UI_DDC_VM);
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.UpdateDataContext(this.DataContext as UI_DDC_VM);
        }

        private void UpdateDataContext(UI_DDC_VM ddcVM)
        {
            if (ddcVM != null)
            {
                ddcControls.ControlsList = ddcVM.ControlsList;
                ddcControls.ShowTitle = true;
                ddcControls.SetBinding(DisplayDatagridControl.SubTypeProperty, new Binding("DDC_Mode") { Source = ddcVM });
            }
        }

        private void Prev_DDC_Mode(object sender, RoutedEventArgs e)
        {
            UI_DDC_VM ddcVM = this.DataContext as UI_DDC_VM;
            if (ddcVM != null)
            {
                int index = Array.IndexOf(ddcVM.DDC_Modes, ddcVM.DDC_Mode);
                // Wraps from the first mode to the last. If the current mode is not in the list,
                // IndexOf returns -1 and the last mode is chosen.
                if (index <= 0) index = ddcVM.DDC_Modes.Length;
                index--;                
                ddcVM.DDC_Mode = ddcVM.DDC_Modes[index];
            }
        }

        private void Next_DDC_Mode(object sender, RoutedEventArgs e)
        {
            UI_DDC_VM ddcVM = this.DataContext as UI_DDC_VM;
            if (ddcVM != null)
            {
                int index = Array.IndexOf(ddcVM.DDC_Modes, ddcVM.DDC_Mode);
                index++;
                // Wraps from the last mode to the first. A mode missing from the list gives -1,
                // which steps to 0 and so also selects the first mode. For example, with three
                // modes and index 2, index becomes 3 and is reset to 0.
                if (index == ddcVM.DDC_Modes.Length) index = 0;
                ddcVM.DDC_Mode = ddcVM.DDC_Modes[index];
            }
        }
    }
}
