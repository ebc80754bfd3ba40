/*
 * Defines a child window of type DATAGRID that can run under the run types listed in its
 * constructor. It adds a single DataGridProperty to the base property list. On restore, the base
 * class restores first and then the grid property reads its own part of the same saved data.
 */
using CalAppPlatform;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    #region Child Window

    public class DatagridWindow : ChildWindow
    {
        private ChildWindowBaseVM theAppContext;
        public DataGridProperty DataGridProp { get; private set; }

        public DatagridWindow(ChildWindowBaseVM theAppContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
            : base(theAppContext, ChildWindowTypes.DATAGRID, parent, restoreData, new ChartSubType[1], new[] { RunType.SINGMEAS, RunType.EXTERNAL, RunType.CALIBRATE, RunType.FIXEDCAL, RunType.BATCH, RunType.SMARTCAL, RunType.CUSTOMWP, RunType.DELTAE })
        {
            // The grid property gets the window, the app context and the saved data. It must be
            // created before it is added to base._Properties, because the base class reads its
            // properties from that list.
            DataGridProp = new DataGridProperty(this, theAppContext, restoreData, "Label");
            base._Properties.Add(DataGridProp);
            this.theAppContext = theAppContext;
        }

        public override ChildWindowSaved GetXMLData()
        {
            return base.GetXMLData();
        }

        public override void RestoreChildWindow2(ChildWindowSaved restoreData)
        {
            base.RestoreChildWindow2(restoreData);
            // Runs after the base restore, so the grid's own settings are applied on top of the
            // restored window state.
            DataGridProp.RestoreData(restoreData);
        }
    }

    #endregion

}
