using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The pages of a report workflow, saved as one layout of type Report.
    /// </summary>
    public class Report : LayoutReportBase
    {
        private ReportPage _SelectedHistory;

        /// <summary>
        /// The paper the report prints on.
        /// </summary>
        public ReportPageSizeProperty PageSizeProp { get; private set; } = new ReportPageSizeProperty();

        public Report(CalAppContext mainAppContext, ReportWorkflow parent)
            : base(mainAppContext, parent)
        {
        }

        public Report(XML_Layout savedData, CalAppContext mainAppContext, ReportWorkflow parent, WorkflowSaveRestoreTypes restoreType, IWorkflowStatusSplash splash)
            : base(mainAppContext, parent, savedData)
        {
            if (savedData.History != null)
            {
                foreach (XML_DataHistory pageData in savedData.History)
                {
                    if (splash != null)
                    { splash.Status = Localizer.LOC("INIT_LOADING_LAYOUT") + pageData.Title; }
                    AddPage(new ReportPage(pageData, mainAppContext, this));
                }
            }
            if (History.Count == 0) { throw new System.Exception("report did not contain any report page"); }
            SelectedHistory = History[0];
            InitContextComponents(savedData);
        }

        void AddPage(ReportPage page)
        {
            AddChildComponentEvents(page);
            _History.Add(page);
        }

        public ReportPage AddNewReportPage(XML_DataHistory pageData)
        {
            ReportPage page = new ReportPage(pageData, MainAppContext, this);
            AddPage(page);
            page.DoPostRestoreWork(null);
            OnWorkflowReordred();
            return page;
        }

        public override DataHistoryReportPageBase SelectedHistory
        {
            get { return _SelectedHistory; }
            set
            {
                ReportPage page = value as ReportPage;
                if (page != null && History.Contains(page) && page != _SelectedHistory)
                {
                    OnHotPathChanging(false);
                    _SelectedHistory = page;
                    OnHotPathChanged(false);
                    OnPropertyChanged("SelectedHistory");
                }
            }
        }

        public override XML_Layout GetSaveData(WorkflowSaveRestoreTypes saveType)
        {
            XML_Layout saveData = new XML_Layout();
            saveData.Type = XML_LayoutType.Report;
            foreach (DataHistoryReportPageBase page in History) { saveData.History.Add(page.GetSaveData(saveType)); }
            SaveBaseComponentData(saveData);
            return saveData;
        }

        public override void DoPostRestoreWork(IWorkflowStatusSplash splash)
        {
            foreach (DataHistoryReportPageBase page in History) { page.DoPostRestoreWork(splash); }
        }

        public override void ChildSelectRequested(object sender, WorkflowChildSelectRequestEventArgs e)
        {
            if (sender is ReportPage)
            {
                SelectedHistory = sender as ReportPage;
                InnerSelect();
                if (e.IsOriginalRequest)
                {
                    MainAppContext.ActiveElement = SelectedHistory;
                }
            }
        }

        public override void SetChildLocks(bool newState)
        {
            if (disposedValue) { return; }
            foreach (DataHistoryReportPageBase page in History) { page.SetChildLocks(newState); }
        }

        protected override void UpdateChildRunType()
        {
            foreach (DataHistoryReportPageBase page in History) { page.RunTypeProp.CurrentRunType = RunTypeProp.CurrentRunType; }
        }

        public override void ClearData()
        {
            foreach (DataHistoryReportPageBase page in History) { page.ClearData(); }
        }

        public override bool Active
        {
            get { return !disposedValue; }
        }

        public override Cal.CalIO.CalContext GetSelectedContext()
        {
            return SelectedHistory != null ? SelectedHistory.GetSelectedContext() : null;
        }

        protected override void ManagedDispose()
        {
            foreach (DataHistoryReportPageBase page in History)
            {
                RemoveChildComponentEvents(page, true);
                page.Dispose();
            }
            base.ManagedDispose();
        }
    }
}
