using System.Windows;
using System.Windows.Controls;
using CalMAN_Workflow;

namespace CalUI
{
    /// <summary>
    /// The button of an action button window (the data context): its image, or its text for a
    /// text button, enabled by the window's enable logic; a click runs the window's actions.
    /// </summary>
    public partial class ActionButtonVisuals : UserControl
    {
        public ActionButtonVisuals()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ((ActionButtonWindow)DataContext).ActionButton_Click(false);
        }
    }
}
