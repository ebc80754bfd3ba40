/*
 * A window owned by the application's main window, with a single button handler that closes it.
 */
using System.Windows;

namespace CalUI
{
    /// <summary>
    /// Interaction logic for DiscIR_AppWindow.xaml
    /// </summary>
    public partial class DiscIR_AppWindow : Window
    {
        public DiscIR_AppWindow()
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
