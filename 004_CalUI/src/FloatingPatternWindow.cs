using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace CalUI
{
    /// <summary>
    /// The window the patterns are shown in, created once by the main view model and reused:
    /// closing it only hides it. It is filled with the colour of the last pattern the current
    /// context's source showed (the source tells of it on the IO thread; the binding carries it to
    /// the window's thread).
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
            MultiBinding pattern = new MultiBinding() { Converter = new LevelsToBrushConverter() };
            foreach (string value in new[] { "RedLevel", "GreenLevel", "BlueLevel", "Is8Bit", "IsVideoLevel" })
                pattern.Bindings.Add(new Binding("CurrentIOContext.Source.LastPattern." + value));
            SetBinding(BackgroundProperty, pattern);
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
