/*
 * Runs a user report workflow whose content is a Report of pages. One constructor builds a blank
 * report from GetEmptyReportWorkflow, and the other restores metadata, versions and images from
 * saved XML. Both create pages through CreateReportPages and run post-restore work. Both also bind
 * design mode's enabled state to a licensed feature and subscribe to the static company-logo
 * event, which the managed dispose unsubscribes again. InitSaveData builds the shared save header.
 * GetSaveData adds all pages, while GetReportPageSaveData wraps a single page in the shape
 * AddReportPage later reads back.
 */
namespace CalMAN_Workflow
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Windows.Forms;
    using CalAppPlatform;
    using CalBinding;
    using Binding = CalBinding.Binding;
    using System.Linq;

    public class ReportWorkflow : WorkflowBase
    {
        /// <summary>
        /// GetEmptyReportWorkflow stamps this GUID on every blank report it builds.
        /// </summary>
        public static readonly string UserReportGUID = "49224B0C-4505-488A-95FD-9E3E010D05D9";
        public Report ReportPages { get; private set; }

        public string ReportPath { get; private set; }
        public string ReportFileName { get; private set; }

        public string OriginalReportFullPath { get; private set; }

        /// <summary>
        /// Create a new user report workflow
        /// </summary>
        /// <param name="mainAppContext">Main CalManCalculator application context</param>
        public ReportWorkflow(CalAppContext mainAppContext)
            : base(mainAppContext,null,null)
        {
            // Removing the handler before adding it keeps it from being attached twice if it was
            // already attached.
            DesignMode.PropertyChanged -= new PropertyChangedEventHandler(DesignModeChanged);
            // The design-mode checkbox is enabled only while the app context's ReportsNew feature
            // permission allows it.
            BindingOperations.SetBinding(DesignMode, CheckBoxProperty.IsBoxEnabledProperty, new Binding("LicensedFeatures.CurrentPermissions.Features.ReportsNew", mainAppContext));
            DesignMode.PropertyChanged += new PropertyChangedEventHandler(DesignModeChanged);
            ReportPath = MainAppContext.WFLoadSave.ReportPath;
            ReportPages = new Report(mainAppContext, this);

            //setup a default report page
            var newEmptyReport = GetEmptyReportWorkflow(MainAppContext);
            // CreateReportPages assigns ReportPages again, so the pages that remain are the ones
            // built from the blank XML.
            CreateReportPages(newEmptyReport, WorkflowSaveRestoreTypes.WorkflowOnly, null);
            AddNamedImages(WorkflowSaveRestoreTypes.WorkflowOnly);
            // Passing null as the splash means no status text is shown for a new report.
            DoPostRestoreWork(null);

            TitleProp.Title = CalAppPlatform.Localizer.LOC("UNTITLED") + " " + CalAppPlatform.Localizer.LOC("REPORT");
            TitleProp.PropertyChanged += new PropertyChangedEventHandler(TitleProp_PropertyChanged);
            // ResetSaveInfo copies the title into ReportFileName, so it has to run after the title
            // is set above.
            ResetSaveInfo();
            RestoreQueue.StartQueue();
            ReportSourcesManager.CompanyLogoUpdated += ReportSourcesManager_CompanyLogoUpdated;
        }

        /// <summary>
        /// The logo is copied from whichever workflow is current in the app context, not from the
        /// sender, which is always null.
        /// </summary>
        void ReportSourcesManager_CompanyLogoUpdated(object sender, EventArgs e)
        {
            NamedImages.COMPANY_LOGO.CurrentImageData = MainAppContext.CurrentWorkflow.NamedImages.COMPANY_LOGO.CurrentImageData;
        }
        
        /// <summary>
        /// restore create a report workflow from saved data
        /// </summary>
        /// <param name="mainAppContext">Main UI App context</param>
        /// <param name="restoredPath">File info to the saved file</param>
        /// <param name="saveData">Calman File data that represents the saved data</param>
        /// <param name="restoreType">Tells us whether or not to restore the calibration data</param>
        /// <param name="splash">an interfaced object to update a status string</param>
        public ReportWorkflow(CalAppContext mainAppContext, FileInfo restoredPath, XML_ReportWorkflow saveData,
                        WorkflowSaveRestoreTypes restoreType, IWorkflowStatusSplash splash)
            : base(mainAppContext, null, saveData)
        {
            DesignMode.PropertyChanged -= new PropertyChangedEventHandler(DesignModeChanged);
            BindingOperations.SetBinding(DesignMode, CheckBoxProperty.IsBoxEnabledProperty, new Binding("LicensedFeatures.CurrentPermissions.Features.ReportsNew", mainAppContext));
            DesignMode.PropertyChanged += new PropertyChangedEventHandler(DesignModeChanged);

            IsCustom = saveData.IsCustom;
            Description = saveData.Description;
            // SetSavedPath below takes the directory and file name from the same FileInfo.
            OriginalReportFullPath = restoredPath.FullName;
            
            TitleProp.PropertyChanged += new PropertyChangedEventHandler(TitleProp_PropertyChanged);
            SetSavedPath(restoredPath);

            WorkflowVersionInternal = saveData.WorkflowVersion;
            // Version parsing throws on a null or malformed string, which aborts the restore.
            RestoredUIVersion = new Version(saveData.UIVersion);
            RestoredIOVersion = new Version(saveData.IOVersion);
            RestoredDLLVersion = saveData.DLLVersion;
            OriginalWindowWidth = saveData.OriginalWindowWidth;
            OriginalWindowHeight = saveData.OriginalWindowHeight;

            GUID = saveData.GUID;
            if (splash != null)
                splash.Status = CalAppPlatform.Localizer.LOC("INIT_LOAD_IMAGES");
            // Every saved image must produce a non-null image not already in the collection.
            // Otherwise the restore stops with an exception.
            if (saveData.WorkflowImages != null)
            {
                foreach (XML_WorkflowImage singleData in saveData.WorkflowImages)
                {
                    WorkflowImage newImage = _NamedImages.CreateWorkflowImage(singleData);
                    if (newImage != null && !WorkflowImages.Contains(newImage))
                        WorkflowImages.Add(newImage);
                    else
                        throw new Exception("saved iamge is null");
                }
            }            

            CreateReportPages(saveData, restoreType, splash);
            // Here post-restore work runs before the named images are added; the blank-report
            // constructor uses the opposite order.
            DoPostRestoreWork(splash);

            AddNamedImages(restoreType);
            ReportSourcesManager.CompanyLogoUpdated += ReportSourcesManager_CompanyLogoUpdated;
            // Each page's windows are restored only after pages, post work and images are all in
            // place.
            foreach (var history in ReportPages.History)
            {
                history.RestoreWindows();
            }
        }

        /// <summary>
        /// Any failure building the Report is rethrown. So the context components are initialized
        /// and LoadComplete is set only after a successful build.
        /// </summary>
        private void CreateReportPages(XML_ReportWorkflow saveData, WorkflowSaveRestoreTypes restoreType, IWorkflowStatusSplash splash)
        {
            Exception restoreFault = null;
            try
            {
                ReportPages = new Report(saveData.ReportPages, MainAppContext, this, restoreType, splash);
            }
            catch (Exception e)
            {
                restoreFault = e;
            }
            if (restoreFault != null) throw restoreFault;
            InitContextComponents(saveData);
            LoadComplete = true;
        }

        public override void DoPostRestoreWork(IWorkflowStatusSplash splash)
        {
            ReportPages.DoPostRestoreWork(splash);
        }

        /// <summary>
        /// Gets the whole Workflow XML content with Calibration data for saving.
        /// </summary>
        /// <returns></returns>
        public XML_ReportWorkflow GetSaveData(WorkflowSaveRestoreTypes saveType)
        {
            // The header comes from InitSaveData, and saveType only affects the page content.
            XML_ReportWorkflow workflow = InitSaveData();
            workflow.ReportPages = ReportPages.GetSaveData(saveType);
            return workflow;
        }

        /// <summary>
        /// Packs one page, always saved as WorkflowOnly, as the single History entry. The header
        /// still carries every workflow image. AddReportPage reads exactly this shape.
        /// </summary>
        public XML_ReportWorkflow GetReportPageSaveData(ReportPage reportPageToSave)
        {
            XML_ReportWorkflow workflow = InitSaveData();
            var layout = new XML_Layout();
            layout.History = new System.Collections.Generic.List<XML_DataHistory>();
            layout.History.Add(reportPageToSave.GetSaveData(WorkflowSaveRestoreTypes.WorkflowOnly));
            workflow.ReportPages = layout;
            return workflow;
        }

        
        /// <summary>
        /// Copies identity, versions, window size, description and design-mode flag. It then adds
        /// the images in collection order and stamps SaveTime with the current time. Base component
        /// data is written last.
        /// </summary>
        private XML_ReportWorkflow InitSaveData()
        {
            XML_ReportWorkflow workflow = new XML_ReportWorkflow();

            workflow.GUID = this.GUID;
            workflow.UIVersion = MainAppContext.UIVersion.ToString();
            workflow.IOVersion = MainAppContext.IOVersion.ToString();
            workflow.DLLVersion = MainAppContext.DLLVersion;
            workflow.WorkflowVersion = WorkflowVersionInternal;
            workflow.OriginalWindowHeight = OriginalWindowHeight;
            workflow.OriginalWindowWidth = OriginalWindowWidth;
            workflow.Description = this.Description;
            workflow.IsDesignModeCustom = this.IsDesignModeCustom;

            var images = new System.Collections.Generic.List<XML_WorkflowImage>();
            
            foreach (WorkflowImage wfImg in WorkflowImages)
            {
                images.Add(wfImg.GetSaveData());
            }
            workflow.WorkflowImages = images.ToArray();
            workflow.SaveTime = DateTime.Now;
            SaveBaseComponentData(workflow);
            return workflow;
        }

        /// <summary>
        /// Images are added before the page, and only the first History entry is read. That matches
        /// the single-entry data GetReportPageSaveData produces.
        /// </summary>
        public void AddReportPage(XML_ReportWorkflow reportPageData)
        {
            if (reportPageData.WorkflowImages != null)
            {
                AddImagesInIndexedOrder(reportPageData.WorkflowImages);
            }
            ReportPages.AddNewReportPage(reportPageData.ReportPages.History[0]);
        }

        /// <summary>
        /// Creates a default empty report workflow for setup in UI.
        /// </summary>
        /// <returns></returns>
        public static XML_ReportWorkflow GetEmptyReportWorkflow(CalAppContext MainAppContext)
        {//this will setup a report base user report, no calibrator or calibration information is used in this report
            XML_ReportWorkflow WF = new XML_ReportWorkflow();
            
            WF.GUID = UserReportGUID;
            WF.UIVersion = MainAppContext.UIVersion.ToString();
            WF.IOVersion = MainAppContext.IOVersion.ToString();
            WF.DLLVersion = MainAppContext.DLLVersion;
            WF.OriginalWindowWidth = DefaultCanvasWidth;
            WF.OriginalWindowHeight = DefaultCanvasHeight;
            WF.Title = CalAppPlatform.Localizer.LOC("UNTITLED");
            WF.Properties = new System.Collections.Generic.List<ChildWindowSavedProperty>();
            WF.GlobalOptions = null;
            WF.ReportPages = new XML_Layout();
            WF.ReportPages.Type = XML_LayoutType.Report;
            WF.ReportPages.History = new System.Collections.Generic.List<XML_DataHistory>();
            WF.ReportPages.History.Add(new XML_DataHistory());
            WF.ReportPages.History[0].Title = CalAppPlatform.Localizer.LOC("REPORT") + " " + 1;
            WF.ReportPages.History[0].Type = XML_DataHistoryType.ReportPage;
            
            WF.ReportPages.History[0].LayoutItems = new System.Collections.Generic.List<ChildWindowSaved>();
            WF.ReportPages.History[0].saveData = new Cal.CalIO.XML_ContextData();

            return WF;
        }

        protected override void ResetSaveInfo()
        {
            // The name starts as the title and the folder as the app's report path until a file is
            // saved or loaded.
            ReportPath = MainAppContext.WFLoadSave.ReportPath;
            ReportFileName = TitleProp.Title;
        }
        /// <summary>
        /// The file name loses its extension: a file named Panel.rpt gives ReportFileName Panel.
        /// The title is replaced only when it is empty or exactly the localized untitled word.
        /// </summary>
        public override void SetSavedPath(FileInfo filePath)
        {
            ReportPath = filePath.DirectoryName;
            ReportFileName = Path.GetFileNameWithoutExtension(filePath.Name);
            this.OnPropertyChanged("ReportPath");
            if (TitleProp.Title == CalAppPlatform.Localizer.LOC("UNTITLED") || string.IsNullOrEmpty(TitleProp.Title))
                TitleProp.Title = ReportFileName;
        }

        public override void SetChildLocks(bool newState)
        {
            // The call is skipped after disposal or before pages exist, so it can come in at any
            // time.
            if (disposedValue || ReportPages == null) return;
            ReportPages.SetChildLocks(newState);
        }

        public override void ClearData()
        {
            ReportPages.ClearData();
        }
        public override void ChildSelectRequested(object sender, WorkflowChildSelectRequestEventArgs e)
        {
            //not used
        }

        /// <summary>
        /// A report workflow counts as active for as long as it has not been disposed.
        /// </summary>
        public override bool Active
        {
            get { return (!disposedValue); }
        }

        protected override void UpdateChildRunType()
        {
            // The page collection follows the workflow's run type whenever it changes.
            ReportPages.RunTypeProp.CurrentRunType = RunTypeProp.CurrentRunType;
        }
        
        /// <summary>
        /// This is where the dispose is called only once, the base dispose will call this method first
        /// before the base is not closed, so all classes that use this one
        /// can still use it to tare down any collections, events, and anything else that may still be referenced on the way down
        /// </summary>
        protected override void WorkflowBaseManagedDispose()
        {
            // The event is static, so without this the subscription would keep this workflow
            // reachable and still receiving logo updates after disposal.
            ReportSourcesManager.CompanyLogoUpdated -= new EventHandler(ReportSourcesManager_CompanyLogoUpdated);
            _NamedImages = null;
            // Pages are disposed before the references are cleared and before the base teardown
            // runs.
            if (ReportPages != null)
                ReportPages.Dispose();
            _WorkflowImages = null;
            _NamedImages = null;
            ReportPages = null;
            base.WorkflowBaseManagedDispose();
        }

        public override Cal.CalIO.CalContext GetSelectedContext()
        {
            // The selected context comes from the report pages, which track which page is
            // selected.
            return ReportPages.GetSelectedContext();
        }
    }
}
