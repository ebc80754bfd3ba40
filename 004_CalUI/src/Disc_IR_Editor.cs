using System.Windows.Controls;
using CalMAN_Workflow;

namespace CalUI
{
    /// <summary>
    /// Editor of the disc IR settings; the context handed to it becomes its data context.
    /// </summary>
    public class Disc_IR_Editor : UserControl
    {
        public ChildWindowBaseVM TheAppContext
        {
            get { return DataContext as ChildWindowBaseVM; }
            set { DataContext = value; }
        }
    }
}
