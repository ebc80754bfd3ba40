using System.Windows.Controls;

namespace WorkstationUI_WPF
{
    /// <summary>
    /// The close-lid prompt shown over the wizard; its DataContext is the wizard's CloseLidViewModel.
    /// </summary>
    public partial class CloseLidView : UserControl
    {
        public CloseLidView()
        {
            InitializeComponent();
        }
    }
}
