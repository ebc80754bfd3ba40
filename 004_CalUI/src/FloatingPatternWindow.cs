using System.Windows;
using System.Windows.Media;

namespace CalUI
{
    /// <summary>
    /// The window the patterns are shown in, created once by the main view model and reused:
    /// closing it only hides it.
    /// </summary>
    public class FloatingPatternWindow : Window
    {
        public FloatingPatternWindow(Window1VM mainAppContext)
        {
            MainAppContext = mainAppContext;
            DataContext = mainAppContext;
            Title = "Pattern";
            Background = Brushes.Black;
            Width = 640;
            Height = 480;
        }

        public Window1VM MainAppContext { get; private set; }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
            base.OnClosing(e);
        }
    }
}
