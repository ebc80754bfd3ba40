using System.Windows.Controls;

namespace CalUI
{
    /// <summary>
    /// The ECDIS check window (its data context): whether the check passed and every patch is
    /// measured, and the patches failing the dE, luminance and cross-check limits.
    /// </summary>
    public partial class ECIDS_CheckVisuals : UserControl
    {
        public ECIDS_CheckVisuals()
        {
            InitializeComponent();
        }
    }
}
