using CalBinding;

namespace CalMAN_Workflow
{
    /// <summary>
    /// View model of the display controls (DDC) panel; made from a panel context or from the
    /// application context, the UI reaches the display through TheAppContext.
    /// </summary>
    public class DisplayControlWrapper : SimpleDependencyObject
    {
        public DisplayControlWrapper(ChildWindowBaseVM context)
            : this(context.TheAppContext)
        {
        }

        public DisplayControlWrapper(CalAppContext context)
        {
            TheAppContext = context;
        }

        public CalAppContext TheAppContext { get; private set; }
    }
}
