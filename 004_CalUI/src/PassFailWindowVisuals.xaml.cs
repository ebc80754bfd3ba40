using System.Windows.Controls;

namespace CalUI
{
    /// <summary>
    /// The label of a pass/fail window (the data context), ticked while its statement passes.
    /// </summary>
    public partial class PassFailWindowVisuals : UserControl
    {
        public PassFailWindowVisuals()
        {
            InitializeComponent();
        }
    }
}
