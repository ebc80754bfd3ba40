/*
 * Shows a text label, headed by a localized content caption, with configurable alignment. The
 * content and alignment properties are restored from saved data and registered. The constructor
 * raises UpdateVisualsRequest once, and it is the only place in this class that raises it.
 */
using CalAppPlatform;
using System;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    public class LabelWindow : ChildWindow, IChangeVisualsRequest
    {
        public TextContentProperty ContentProp { get; private set; }
        public TextAlignmentProperty TextAlignmentProp { get; private set; }

        public LabelWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData) : base(newContext, ChildWindowTypes.LABEL, parent, restoreData, new ChartSubType[1], new RunType[] { RunType.WF_7 })
        {
            ContentProp = new TextContentProperty(Localizer.LOC("LABEL_CONTENT") );
            ContentProp.RestoreData(restoreData);
            _Properties.Add(ContentProp);

            TextAlignmentProp = new TextAlignmentProperty();
            TextAlignmentProp.RestoreData(restoreData);
            _Properties.Add(TextAlignmentProp);

            OnVisualsRequest();
        }

        public event EventHandler UpdateVisualsRequest;

        private void OnVisualsRequest()
        {
            // Copying the delegate first keeps the null check and the call on the same handler
            // list.
            var ev = UpdateVisualsRequest;

            if (ev != null)
                ev(this, new EventArgs());
        }
    }
}
