using System.Windows.Controls;

namespace CalUI
{
    /// <summary>
    /// The colour of the pattern the source shows now, as the pattern window (the data context)
    /// follows it; a pattern without levels shows black.
    /// </summary>
    public partial class PatternWindowControl : UserControl
    {
        public PatternWindowControl()
        {
            InitializeComponent();
        }
    }
}
