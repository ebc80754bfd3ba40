using System.Windows;
using System.ComponentModel;
using CalMAN_Workflow;
using Cal.CalIO;

namespace CalUI
{
    public partial class GamutTargetEditorAppWindow : Window
    {
        public GamutTargetEditorAppWindow()
        {
            InitializeComponent();
            // Owned by the main window, so this window stays above it and closes with it.
            this.Owner = Application.Current.MainWindow;
        }

        public GamutTargetEditor TargetEditor { get { return targetEditor; } }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Clearing the editor's data context on close drops its bindings to the edited target
            // and releases the view model the editor built (and its quick gamut context).
            TargetEditor.DataContext = null;
        }
    }
}
