/*
 * Code-behind for the about dialog. A left mouse press on the caption drags the window, and a
 * static routed close command is always enabled. Its Executed handler closes the window.
 */
namespace WorkstationUI_WPF
{
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Resources;

    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Static, so every instance shares one command. Ctrl+F4 raises it in addition to any
        /// element bound to it.
        /// </summary>
        public static readonly RoutedUICommand CloseWindow = new RoutedUICommand("Close", "CloseWindow", typeof(AboutWindow), new InputGestureCollection() { new KeyGesture(Key.F4, System.Windows.Input.ModifierKeys.Control) });

        private void CaptionMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always true, so the close command is never disabled.
            e.CanExecute = true;
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }
    }
}
