using System.Windows.Controls;

namespace CalUI
{
    /// <summary>
    /// The colour comparator window: the label of the current point of its run type, and the point
    /// as measured beside its target, as two patches.
    /// </summary>
    public partial class ColorComparatorControl : UserControl
    {
        public ColorComparatorControl()
        {
            InitializeComponent();
        }
    }
}
