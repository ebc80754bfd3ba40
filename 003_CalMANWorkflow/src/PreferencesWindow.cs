/*
 * Wraps an options settings view model in a child window, so that preferences can appear in a
 * workflow. PrefsVM is built once from the child context, and restoring only defers to the base,
 * so the window saves no data of its own.
 */
using CalAppPlatform;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    public class PreferencesWindow : ChildWindow, IPreferencesDataContext
    {
        public OptionsSettingsVM PrefsVM { get; private set; }

        public PreferencesWindow(ChildWindowBaseVM childContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData) : base(childContext, ChildWindowTypes.PREFERENCES, parent, restoreData, new ChartSubType[1], new RunType[] { RunType.WF_7 })
        {
            PrefsVM = new OptionsSettingsVM(childContext);
        }

        public override void RestoreChildWindow2(ChildWindowSaved restoreData)
        {
            base.RestoreChildWindow2(restoreData);
        }
    }
}
