using CalBinding;

namespace CalMAN_Workflow
{
    /// <summary>
    /// View model of the disc/IR code editor panel; the UI edits the codes through its context.
    /// </summary>
    public class Disc_IR_EditorVM : SimpleDependencyObject
    {
        public Disc_IR_EditorVM(ChildWindowBaseVM context)
        {
            ChildContext = context;
        }

        public ChildWindowBaseVM ChildContext { get; private set; }
    }
}
