/*
 * A modal prompt, owned by the main window, for a profile mode change. Each button records New,
 * Reset or Cancel in PromptResult and closes the window.
 */
using System.Windows;
using CalMAN_Workflow;

namespace CalUI
{
    /// <summary>
    /// Interaction logic for ProfileModeChangeWindow.xaml
    /// </summary>
    public partial class ProfileModeChangeWindow : Window, IProfileModeChangePrompt
    {
        public ProfileModeChangePromptResult PromptResult { get; private set; }

        public ProfileModeChangeWindow()
        {
            this.Owner = Application.Current.MainWindow;
            // Cancel is the default, so closing the window without a button, such as from the
            // title bar, reads as a cancel.
            this.PromptResult = ProfileModeChangePromptResult.Cancel;
            InitializeComponent();
        }

        private void New_Prof_Click(object sender, RoutedEventArgs e)
        {
            this.PromptResult = ProfileModeChangePromptResult.New;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.PromptResult = ProfileModeChangePromptResult.Cancel;
            Close();
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            this.PromptResult = ProfileModeChangePromptResult.Reset;
            Close();
        }

        /// <summary>
        /// This hides Window.ShowDialog and converts WPF's nullable bool result into the Windows
        /// Forms DialogResult that IProfileModeChangePrompt callers receive.
        /// </summary>
        public System.Windows.Forms.DialogResult ShowDialog()
        {
            return Util.Convert_WPF_ShowDiaglog(base.ShowDialog());
        }
    }
}
