using System.Windows.Controls;
using CalMAN_Workflow;

namespace CalUI
{
    /// <summary>
    /// Editor of the gamut targets; the context handed to it becomes its data context.
    /// </summary>
    public class GamutTargetEditor : UserControl
    {
        public ChildWindowBaseVM TheAppContext
        {
            get { return DataContext as ChildWindowBaseVM; }
            set { DataContext = value; }
        }
    }
}
