using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Which data a panel shows: by default the context of the history it sits on; otherwise
    /// one or more chosen histories of the workflow, saved as "CONTEXT[category][layout][history]"
    /// paths joined by ';'.
    /// </summary>
    public class DataSourceProperty : DataSourcePropertyBase
    {
        private const string DATA_SOURCE_KEY = "DataSourcePath";

        private readonly Workflow parentWorkflow;
        private readonly WorkflowComponent containingComponent;
        private readonly ObservableCollection<IContextInfo> selectedContexts = new ObservableCollection<IContextInfo>();

        public DataSourceProperty(Workflow parentWorkflow, WorkflowComponent containingComponent)
        {
            this.parentWorkflow = parentWorkflow;
            this.containingComponent = containingComponent;
            DisplayName = Localizer.LOC("DATA_SOURCE");
            _SelectedContexts = new ReadOnlyObservableCollection<IContextInfo>(selectedContexts);
            if (containingComponent != null)
            {
                containingComponent.PropertyChanged += ContainingComponent_PropertyChanged;
            }
            UpdateContexts();
        }

        void ContainingComponent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "calContext" && string.IsNullOrEmpty(PathString))
            {
                UpdateContexts();
            }
        }

        public override bool MultiModeEnabled { get; set; }

        private IContextInfo _CurrentContext;
        public override IContextInfo CurrentContext
        {
            get { return _CurrentContext; }
            set
            {
                if (_CurrentContext != value)
                {
                    _CurrentContext = value;
                    OnPropertyChanged("CurrentContext");
                }
            }
        }

        private ReadOnlyObservableCollection<IContextInfo> _SelectedContexts;
        public override ReadOnlyObservableCollection<IContextInfo> SelectedContexts
        {
            get { return _SelectedContexts; }
            protected set { _SelectedContexts = value; OnPropertyChanged("SelectedContexts"); }
        }

        private string _PathString = "";
        public override string PathString
        {
            get { return _PathString; }
            set
            {
                if (_PathString != (value ?? ""))
                {
                    _PathString = value ?? "";
                    OnPropertyChanged("PathString");
                    UpdateContexts();
                }
            }
        }

        /// <summary>
        /// Resolves the path into contexts; an empty path, or one naming no history, gives the
        /// containing element's own context.
        /// </summary>
        void UpdateContexts()
        {
            List<IContextInfo> contexts = new List<IContextInfo>();
            if (parentWorkflow != null && !string.IsNullOrEmpty(PathString))
            {
                foreach (string path in PathString.Split(';'))
                {
                    WorkflowContextIndex index;
                    CalContext context;
                    if (WorkflowContextIndex.TryParse(path, out index) && parentWorkflow.TryGetContext(index, out context))
                    {
                        contexts.Add(context);
                    }
                }
            }
            if (contexts.Count == 0 && containingComponent != null)
            {
                DataHistoryReportPageBase page = containingComponent as DataHistoryReportPageBase;
                IContextInfo own = page != null ? page.calContext : containingComponent.GetSelectedContext();
                if (own != null)
                {
                    contexts.Add(own);
                }
            }
            selectedContexts.Clear();
            foreach (IContextInfo context in contexts)
            {
                selectedContexts.Add(context);
            }
            CurrentContext = contexts.FirstOrDefault();
        }

        public override void PromptNewContext()
        {
            PromptNewContext(MultiModeEnabled ? DataSourceMode.Multiple : DataSourceMode.Single);
        }

        /// <summary>
        /// Asks for a whole layout as the source.
        /// </summary>
        public void PromptNewLayout()
        {
            PromptNewContext(DataSourceMode.Layout);
        }

        /// <summary>
        /// Asks for several contexts as the source.
        /// </summary>
        public void PromptMultiNewContext()
        {
            PromptNewContext(DataSourceMode.Multiple);
        }

        private void PromptNewContext(DataSourceMode selectMode)
        {
            if (parentWorkflow == null)
            {
                return;
            }
            ISourceSelector selector = UI_Provider.NewSourceSelector(parentWorkflow, SelectedContexts.ToArray(), selectMode);
            if (selector.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                PathString = string.Join(";", selector.SelectedContexts.Where(c => c.Index != null).Select(c => c.Index.ToString()).ToArray());
            }
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
            ChildWindowSavedProperty node;
            if (restoreData != null && restoreData.Properties.TryFindNode(DATA_SOURCE_KEY, out node))
            {
                PathString = node.Value;
            }
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            saveData.Properties.AddNode(DATA_SOURCE_KEY, PathString);
        }

        protected override void DisposeManaged()
        {
            if (containingComponent != null)
            {
                containingComponent.PropertyChanged -= ContainingComponent_PropertyChanged;
            }
            base.DisposeManaged();
        }
    }

    /// <summary>
    /// Which report source a report panel shows, by the source's title; the first source by
    /// default.
    /// </summary>
    public class ReportSourceProperty : DataSourcePropertyBase
    {
        private const string REPORT_SOURCE_KEY = "ReportSourceName";

        private readonly CalAppContext mainAppContext;
        private readonly ObservableCollection<IContextInfo> selectedContexts = new ObservableCollection<IContextInfo>();

        public ReportSourceProperty(CalAppContext mainAppContext)
        {
            this.mainAppContext = mainAppContext;
            DisplayName = Localizer.LOC("REPORT_SOURCE");
            _SelectedContexts = new ReadOnlyObservableCollection<IContextInfo>(selectedContexts);
            UpdateContexts();
        }

        public override bool MultiModeEnabled { get; set; }

        private IContextInfo _CurrentContext;
        public override IContextInfo CurrentContext
        {
            get { return _CurrentContext; }
            set
            {
                if (_CurrentContext != value)
                {
                    _CurrentContext = value;
                    OnPropertyChanged("CurrentContext");
                }
            }
        }

        private ReadOnlyObservableCollection<IContextInfo> _SelectedContexts;
        public override ReadOnlyObservableCollection<IContextInfo> SelectedContexts
        {
            get { return _SelectedContexts; }
            protected set { _SelectedContexts = value; OnPropertyChanged("SelectedContexts"); }
        }

        private string _PathString = "";
        public override string PathString
        {
            get { return _PathString; }
            set
            {
                if (_PathString != (value ?? ""))
                {
                    _PathString = value ?? "";
                    OnPropertyChanged("PathString");
                    UpdateContexts();
                }
            }
        }

        void UpdateContexts()
        {
            selectedContexts.Clear();
            Workflow workflow = mainAppContext.CurrentWorkflow;
            if (workflow != null && workflow.ReportsManager != null)
            {
                ReportSource source = workflow.ReportsManager.AvailableReportSources.FirstOrDefault(s => s.TitleProp.Title == PathString)
                    ?? workflow.ReportsManager.AvailableReportSources.FirstOrDefault();
                if (source != null)
                {
                    foreach (IContextInfo context in source.SelectedReportData)
                    {
                        selectedContexts.Add(context);
                    }
                }
            }
            CurrentContext = selectedContexts.FirstOrDefault();
        }

        public override void PromptNewContext()
        {
            UpdateContexts();
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
            ChildWindowSavedProperty node;
            if (restoreData != null && restoreData.Properties.TryFindNode(REPORT_SOURCE_KEY, out node))
            {
                PathString = node.Value;
            }
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            saveData.Properties.AddNode(REPORT_SOURCE_KEY, PathString);
        }
    }
}
