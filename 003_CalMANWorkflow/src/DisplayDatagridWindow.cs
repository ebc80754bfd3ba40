/*
 * Hosts a filtered list of display controls built on a display-control wrapper, together with a
 * show-title checkbox and an orientation property. The list loads its settings from saved data in
 * the constructor and writes them back in GetXMLData, so its state survives a save and restore.
 */
using Cal.CalIO;
using CalAppPlatform;
using CalBinding;

namespace CalMAN_Workflow
{
    public class DisplayDatagridWindow : ChildWindow, I_DDC_Provider
    {
        public DisplayControlWrapper DDC_VM { get; private set; }

        public CheckBoxProperty ShowTitle { get; private set; }
        public OrientationProperty OrientationProp { get; private set; }
        public DDC_FilteredList ControlsList { get; private set; }
        
        public DisplayDatagridWindow( ChildWindowBaseVM theAppContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData) : base (theAppContext, ChildWindowTypes.DISPLAY_DATAGRID, parent, restoreData, new ChartSubType[] { ChartSubType.RGB_ADJUST, ChartSubType.CMS, ChartSubType.DISPLAYCONTROLS, ChartSubType.CUBE_LUT}, new RunType[] { RunType.WF_7 })
        {
            DDC_VM = new DisplayControlWrapper(theAppContext);
            // The list wraps DDC_VM, so the wrapper has to exist first.
            ControlsList = new DDC_FilteredList(DDC_VM);
            ControlsList.LoadSettings(restoreData);

            ShowTitle = new CheckBoxProperty(CheckBoxTypes.SHOWTITLE, restoreData);
            OrientationProp = new OrientationProperty(restoreData);
            CheckBoxProps.CheckBoxes.Add(ShowTitle);
            _Properties.Add(OrientationProp);

            RestoreLocalData(restoreData);
        }

        public override ChildWindowSaved GetXMLData()
        {
            var cwi = base.GetXMLData();
            // The base record is built first, and the list then adds its own settings to that same
            // record.
            ControlsList.SaveSettings(cwi);
            return cwi;
        }

        public override void RestoreChildWindow2(ChildWindowSaved restoreData)
        {
            base.RestoreChildWindow2(restoreData);
            RestoreLocalData(restoreData);
        }

        private void RestoreLocalData(ChildWindowSaved restoreData)
        {
            InRestore = true;
            InRestore = false;
        }

        protected override void DisposeManaged()
        {
            // Each object is disposed and then nulled before the base is torn down.
            DDC_VM.Dispose();
            DDC_VM = null;
            ControlsList.Dispose();
            ControlsList = null;
            base.DisposeManaged();
        }

    }
}
