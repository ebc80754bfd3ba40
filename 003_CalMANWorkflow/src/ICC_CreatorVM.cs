using CalBinding;

namespace CalMAN_Workflow
{
    /// <summary>
    /// View model of the ICC profile creator panel; the UI works through the application context.
    /// </summary>
    public class ICC_CreatorVM : SimpleDependencyObject
    {
        public ICC_CreatorVM(CalAppContext context)
        {
            TheAppContext = context;
        }

        public CalAppContext TheAppContext { get; private set; }
    }
}
