using CalBinding;

namespace CalMAN_Workflow
{
    /// <summary>
    /// View model of the display matching panel; the UI works on the contexts of its child context.
    /// </summary>
    public class DisplayMatchingVM : SimpleDependencyObject
    {
        public DisplayMatchingVM(ChildWindowBaseVM context)
        {
            ChildContext = context;
        }

        public ChildWindowBaseVM ChildContext { get; private set; }
    }
}
