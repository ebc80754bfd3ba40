using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using Cal.CalIO;
using CalAppPlatform;
using Cal.CalDB;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The application's context: hardware, settings, the open workflow and report, and the
    /// windows the desktop program (004) shows for it. Actions and workflows reach the program
    /// through this class.
    /// </summary>
    public abstract class CalAppContext : INotifyPropertyChanged
    {
        public static Cal_Help RoboHelp { get; protected set; }

        public static CultureInfo CurrentCulture { get { return CultureInfo.CurrentUICulture; } }

        protected CalContext _CurrentIOContext;

        public CalAppContext(Bootstrapper loader, IUserInteraction userInteraction)
        {
            Loader = loader;
            _Bootstrapped = loader.Loader;
            TheContextManager = loader.GetNewContextManager(userInteraction);
            CurrentAppSettings = AppSettings.GetSettings(ConfigManager.UsersFileInfo.SettingsFilePath, ConfigManager, TheContextManager);
            if (RoboHelp == null)
            {
                RoboHelp = new Cal_Help(ConfigManager.LoaderFileInfo);
            }
            CalContext applicationContext = TheContextManager.GetNewContext(new OptionsMaster("Application"));
            GlobalHardware = applicationContext;
            _CurrentIOContext = applicationContext;
            LicensedFeatures = new ApplicationLicensing(loader.LicenseControler);
            ActiveCalibrationSession = new TemporaryCalibration();
            WFLoadSave = new WorkflowLoadSave(this);
            AvailableWorkflows = new LicensedWorkflowTracker(this, WFLoadSave.WorkflowPath, "*.cwfx", false);
            AvailableReports = new LicensedWorkflowTracker(this, WFLoadSave.ReportPath, "*.crfx", true);
            IOManager.Instance.RunTypeChanged += IOManager_RunTypeChanged;
        }

        #region Hardware and settings

        public Bootstrapper Loader { get; private set; }

        /// <summary>
        /// The engine's loader (its version is the program's DLL version).
        /// </summary>
        protected ICalLoader _Bootstrapped;

        public ConfigurationManager ConfigManager { get { return Loader.ConfigManager; } }

        public ContextManager TheContextManager { get; private set; }

        /// <summary>
        /// The application's own context: the hardware the program as a whole uses.
        /// </summary>
        public IHardwareConsumer GlobalHardware { get; private set; }

        public AppSettings CurrentAppSettings { get; private set; }

        public virtual CalContext CurrentIOContext
        {
            get { return _CurrentIOContext; }
            set
            {
                if (_CurrentIOContext != value)
                {
                    _CurrentIOContext = value;
                    OnPropertyChanged("CurrentIOContext");
                }
            }
        }

        /// <summary>
        /// The run type the engine last measured or showed patterns for; actions find pattern
        /// positions in its data set.
        /// </summary>
        public RunType DataTypeOnlyRunType { get; private set; }

        void IOManager_RunTypeChanged(object sender, RunTypeChangedEventArg e)
        {
            DataTypeOnlyRunType = e.NewRunType;
            OnPropertyChanged("DataTypeOnlyRunType");
        }

        public abstract Version UIVersion { get; }
        public abstract Version IOVersion { get; }
        public abstract string DLLVersion { get; }

        #endregion

        #region Workflow and report

        public ApplicationLicensing LicensedFeatures { get; private set; }

        /// <summary>
        /// The help of the panel types; the program fills it from its help file.
        /// </summary>
        public AppHelpContent AppHelp { get; set; } = new AppHelpContent();

        /// <summary>
        /// Design mode of the program: on, workflows and reports can be edited.
        /// </summary>
        public CheckBoxProperty DesignMode { get; private set; } = new CheckBoxProperty(CheckBoxTypes.DESIGN_MODE);

        private Cal.CalDB.TemporaryCalibration _ActiveCalibrationSession;
        public Cal.CalDB.TemporaryCalibration ActiveCalibrationSession
        {
            get { return _ActiveCalibrationSession; }
            set
            {
                if (_ActiveCalibrationSession != value)
                {
                    _ActiveCalibrationSession = value;
                    OnPropertyChanged("ActiveCalibrationSession");
                }
            }
        }

        /// <summary>
        /// Saves the workflow with its data under the session's name in the data folder.
        /// </summary>
        public void SaveActiveCal()
        {
            string savePath;
            WFLoadSave.SaveToDefaultDBLocation(ActiveCalibrationSession, out savePath);
        }

        public WorkflowLoadSave WFLoadSave { get; private set; }

        /// <summary>
        /// The licensed workflows and reports of their folders, for the main menu.
        /// </summary>
        public LicensedWorkflowTracker AvailableWorkflows { get; private set; }
        public LicensedWorkflowTracker AvailableReports { get; private set; }

        private Workflow _CurrentWorkflow;
        public Workflow CurrentWorkflow
        {
            get { return _CurrentWorkflow; }
            set
            {
                if (_CurrentWorkflow != value)
                {
                    Workflow lastWorkflow = _CurrentWorkflow;
                    _CurrentWorkflow = value;
                    OnPropertyChanged("CurrentWorkflow");
                    if (lastWorkflow != null)
                    {
                        lastWorkflow.Dispose();
                    }
                }
            }
        }

        private ReportWorkflow _CurrentReport;
        public ReportWorkflow CurrentReport
        {
            get { return _CurrentReport; }
            set
            {
                if (_CurrentReport != value)
                {
                    _CurrentReport = value;
                    OnPropertyChanged("CurrentReport");
                }
            }
        }

        private WindowDisplayModes _CurrentWindowMode;
        public WindowDisplayModes CurrentWindowMode
        {
            get { return _CurrentWindowMode; }
            set
            {
                if (_CurrentWindowMode != value)
                {
                    _CurrentWindowMode = value;
                    OnPropertyChanged("CurrentWindowMode");
                }
            }
        }

        private IActivate _ActiveElement;
        /// <summary>
        /// The element the help and properties panels show.
        /// </summary>
        public IActivate ActiveElement
        {
            get { return _ActiveElement; }
            set
            {
                if (_ActiveElement != value)
                {
                    _ActiveElement = value;
                    OnPropertyChanged("ActiveElement");
                }
            }
        }

        public event ChildWindowRequestEventHandler ChildWindowRequest;

        public void MakeChildWindowRequest(ChildWindow sender, ChildWindowRequestType request)
        {
            ChildWindowRequestEventHandler handler = ChildWindowRequest;
            if (handler != null)
            {
                handler(sender, new ChildWindowRequestEventArgs(request));
            }
        }

        public bool LoadWorkFlowFromFile(string fullPath, WorkflowSaveRestoreTypes restoreType = WorkflowSaveRestoreTypes.WorkflowOnly)
        {
            return WFLoadSave.LoadWorkFlowFromFile(fullPath, restoreType);
        }

        public bool LoadReportFromFile(string fullPath, WorkflowSaveRestoreTypes restoreType = WorkflowSaveRestoreTypes.WorkflowOnly)
        {
            return WFLoadSave.LoadReportFromFile(fullPath, restoreType);
        }

        public DialogResult PromptSaveWorkflow()
        {
            return WFLoadSave.PromptSaveWorkflow();
        }

        public void PromptLoadWorkflow(bool withData)
        {
            WFLoadSave.PromptLoadWorkflow(withData);
        }

        public DialogResult SaveWorkflow(bool encrypted)
        {
            return WFLoadSave.SaveWorkflow(encrypted);
        }

        public void SaveAsWorkflowWithData()
        {
            WFLoadSave.SaveAsWorkflowWithData();
        }

        public void LoadReport()
        {
            WFLoadSave.LoadReport();
        }

        public void SaveReport(bool doEncrypt)
        {
            WFLoadSave.SaveReport(doEncrypt);
        }

        /// <summary>
        /// Replaces the current workflow with an empty one.
        /// </summary>
        public void StartNewWorkFlow()
        {
            Workflow newWorkflow = new Workflow(this);
            newWorkflow.SelectedCategory.SelectedLayout.SelectedHistory._Select();
            CurrentWorkflow = newWorkflow;
            newWorkflow.RestoreQueue.StartQueue();
        }

        #endregion

        #region Windows the program shows

        public abstract void ShowMeterProfiler();
        public abstract void ShowGamutTargetEditor();
        public abstract void ShowDiscIR_Editor();
        public abstract void ShowLevelsEditor();
        public abstract void ShowAboutWindow();
        public abstract void ShowPreferences();
        public abstract void ShowLogging();
        public abstract void ShowLicensing();
        public abstract void ShowFindMeter();
        public abstract void ShowFindMeter(int serialMask);
        public abstract void ShowFindMeterUSB();
        public abstract void ShowFindSource();
        public abstract void ShowFindSource(int sourceID);
        public abstract void ShowFindSource(int sourceID, string sourceArg);
        public abstract void ShowFindSource(int sourceID, ConnectionMethod connectType, string sourceArg);
        public abstract void ShowFindDisplay();
        public abstract void ShowFindDisplay(int displayID);
        public abstract void ShowFindDisplay(int displayID, string displayArg);
        public abstract void ShowFindDisplay(int displayID, ConnectionMethod connectType, string displayArg);
        public abstract void ShowFindClient();
        public abstract void ShowStartCalibration();
        public abstract void ShowStartCalibration(string workflowPath);
        public abstract void ShowSaveCalibration();
        public abstract void ShowFindCalibration();
        public abstract void ShowPatternWindow();
        public abstract void ShowPatternWindowSecondaryScreen();
        public abstract void ImportTargets();
        public abstract void ExportTargets();
        public abstract void EditCalibration();
        public abstract void EditCurrentIdentity();
        public abstract void EditCurrentCalibrator();
        public abstract void EditCurrentClient();
        public abstract void EditCurrentLocation();
        public abstract void EditCurrentDisplaySystem();
        public abstract void EditCurrentDisplay();
        public abstract void NewDisplaySystem(bool isArray);
        public abstract void ShowDDC_Window();
        public abstract void ShowLoadReportTemplate();
        public abstract System.Drawing.Bitmap[] ScrapeActiveCharts();
        public abstract void UpdateUILanguage();
        protected abstract void ShowLicenseDisplayClient(CalDisplay display);
        /// <summary>
        /// The report bar's and menu's requests on the open report (print it, save it as PDF);
        /// the program carries them out.
        /// </summary>
        public abstract void MakeReportRequest(ReportRequestType request);

        /// <summary>
        /// Builds the open report for printing: a print request of it.
        /// </summary>
        protected virtual void BuildPrintableReport()
        {
            MakeReportRequest(ReportRequestType.Print);
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
