using CalBinding;

namespace CalMAN_Workflow
{
    /// <summary>
    /// View model of the preferences panel; MainAppContext gives the UI the settings and workflow load/save.
    /// </summary>
    public class OptionsSettingsVM : SimpleDependencyObject
    {
        public OptionsSettingsVM(ChildWindowBaseVM context)
        {
            ChildContext = context;
        }

        public ChildWindowBaseVM ChildContext { get; private set; }

        public CalAppContext MainAppContext { get { return ChildContext.TheAppContext; } }
    }
}
