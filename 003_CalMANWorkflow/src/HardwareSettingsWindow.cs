using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Settings panel for the connected hardware; its sub type picks the meter, source, display or
    /// dark calibration page. The controls come from the UI and work on the context manager.
    /// </summary>
    public class HardwareSettingsWindow : ChildWindow
    {
        public HardwareSettingsWindow(ChildWindowBaseVM childContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
            : base(childContext, ChildWindowTypes.HARDWARE_SETTINGS, parent, restoreData,
            new ChartSubType[] { ChartSubType.METERSETTINGS, ChartSubType.SOURCESETTINGS, ChartSubType.DISPLAYSETTINGS, ChartSubType.DARKCAL },
            new RunType[] { RunType.WF_7 })
        {
        }

        public ContextManager TheContextManager { get { return childWindowContext.TheContextManager; } }

        /// <summary>
        /// The window's context, which the settings panels it shows are built on.
        /// </summary>
        public ChildWindowBaseVM ChildContext { get { return childWindowContext; } }
    }
}
