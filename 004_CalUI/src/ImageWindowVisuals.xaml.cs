using System.Windows.Controls;

namespace CalUI
{
    /// <summary>
    /// The workflow image of a graphic window (the data context).
    /// </summary>
    public partial class ImageWindowVisuals : UserControl
    {
        public ImageWindowVisuals()
        {
            InitializeComponent();
        }
    }
}
