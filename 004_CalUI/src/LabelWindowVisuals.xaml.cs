using System.Windows.Controls;

namespace CalUI
{
    /// <summary>
    /// The text of a label window (the data context).
    /// </summary>
    public partial class LabelWindowVisuals : UserControl
    {
        public LabelWindowVisuals()
        {
            InitializeComponent();
        }
    }
}
