using System.Windows;
using System.Windows.Controls;
using CalMAN_Workflow;

namespace CalUI
{
    /// <summary>
    /// The ICC creator window (its data context): its button queues the display action that
    /// creates the ICC profile on the application's current IO context.
    /// </summary>
    public partial class ICC_Creator : UserControl
    {
        public ICC_Creator()
        {
            InitializeComponent();
        }

        private void Create_Click(object sender, RoutedEventArgs e)
        {
            ICC_CreatorWindow window = DataContext as ICC_CreatorWindow;
            if (window != null)
                AppActions.PerformAction("DISPLAYACTION.CREATE_ICC", window.ICC_VM.TheAppContext, window.ICC_VM.TheAppContext.CurrentIOContext);
        }
    }
}
