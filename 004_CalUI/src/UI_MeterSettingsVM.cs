using Cal.CalIO;
using CalMAN_Workflow;

namespace CalUI
{
    /// <summary>
    /// The meter settings of the main context, for the meter settings panel: the workflow's meter
    /// settings with the main context and its current IO context at hand.
    /// </summary>
    public class UI_MeterSettingsVM : MeterSettingsVM
    {
        public UI_MeterSettingsVM(CalAppContext mainAppContext) : base(new ChildWindowBaseVM(mainAppContext, mainAppContext.CurrentWorkflow, null))
        {
            MainAppContext = mainAppContext;
        }

        public CalAppContext MainAppContext { get; private set; }

        public new CalContext CurrentIOContext
        {
            get { return MainAppContext.CurrentIOContext; }
        }
    }
}
