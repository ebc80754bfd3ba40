using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// A calibration workflow: categories of layouts, each layout with its data histories, the
    /// workflow's global colour space options, its report sources and user fields. Saved as
    /// .cwfx (and with its data as .cdfx).
    /// </summary>
    public class Workflow : WorkflowBase, IUserFieldSource
    {
        private ObservableCollection<LayoutCategory> _LayoutCategories = new ObservableCollection<LayoutCategory>();
        public ReadOnlyObservableCollection<LayoutCategory> LayoutCategories { get; private set; }

        /// <summary>
        /// The workflow's options; every layout takes its options from these.
        /// </summary>
        public OptionsMaster ColorspaceOptions { get; private set; }

        /// <summary>
        /// The data contexts of all categories; the last one is never removed.
        /// </summary>
        public int CalContextCount { get { return LayoutCategories.Sum(category => category.CalContextCount); } }

        public ReportSourcesManager ReportsManager { get; private set; }
        public WorkflowUserFields UserFieldSource { get; private set; }

        public string WorkflowPath { get; private set; }
        public string WorkflowFileName { get; private set; }
        public string OriginalWorkflowFullPath { get; private set; }
        public string OriginalWorkflowBaseFullPath { get; private set; }

        /// <summary>
        /// True when this workflow was opened with its data (.cdfx), so saving its data again
        /// keeps the file's name.
        /// </summary>
        public bool OverwriteCDFX { get; private set; }

        public DateTime OpenDateTime { get; private set; }

        /// <summary>
        /// Creates a new workflow with one category holding one empty layout, on the default canvas
        /// size.
        /// </summary>
        public Workflow(CalAppContext mainAppContext)
            : base(mainAppContext, null, null)
        {
            OriginalWindowWidth = DefaultCanvasWidth;
            OriginalWindowHeight = DefaultCanvasHeight;
            InitWorkflow(null, WorkflowSaveRestoreTypes.WorkflowOnly);
            LayoutCategory category = new LayoutCategory(mainAppContext, this);
            AddCategory(category);
            SelectedCategory = category;
            InitContextComponents(null);
            AddNamedImages(WorkflowSaveRestoreTypes.WorkflowOnly);
            DoPostRestoreWork(null);
            TitleProp.Title = Localizer.LOC("UNTITLED");
            TitleProp.PropertyChanged += TitleProp_PropertyChanged;
            ResetSaveInfo();
            LoadComplete = true;
        }

        /// <summary>
        /// Restores a workflow from its saved file.
        /// </summary>
        public Workflow(CalAppContext mainAppContext, FileInfo restoredPath, XML_Workflow saveData, WorkflowSaveRestoreTypes restoreType, IWorkflowStatusSplash splash)
            : base(mainAppContext, null, saveData)
        {
            IsCustom = saveData.IsCustom;
            Description = saveData.Description;
            WorkflowVersionInternal = String.IsNullOrEmpty(saveData.WorkflowVersion) ? new Version(1, 0, 0, 0) : new Version(saveData.WorkflowVersion);
            RestoredUIVersion = new Version(saveData.UIVersion);
            RestoredIOVersion = new Version(saveData.IOVersion);
            RestoredDLLVersion = saveData.DLLVersion;
            OriginalWindowWidth = saveData.OriginalWindowWidth;
            OriginalWindowHeight = saveData.OriginalWindowHeight;
            GUID = saveData.GUID;

            InitWorkflow(saveData, restoreType);

            if (splash != null)
                splash.Status = Localizer.LOC("INIT_LOAD_IMAGES");
            if (saveData.WorkflowImages != null)
            {
                AddImagesInIndexedOrder(saveData.WorkflowImages);
            }

            foreach (XML_LayoutCategory categoryData in saveData.LayoutCategories)
            {
                AddCategory(new LayoutCategory(categoryData, mainAppContext, this, restoreType, splash));
            }
            if (_LayoutCategories.Count == 0) { throw new Exception("workflow did not contain any category"); }
            SelectedCategory = _LayoutCategories[0];

            InitContextComponents(saveData);
            AddNamedImages(restoreType);
            DoPostRestoreWork(splash);

            OriginalWorkflowFullPath = restoredPath.FullName;
            OriginalWorkflowBaseFullPath = restoredPath.FullName;
            OverwriteCDFX = restoreType == WorkflowSaveRestoreTypes.WorkflowAndData;
            TitleProp.PropertyChanged += TitleProp_PropertyChanged;
            SetSavedPath(restoredPath);
            LoadComplete = true;
        }

        void InitWorkflow(XML_Workflow saveData, WorkflowSaveRestoreTypes restoreType)
        {
            OpenDateTime = DateTime.Now;
            LayoutCategories = new ReadOnlyObservableCollection<LayoutCategory>(_LayoutCategories);
            OptionsMaster options = new OptionsMaster("Workflow");
            if (saveData != null && saveData.GlobalOptions != null)
            {
                options.RestoreSerializedData(saveData.GlobalOptions);
            }
            ColorspaceOptions = options;

            UserFieldSource = new WorkflowUserFields();
            if (saveData != null && saveData.userfields != null)
            {
                UserFieldSource.ResotoreFields(saveData.userfields);
            }
            ReportsManager = new ReportSourcesManager(this, MainAppContext, saveData != null ? saveData.ReportSources : null, restoreType);
        }

        void AddCategory(LayoutCategory category)
        {
            AddChildComponentEvents(category);
            _LayoutCategories.Add(category);
        }

        private LayoutCategory _SelectedCategory;
        public LayoutCategory SelectedCategory
        {
            get { return _SelectedCategory; }
            set
            {
                if (value != null && _LayoutCategories.Contains(value) && value != _SelectedCategory)
                {
                    OnHotPathChanging(false);
                    _SelectedCategory = value;
                    OnHotPathChanged(false);
                    OnPropertyChanged("SelectedCategory");
                }
            }
        }

        #region Saving

        public XML_Workflow GetSaveData(WorkflowSaveRestoreTypes saveType)
        {
            XML_Workflow workflow = InitSaveData();
            foreach (LayoutCategory category in LayoutCategories)
            {
                workflow.LayoutCategories.Add(category.GetSaveData(saveType));
            }
            workflow.ReportSources = ReportsManager.GetSaveData(saveType);
            return workflow;
        }

        /// <summary>
        /// A workflow file (.clfx) that holds just the given layout, with this workflow's images
        /// and options, for AddSingleLayout to insert into another workflow.
        /// </summary>
        public XML_Workflow GetSingleLayoutSave(Layout layoutToSave)
        {
            if (layoutToSave == null)
            {
                return null;
            }
            XML_Workflow workflow = InitSaveData();
            XML_LayoutCategory category = new XML_LayoutCategory();
            category.Title = layoutToSave.Parent != null ? layoutToSave.Parent.TitleProp.Title : "";
            category.Layouts.Add(layoutToSave.GetSaveData(WorkflowSaveRestoreTypes.WorkflowOnly));
            workflow.LayoutCategories.Add(category);
            return workflow;
        }

        public void AddSingleLayout(XML_Workflow layoutData, LayoutCategory categoryForLayout)
        {
            if (layoutData.WorkflowImages != null)
            {
                AddImagesInIndexedOrder(layoutData.WorkflowImages);
            }
            foreach (XML_LayoutCategory category in layoutData.LayoutCategories)
            {
                foreach (XML_Layout layout in category.Layouts)
                {
                    Layout newLayout = categoryForLayout.AddNewLayout(layout);
                    newLayout.DoPostRestoreWork(null);
                }
            }
        }

        private XML_Workflow InitSaveData()
        {
            XML_Workflow workflow = new XML_Workflow();
            workflow.GUID = this.GUID;
            workflow.UIVersion = MainAppContext.UIVersion.ToString();
            workflow.IOVersion = MainAppContext.IOVersion.ToString();
            workflow.DLLVersion = MainAppContext.DLLVersion;
            workflow.WorkflowVersion = WorkflowVersionInternal.ToString();
            workflow.OriginalWindowHeight = OriginalWindowHeight;
            workflow.OriginalWindowWidth = OriginalWindowWidth;
            workflow.Description = this.Description;
            workflow.IsCustom = this.IsCustom;
            workflow.IsDesignModeCustom = this.IsDesignModeCustom;
            workflow.WorkflowImages = WorkflowImages.Select(image => image.GetSaveData()).ToArray();
            workflow.GlobalOptions = ColorspaceOptions.GetSerializedData();
            workflow.userfields = UserFieldSource.GetSave();
            workflow.SaveTime = DateTime.Now;
            SaveBaseComponentData(workflow);
            return workflow;
        }

        protected override void ResetSaveInfo()
        {
            WorkflowPath = MainAppContext.WFLoadSave.WorkflowPath;
            WorkflowFileName = TitleProp.Title;
        }

        public override void SetSavedPath(FileInfo filePath)
        {
            WorkflowPath = filePath.DirectoryName;
            WorkflowFileName = Path.GetFileNameWithoutExtension(filePath.Name);
            OriginalWorkflowFullPath = filePath.FullName;
            OnPropertyChanged("WorkflowPath");
            if (TitleProp.Title == Localizer.LOC("UNTITLED") || string.IsNullOrEmpty(TitleProp.Title))
                TitleProp.Title = WorkflowFileName;
        }

        /// <summary>
        /// True when measurements were taken or design mode was used since the last save.
        /// </summary>
        public bool IsWorkflowDirty()
        {
            return IsDataDirty || SessionUsedDesignMode;
        }

        public override void ResetSaveState()
        {
            base.ResetSaveState();
            IsDataDirty = false;
        }

        #endregion

        #region Navigation

        /// <summary>
        /// The next layout, continuing into the next category; null after the last one.
        /// </summary>
        public LayoutReportBase GetNextLayout(Layout current)
        {
            Layout[] allLayouts = AllLayouts();
            int index = Array.IndexOf(allLayouts, current);
            return index >= 0 && index < allLayouts.Length - 1 ? allLayouts[index + 1] : null;
        }

        /// <summary>
        /// The previous layout, continuing into the previous category; null before the first.
        /// </summary>
        public LayoutReportBase GetPreviousLayout(Layout current)
        {
            Layout[] allLayouts = AllLayouts();
            int index = Array.IndexOf(allLayouts, current);
            return index >= 1 ? allLayouts[index - 1] : null;
        }

        /// <summary>
        /// The layout with the given title in the category with the given title, or null.
        /// </summary>
        public LayoutReportBase FindNamedLayout(string categoryName, string layoutName)
        {
            LayoutCategory category = LayoutCategories.FirstOrDefault(c => c.TitleProp.Title == categoryName);
            if (category == null)
            {
                return null;
            }
            return category.Layouts.FirstOrDefault(l => l.TitleProp.Title == layoutName);
        }

        /// <summary>
        /// Where a history's context sits: category, layout and history index.
        /// </summary>
        public bool TryFindIndex(CalContext context, out WorkflowContextIndex index)
        {
            index = null;
            for (int c = 0; c < LayoutCategories.Count; c++)
            {
                for (int l = 0; l < LayoutCategories[c].Layouts.Count; l++)
                {
                    Layout layout = LayoutCategories[c].Layouts[l];
                    for (int h = 0; h < layout.History.Count; h++)
                    {
                        if (layout.History[h].calContext == context)
                        {
                            index = new WorkflowContextIndex(c, l, h);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public bool TryGetContext(WorkflowContextIndex index, out CalContext context)
        {
            context = null;
            if (index.Index1 >= 0 && index.Index1 < LayoutCategories.Count)
            {
                LayoutCategory category = LayoutCategories[index.Index1];
                if (index.Index2 >= 0 && index.Index2 < category.Layouts.Count)
                {
                    Layout layout = category.Layouts[index.Index2];
                    if (index.Index3 >= 0 && index.Index3 < layout.History.Count)
                    {
                        layout.History[index.Index3].DoLocalInit();
                        context = layout.History[index.Index3].calContext as CalContext;
                    }
                }
            }
            return context != null;
        }

        Layout[] AllLayouts()
        {
            return LayoutCategories.SelectMany(c => c.Layouts).ToArray();
        }

        #endregion

        public override void ChildSelectRequested(object sender, WorkflowChildSelectRequestEventArgs e)
        {
            if (sender is LayoutCategory)
            {
                SelectedCategory = sender as LayoutCategory;
                InnerSelect();
                if (e.IsOriginalRequest)
                {
                    MainAppContext.ActiveElement = SelectedCategory;
                }
            }
        }

        public override void DoPostRestoreWork(IWorkflowStatusSplash splash)
        {
            foreach (LayoutCategory category in LayoutCategories) { category.DoPostRestoreWork(splash); }
        }

        public override void SetChildLocks(bool newState)
        {
            if (disposedValue) return;
            foreach (LayoutCategory category in LayoutCategories) { category.SetChildLocks(newState); }
        }

        protected override void UpdateChildRunType()
        {
            foreach (LayoutCategory category in LayoutCategories) { category.RunTypeProp.CurrentRunType = RunTypeProp.CurrentRunType; }
        }

        public override void ClearData()
        {
            foreach (LayoutCategory category in LayoutCategories) { category.ClearData(); }
        }

        public override bool Active
        {
            get { return !disposedValue; }
        }

        public override CalContext GetSelectedContext()
        {
            return SelectedCategory != null ? SelectedCategory.GetSelectedContext() : null;
        }

        protected override void WorkflowBaseManagedDispose()
        {
            foreach (LayoutCategory category in _LayoutCategories.ToArray())
            {
                RemoveChildComponentEvents(category, true);
                category.Dispose();
            }
            if (ReportsManager != null)
            {
                ReportsManager.Dispose();
                ReportsManager = null;
            }
            if (UserFieldSource != null)
            {
                UserFieldSource.Dispose();
                UserFieldSource = null;
            }
            ColorspaceOptions.Dispose();
            base.WorkflowBaseManagedDispose();
        }
    }
}
