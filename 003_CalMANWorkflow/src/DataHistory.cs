using System.Collections.Generic;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// A data history tab of a layout: its own calibration context (options taken from the
    /// layout's), its panels and the ten toolbar buttons. A save with data carries the context's
    /// measurements; a workflow-only save carries just its options.
    /// </summary>
    public class DataHistory : DataHistoryReportPageBase
    {
        private const string BUTTON_KEY = "Button";

        private XML_ContextData restoreContextData;
        private WorkflowSaveRestoreTypes restoreType;

        public ActionButtonWindow Button1 { get; private set; }
        public ActionButtonWindow Button2 { get; private set; }
        public ActionButtonWindow Button3 { get; private set; }
        public ActionButtonWindow Button4 { get; private set; }
        public ActionButtonWindow Button5 { get; private set; }
        public ActionButtonWindow Button6 { get; private set; }
        public ActionButtonWindow Button7 { get; private set; }
        public ActionButtonWindow Button8 { get; private set; }
        public ActionButtonWindow Button9 { get; private set; }
        public ActionButtonWindow Button10 { get; private set; }

        public DataHistory(CalAppContext mainAppContext, Layout parent)
            : this(null, mainAppContext, parent, WorkflowSaveRestoreTypes.WorkflowOnly)
        {
        }

        public DataHistory(XML_DataHistory savedData, CalAppContext mainAppContext, Layout parent, WorkflowSaveRestoreTypes restoreType)
            : base(mainAppContext, parent, savedData)
        {
            this.restoreType = restoreType;
            if (savedData != null)
            {
                restoreContextData = savedData.saveData;
            }

            List<ChildWindowSavedProperty> savedProperties = savedData != null ? savedData.Properties : null;
            Button1 = NewButton(1, savedProperties);
            Button2 = NewButton(2, savedProperties);
            Button3 = NewButton(3, savedProperties);
            Button4 = NewButton(4, savedProperties);
            Button5 = NewButton(5, savedProperties);
            Button6 = NewButton(6, savedProperties);
            Button7 = NewButton(7, savedProperties);
            Button8 = NewButton(8, savedProperties);
            Button9 = NewButton(9, savedProperties);
            Button10 = NewButton(10, savedProperties);

            InitContextComponents(savedData);
            if (savedData == null)
            {
                DoLocalInit();
            }
        }

        ActionButtonWindow NewButton(int number, List<ChildWindowSavedProperty> savedProperties)
        {
            ChildWindowSaved restoreData = null;
            ChildWindowSavedProperty node;
            if (savedProperties.TryFindNode(BUTTON_KEY + number, out node))
            {
                restoreData = new ChildWindowSaved() { ItemType = ChildWindowTypes.ACTIONBUTTON, Properties = node.NestedProperties };
            }
            return new ActionButtonWindow(new ChildWindowBaseVM(MainAppContext, this), this, restoreData);
        }

        ActionButtonWindow[] Buttons
        {
            get { return new[] { Button1, Button2, Button3, Button4, Button5, Button6, Button7, Button8, Button9, Button10 }; }
        }

        /// <summary>
        /// Creates the history's context from the layout's options and, for a restore with data,
        /// puts the saved measurements back. Runs once.
        /// </summary>
        public override void DoLocalInit()
        {
            if (calContext != null)
            {
                return;
            }
            Layout layout = Parent as Layout;
            IOptionParent options = layout.LayoutColorspaceOptions.GetChildOptions("History " + TitleProp.Title,
                WorkflowColorspaceProperties.DataHistoryTabColorspaceOptions, WorkflowColorspaceProperties.DataHistoryTabIsolateLevelsOptions);
            CalContext newContext = MainAppContext.TheContextManager.GetNewContext(options);
            if (restoreContextData != null)
            {
                newContext.RestoreSerializedData(restoreContextData, restoreType != WorkflowSaveRestoreTypes.WorkflowOnly, 0);
                restoreContextData = null;
            }
            calContext = newContext;
            OnPropertyChanged("calContext");
        }

        public override XML_DataHistory GetSaveData(WorkflowSaveRestoreTypes saveType)
        {
            DoLocalInit();
            XML_DataHistory saveData = GetBaseSaveData(XML_DataHistoryType.DataHistory);
            int number = 1;
            foreach (ActionButtonWindow button in Buttons)
            {
                saveData.Properties.Add(new ChildWindowSavedProperty(BUTTON_KEY + number, "") { NestedProperties = button.GetXMLData().Properties });
                number++;
            }
            if (saveType == WorkflowSaveRestoreTypes.WorkflowAndData)
            {
                saveData.saveData = calContext.GetSerializedData();
            }
            else
            {
                saveData.saveData = new XML_ContextData();
                saveData.saveData.ContextOptions = calContext.Options.GetSerializedData();
            }
            return saveData;
        }

        /// <summary>
        /// A new, empty history for a new layout.
        /// </summary>
        public static XML_DataHistory GetEmptyDataHistory()
        {
            XML_DataHistory emptyHistory = new XML_DataHistory();
            emptyHistory.Title = Localizer.LOC("HISTORY") + " " + 1;
            emptyHistory.Type = XML_DataHistoryType.DataHistory;
            return emptyHistory;
        }

        public override void ClearData()
        {
            if (calContext != null)
            {
                calContext.Data.ClearData();
            }
        }

        protected override void ManagedDispose()
        {
            foreach (ActionButtonWindow button in Buttons)
            {
                if (button != null)
                {
                    button.Dispose();
                }
            }
            CalContext context = calContext as CalContext;
            if (context != null)
            {
                MainAppContext.TheContextManager.RemoveContext(context);
            }
            base.ManagedDispose();
        }
    }
}
