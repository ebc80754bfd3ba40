using System.Windows.Controls;

namespace CalUI
{
    /// <summary>
    /// The display matching window (its data context): the names of the contexts its matching
    /// view model works on, the ones selected as its data source.
    /// </summary>
    public partial class DisplayMatchingEditor : UserControl
    {
        public DisplayMatchingEditor()
        {
            InitializeComponent();
        }
    }
}
