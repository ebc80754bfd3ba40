/*
 * Window showing preset information. The user moves it by dragging its caption and closes it
 * through the CloseWindow routed command, whose Ctrl+F4 gesture is declared with the command.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace WorkstationUI_WPF
{
    /// <summary>
    /// Interaction logic for PresetInfoView.xaml
    /// </summary>
    public partial class PresetInfoView : System.Windows.Window
    {
        /// <summary>
        /// Being static and readonly, one command instance is shared by every PresetInfoView, and
        /// its Ctrl+F4 input gesture triggers it without a separate key binding.
        /// </summary>
        public static readonly RoutedUICommand CloseWindow = new RoutedUICommand("Close", "CloseWindow", typeof(PresetInfoView),
                                                                                 new InputGestureCollection() { 
                                                                                 new KeyGesture(Key.F4, ModifierKeys.Control) 
                                                                                 });


        public PresetInfoView()
        {
            InitializeComponent();
        }

        // Move window on mouse left button down
        private void CaptionMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left mouse button is held, which this event
            // guarantees.
            this.DragMove();
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Closing is always allowed, so the command is never disabled.
            e.CanExecute = true;
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }
    }
}
