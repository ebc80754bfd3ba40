/*
 * Message window whose DataContext is the application settings object, so its XAML bindings read
 * and write those settings directly. The title bar drags the window, and both the close glyph and
 * the button close it.
 */
using System.Windows;
using System.Windows.Controls;
using WorkstationUI_Model;

namespace WorkstationUI_WPF
{
    /// <summary>
    /// Interaction logic for TelsalorMessageWithCheckBox.xaml
    /// </summary>
    public partial class TelsalorMessageWithCheckBox : Window
    {
        public TelsalorMessageWithCheckBox(WorkstationUI_Model.WorkstationSettings appSettings)
        {
            InitializeComponent();
            this.DataContext = appSettings;
            TelsalorTitlebar.MouseLeftButtonDown += (delegate
            {
                this.DragMove();
            });

            TelsalorCloseWndBtn.MouseLeftButtonDown += (delegate
            {
                // This handler closes on the mouse press itself, not on release.
                this.Close();
            });
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
