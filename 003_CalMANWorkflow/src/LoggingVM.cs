using CalBinding;

namespace CalMAN_Workflow
{
    /// <summary>
    /// View model of the logging panel; the UI shows and edits the logging options of its context.
    /// </summary>
    public class LoggingVM : SimpleDependencyObject
    {
        public LoggingVM(ChildWindowBaseVM context)
        {
            ChildContext = context;
        }

        public ChildWindowBaseVM ChildContext { get; private set; }
    }
}
