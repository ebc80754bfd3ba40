using System;
using System.IO;
using System.Linq;
using System.Threading;
using CalAppPlatform;
using CalMAN_Workflow;
using Xunit;

namespace CalTests
{
    /// <summary>
    /// The program's context without windows: the engine over 012 on the stand-in engine, the settings, the open
    /// workflow; every window call does nothing.
    /// </summary>
    public class WindowlessAppContext : CalAppContext
    {
        public WindowlessAppContext() : base(new Cal.CalIO.Bootstrapper(new CalWinCOM.WinCOM_Bootstrapper(new Cal.CalIO.LoaderInfo("Loader.ccfx"), "tester", DateTime.Now), null), null)
        {
            UI_Provider.Provider = new WindowlessUI();
            StartNewWorkFlow();
        }
        public override Version UIVersion { get { return new Version(5, 0, 0, 0); } }
        public override Version IOVersion { get { return new Version(5, 0, 0, 0); } }
        public override string DLLVersion { get { return "5.0"; } }
        public override void ShowMeterProfiler() { }
        public override void ShowGamutTargetEditor() { }
        public override void ShowDiscIR_Editor() { }
        public override void ShowLevelsEditor() { }
        public override void ShowAboutWindow() { }
        public override void ShowPreferences() { }
        public override void ShowLogging() { }
        public override void ShowLicensing() { }
        public override void ShowFindMeter() { }
        public override void ShowFindMeter(int serialMask) { }
        public override void ShowFindMeterUSB() { }
        public override void ShowFindSource() { }
        public override void ShowFindSource(int sourceID) { }
        public override void ShowFindSource(int sourceID, string sourceArg) { }
        public override void ShowFindSource(int sourceID, Cal.CalIO.ConnectionMethod connectType, string sourceArg) { }
        public override void ShowFindDisplay() { }
        public override void ShowFindDisplay(int displayID) { }
        public override void ShowFindDisplay(int displayID, string displayArg) { }
        public override void ShowFindDisplay(int displayID, Cal.CalIO.ConnectionMethod connectType, string displayArg) { }
        public override void ShowFindClient() { }
        public override void ShowStartCalibration() { }
        public override void ShowStartCalibration(string workflowPath) { }
        public override void ShowSaveCalibration() { }
        public override void ShowFindCalibration() { }
        public override void ShowPatternWindow() { }
        public override void ShowPatternWindowSecondaryScreen() { }
        public override void ImportTargets() { }
        public override void ExportTargets() { }
        public override void EditCalibration() { }
        public override void EditCurrentIdentity() { }
        public override void EditCurrentCalibrator() { }
        public override void EditCurrentClient() { }
        public override void EditCurrentLocation() { }
        public override void EditCurrentDisplaySystem() { }
        public override void EditCurrentDisplay() { }
        public override void NewDisplaySystem(bool isArray) { }
        public override void ShowDDC_Window() { }
        public override void ShowLoadReportTemplate() { }
        public override System.Drawing.Bitmap[] ScrapeActiveCharts() { return null; }
        public override void UpdateUILanguage() { }
        protected override void ShowLicenseDisplayClient(Cal.CalIO.CalDisplay display) { }
        public override void MakeReportRequest(ReportRequestType request) { }
    }

    /// <summary>
    /// The desktop's windows as 003 asks for them: a splash that runs its work at once, built-in images, no dialogs.
    /// </summary>
    public class WindowlessUI : IUI_Provider, IWorkflowStatusSplash
    {
        System.ComponentModel.DoWorkEventHandler work; object workArg; WorkflowSaveRestoreTypes workType;
        public IWorkflowStatusSplash NewWorkflowSplash() { return this; }
        public string Status { get; set; }
        public bool? CompletedSuccessfully { get; private set; }
        public bool ClearedPreviousWorkflow { get; set; }
        public void SetWork(System.ComponentModel.DoWorkEventHandler workHandler, object arg, WorkflowSaveRestoreTypes restoreType) { work = workHandler; workArg = arg; workType = restoreType; }
        public System.Windows.Forms.DialogResult ShowDialog()
        {
            var e = new System.ComponentModel.DoWorkEventArgs(new WorkflowStatusSplashArg { sender = this, arg = workArg, restoreType = workType });
            work(this, e);
            CompletedSuccessfully = (bool)e.Result;
            return System.Windows.Forms.DialogResult.OK;
        }
        public IUserFieldEditor NewUserFieldEditor() { return null; }
        public IReportSourcesEditor NewReportSourcesEditor(ReportSourcesManager manager) { return null; }
        public ISourceSelector NewSourceSelector(Workflow parentWorkflow, Cal.CalIO.IContextInfo[] selectedContexts, DataSourceMode selectMode) { return null; }
        public IReportImportWindow NewReportImportWindow() { return null; }
        public IPromptTitleConfirm NewPromptTitleConfirm() { return null; }
        public IWorkflowImageEditor NewWorkflowImageEditor(WorkflowBase workflowParent) { return null; }
        public IPassFailStatementEditor NewPassFailStetementEditor(ILogicComponent statement, ChildWindowBaseVM statementContext) { return null; }
        public IDataExportTool NewDataExportTool(DataHistory history, CalAppContext context) { return null; }
        public IActionCreator NewActionCreator(CalAppContext appContext, string actionString) { return null; }
        public ILogicActionCreator NewLogicActionCreator() { return null; }
        public IAutoCalSetupWindow NewAutoCalSetupWindow(MasterAutoCalSetting settings) { return null; }
        public IProfileModeChangePrompt NewProfileModeChangePrompt() { return null; }
        public ILutRetargetWindow NewLutRetargetWindow(RetargetLUTSettings settings) { return null; }
        public void SetApplicationCursor(System.Windows.Forms.Cursor cursor) { }
        public System.Windows.Forms.Cursor GetApplcationCursor() { return null; }
        public IMainUI MainWindow { get { return null; } }
        public IHardwaresStatusUI HardwareUI { get { return null; } }
        public bool GetDefaultImage(WorkflowImageTypes imageType, out byte[] imageData, out string name) { imageData = Png; name = imageType.ToString(); return true; }
        static readonly byte[] Png = MakePng();
        static byte[] MakePng() { using (var bitmap = new System.Drawing.Bitmap(1, 1)) using (var stream = new MemoryStream()) { bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png); return stream.ToArray(); } }
        public object ConvertToUI_Image(byte[] imageData) { return null; }
        public object ConvertBitmapToNativeImage(System.Drawing.Bitmap image) { return null; }
        public byte[] ConvertUI_ImageToBytes(object nativeImage) { return null; }
        public bool ShutDownUI() { return true; }
    }
    public class Cal003ActionTests
    {
        [Fact]
        public void ActionStringDecodesAgentCommandAndParameters()
        {
            var action = new DecodedAppAction("SOURCE.PATTERN( 50 ,, 10 )", null, null, null);
            Assert.Equal(ActionAgents.SOURCE, action.Agent);
            Assert.Equal("PATTERN", action.Command);
            Assert.Equal(new[] { "50", "10" }, action.Parameters);
            Assert.True(action.Validate());
            Assert.False(action.Async);
        }

        [Fact]
        public void MalformedActionsDoNotValidate()
        {
            Assert.False(new DecodedAppAction("NOSUCHAGENT.NEXT", null, null, null).Validate());
            Assert.False(new DecodedAppAction("METER", null, null, null).Validate());
            Assert.False(new DecodedAppAction(".NEXT", null, null, null).Validate());
            Assert.True(new DecodedAppAction("meter.stop", null, null, null).Async);
        }

        [Fact]
        public void QueuedActionsRunInOrderAndFailedDisplayActionCancelsTheRest()
        {
            var app = new WindowlessAppContext();
            // A second program context shares the engine's display and lets it go (shut down), so the first one's
            // commit fails on the engine.
            var other = new WindowlessAppContext();
            other.TheContextManager.RemoveDisplay(other.TheContextManager.DisplayResponse);
            var container = new AppActionContainer();
            var order = new System.Collections.Generic.List<string>();
            using (var done = new ManualResetEvent(false))
            {
                // METER.WAIT runs on the queue's worker; the failed DISPLAYACTION.COMMITDISPLAYCONTROLS cancels what
                // follows in its container.
                foreach (string text in new[] { "METER.WAIT(20)", "DISPLAYACTION.COMMITDISPLAYCONTROLS", "METER.WAIT(5000)" })
                {
                    string name = text;
                    AppActionQueue.Instance.EnqueueSyncCommand(new DecodedAppAction(text, container, app, app.CurrentIOContext, x => { lock (order) order.Add(name); if (name == "METER.WAIT(5000)") done.Set(); }));
                }
                Assert.True(done.WaitOne(3000));
            }
            Assert.Equal(new[] { "METER.WAIT(20)", "DISPLAYACTION.COMMITDISPLAYCONTROLS", "METER.WAIT(5000)" }, order);
            Assert.True(container.IsCancled);
        }
    }

    [Collection("VirtualPanel")]
    public class Cal003ActionEngineTests
    {
        static void RunQueued(string actions, Cal.CalIO.CalContext context, CalAppContext app = null)
        {
            using (var done = new CountdownEvent(actions.Split(';').Length))
            {
                foreach (string text in actions.Split(';'))
                    AppActionQueue.Instance.EnqueueSyncCommand(new DecodedAppAction(text, app, context, x => done.Signal()));
                Assert.True(done.Wait(10000));
            }
        }

        [Fact]
        public void LayoutActionsReachTheProgramAndTheEngineThroughTheQueue()
        {
            var app = new WindowlessAppContext();
            var context = app.CurrentIOContext.WithGrayscale();
            Layout second = app.CurrentWorkflow.SelectedCategory.AddNewLayout();

            AppActions.PerformAction("APPLICATION_SHELL.SET_APP_MODE(REPORT);NOSUCH.THING;OPTIONS.SetProperty(HistoryPointCount,7);DISPLAYACTION.SetProperty(Picture,Movie);WORKFLOW.NEXT;DATASET.Clear", app, context);
            RunQueued("METER.NOACTION", context, app);

            Assert.Equal(WindowDisplayModes.Report, app.CurrentWindowMode);
            Assert.Equal(7, context.Options.HistoryPointCount);
            Assert.Equal("Movie", context.Display.GetControlTextValue("Picture"));
            Assert.Same(second, app.CurrentWorkflow.SelectedCategory.SelectedLayout);
            Assert.DoesNotContain(context.Data.GrayScaleData.Measurements, point => point.IsSet);
        }

        /// <summary>
        /// Behind the refused source licence: the virtual meter and the virtual source, made as the factory makes
        /// it once its licence is accepted, on the program's context manager; the panel reset, the 10 point ramp.
        /// </summary>
        static WindowlessAppContext VirtualPanelApp()
        {
            var app = new WindowlessAppContext();
            var manager = app.TheContextManager;
            manager.MeterResponse = manager.AddMeter(new Cal.CalIO.MeterInitObject(11, "12345678", app.ConfigManager.SupportedMeters[11]));
            manager.SourceResponse = new Cal.CalIO.SourceHardwareResponse(new Cal.CalIO.CalPatternSource(new Cal.CalIO.SourceInitObject("VirtualSource", 0, app.ConfigManager.SupportedSources["VirtualSource"])));
            var context = app.CurrentIOContext;
            context.Display.Reset_1D_LUT();
            context.Display.ResetCMS();
            context.Options.SelectedGrayscaleLevels = context.Options.AvailableGrayscaleLevels.First(levels => levels.LevelFamily.Key == "10_Point");
            return app;
        }

        /// <summary>
        /// PATTERN_SYNC holds the queue until the pattern is shown (PATTERN does not wait).
        /// </summary>
        [Fact]
        public void SourcePatternShownAndMeterReadsItThroughTheQueue()
        {
            var app = VirtualPanelApp();
            var context = app.CurrentIOContext;

            RunQueued("SOURCE.PATTERN_SYNC(50)", context, app);
            Assert.Equal(Math.Pow(0.5, 2.2), CALMANV5Lib.VirtualPanel.LinearRGB()[1], 2);
            RunQueued("METER.READSINGLE", context, app);
            var grey = (Cal.CalIO.XYZReadResult)context.Meter.LastRead;
            RunQueued("SOURCE.PATTERN_SYNC(100);METER.READSINGLE", context, app);
            var white = (Cal.CalIO.XYZReadResult)context.Meter.LastRead;

            Assert.Equal(new[] { 1.0, 1.0, 1.0 }, CALMANV5Lib.VirtualPanel.LinearRGB());
            Assert.Equal(100, white.Y, 1);
            Assert.Equal(100 * Math.Pow(0.5, 2.2), grey.Y, 0);
        }

        /// <summary>
        /// A pattern window of the page follows the pattern the source shows.
        /// </summary>
        [Fact]
        public void PatternWindowFollowsThePatternShownThroughTheQueue()
        {
            var app = VirtualPanelApp();
            var window = new PatternWindow(new ChildWindowBaseVM(app), app.CurrentWorkflow.SelectedCategory.SelectedLayout.SelectedHistory, null);

            RunQueued("SOURCE.PATTERN_SYNC(100)", app.CurrentIOContext, app);

            var pattern = (CalAppPlatform.RGB_SourcePattern)window.CurrentPattern;
            Assert.Equal(new[] { 235, 235, 235 }, new[] { pattern.RedLevel, pattern.GreenLevel, pattern.BlueLevel });
        }

        /// <summary>
        /// The grayscale auto calibration moves the panel's grayscale LUT until the ramp read after it meets the
        /// target gamma.
        /// </summary>
        [Fact]
        public void SetAllGrayscaleActionCalibratesTheRampToTheTargetGamma()
        {
            var app = VirtualPanelApp();
            var context = app.CurrentIOContext;
            context.Options.Gamma = 2.4;

            RunQueued("METER.READGRAYSCALE;DISPLAYACTION.SETALLGRAYSCALE;METER.READGRAYSCALE", context, app);

            var mid = context.Data.GrayScaleData.Measurements[5];
            Assert.Equal(mid.Target_Y, mid.Y, 0);
        }

        /// <summary>
        /// The quick gamut is read in a context of its own, and the measured white and primaries become the
        /// context's targets.
        /// </summary>
        [Fact]
        public void AutoCreateCustomTargetsReadsThePanelsPrimariesIntoTheTargets()
        {
            var app = VirtualPanelApp();
            var context = app.CurrentIOContext;

            RunQueued("OPTIONS.AutoCreateCustomTargets(true)", context, app);

            var gamut = context.Options.GamutCoordinates;
            Assert.Equal(0.64, gamut.Red.x, 2);
            Assert.Equal(0.33, gamut.Red.y, 2);
            Assert.Equal(0.30, gamut.Green.x, 2);
            Assert.Equal(0.60, gamut.Green.y, 2);
            Assert.Equal(0.15, gamut.Blue.x, 2);
            Assert.Equal(0.3127, gamut.White.x, 3);
        }

        [Fact]
        public void ClearingAContextDropsItsQueuedActionsAndAllAfterThemButReleasesTheirWaiters()
        {
            var manager = new Cal.CalIO.Bootstrapper(new CalWinCOM.WinCOM_Bootstrapper(new Cal.CalIO.LoaderInfo("Loader.ccfx"), "tester", DateTime.Now), null).GetNewContextManager(null);
            var first = manager.GetNewContext(new Cal.CalIO.OptionsMaster("first"));
            var second = manager.GetNewContext(new Cal.CalIO.OptionsMaster("second"));
            first.Options.UseMeasuredWhite = second.Options.UseMeasuredWhite = false;
            using (var released = new CountdownEvent(2))
            {
                AppActionQueue.Instance.EnqueueSyncCommand(new DecodedAppAction("METER.WAIT(300)", null, first, null));
                AppActionQueue.Instance.EnqueueSyncCommand(new DecodedAppAction("OPTIONS.SetUseMeasuredWhite", null, first, x => released.Signal()));
                AppActionQueue.Instance.EnqueueSyncCommand(new DecodedAppAction("OPTIONS.SetUseMeasuredWhite", null, second, x => released.Signal()));
                AppActionQueue.Instance.ClearIO_Context(first);
                Assert.True(released.Wait(0));
            }
            RunQueued("METER.NOACTION", second);
            Assert.False(first.Options.UseMeasuredWhite || second.Options.UseMeasuredWhite);
        }
    }

    public class Cal003WorkflowFileTests
    {
        static XML_Workflow SampleWorkflow()
        {
            var workflow = new XML_Workflow { Title = "Panel", GUID = "", UIVersion = "5.0.0.0", IOVersion = "5.0.0.0" };
            var category = new XML_LayoutCategory { Title = "Calibrate" };
            var layout = new XML_Layout { Title = "Grayscale", Type = XML_LayoutType.Layout };
            var history = new XML_DataHistory { Title = "History 1", Type = XML_DataHistoryType.DataHistory };
            history.LayoutItems.Add(new ChildWindowSaved { Left = 10, Top = 20, Width = 300, Height = 200, ItemType = ChildWindowTypes.ACTIONBUTTON });
            history.LayoutItems[0].Properties.Add(new ChildWindowSavedProperty(ActionLogicBaseProperty.PRE_ACTION_KEY, "METER.READALL;WORKFLOW.NEXT"));
            layout.History.Add(history);
            category.Layouts.Add(layout);
            workflow.LayoutCategories.Add(category);
            return workflow;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void WorkflowFileWrittenAndReadBack(bool compressed)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cwfx");
            try
            {
                if (compressed)
                    CalXML_Writer.WriteCompressedXMLString(new FileInfo(path), SampleWorkflow());
                else
                    CalXML_Writer.WriteXMLString(new FileInfo(path), SampleWorkflow(), false);

                var loaded = (XML_Workflow)CalXML_Writer.GetSerializedData(typeof(XML_Workflow), path);
                var history = loaded.LayoutCategories[0].Layouts[0].History[0];
                Assert.Equal("Panel", loaded.Title);
                Assert.Equal("Grayscale", loaded.LayoutCategories[0].Layouts[0].GetBestTitle());
                Assert.Equal(ChildWindowTypes.ACTIONBUTTON, history.LayoutItems[0].ItemType);
                Assert.Equal("METER.READALL;WORKFLOW.NEXT", history.LayoutItems[0].Properties.FindNode(ActionLogicBaseProperty.PRE_ACTION_KEY).Value);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SavedChoiceOfAMultiValueUserFieldIsRestored()
        {
            var saved = new XML_UserFields { Key = "Room", Value = "B", FieldType = "MultipleValue", ValueOptions = new[] { "A", "B" } };
            Assert.Equal("B", UserFieldSaveRestore.RestoreUserField(saved).Value);
        }
    }

    [Collection("VirtualPanel")]
    public class Cal003WorkflowModelTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void WorkflowWithLayoutAndDataSavedAndRestored(bool compressed)
        {
            var app = new WindowlessAppContext();
            Workflow workflow = app.CurrentWorkflow;
            workflow.TitleProp.Title = "Panel";
            Layout layout = workflow.SelectedCategory.SelectedLayout;
            layout.TitleProp.Title = "Grayscale";
            var context = (Cal.CalIO.CalContext)layout.SelectedHistory.calContext;
            context.Options.HistoryPointCount = 7;
            context.Name = "Run 1";
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cdfx");
            try
            {
                XML_Workflow saved = workflow.GetSaveData(WorkflowSaveRestoreTypes.WorkflowAndData);
                if (compressed)
                    CalXML_Writer.WriteCompressedXMLString(new FileInfo(path), saved);
                else
                    CalXML_Writer.WriteXMLString(new FileInfo(path), saved, false);

                var loaded = new Workflow(app, new FileInfo(path), app.WFLoadSave.GetWorkflowXMLFromPath(path), WorkflowSaveRestoreTypes.WorkflowAndData, null);
                Layout loadedLayout = loaded.SelectedCategory.SelectedLayout;
                loadedLayout.SelectedHistory.DoLocalInit();
                var loadedContext = (Cal.CalIO.CalContext)loadedLayout.SelectedHistory.calContext;
                Assert.Equal("Panel", loaded.TitleProp.Title);
                Assert.Equal("Grayscale", loadedLayout.TitleProp.Title);
                Assert.Equal("Run 1", loadedContext.Name);
                Assert.Equal(7, loadedContext.Options.HistoryPointCount);
                Assert.Equal(new[] { (double)WorkflowBase.DefaultCanvasWidth, WorkflowBase.DefaultCanvasHeight }, new[] { loaded.OriginalWindowWidth, loaded.OriginalWindowHeight });
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void LayoutFileAddedToAWorkflowAndReportFileRestored()
        {
            var app = new WindowlessAppContext();
            Workflow workflow = app.CurrentWorkflow;
            workflow.SelectedCategory.SelectedLayout.TitleProp.Title = "Grayscale";
            var report = new ReportWorkflow(app);
            report.TitleProp.Title = "Report";
            report.IncrementWorkflowVersion();
            string layoutPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".clfx"), reportPath = Path.ChangeExtension(layoutPath, ".crfx");
            try
            {
                CalXML_Writer.WriteCompressedXMLString(new FileInfo(layoutPath), workflow.GetSingleLayoutSave(workflow.SelectedCategory.SelectedLayout));
                CalXML_Writer.WriteXMLString(new FileInfo(reportPath), report.GetSaveData(WorkflowSaveRestoreTypes.WorkflowOnly), false);

                workflow.AddSingleLayout(app.WFLoadSave.GetWorkflowXMLFromPath(layoutPath), workflow.SelectedCategory);
                var loadedReport = new ReportWorkflow(app, new FileInfo(reportPath), app.WFLoadSave.GetReportXMLFromPath(reportPath), WorkflowSaveRestoreTypes.WorkflowOnly, null);

                Assert.Equal(new[] { "Grayscale", "Grayscale" }, workflow.SelectedCategory.Layouts.Select(layout => layout.TitleProp.Title));
                Assert.Equal("Report", loadedReport.TitleProp.Title);
                Assert.Equal(report.RevisionVersion, loadedReport.RevisionVersion);
            }
            finally
            {
                File.Delete(layoutPath);
                File.Delete(reportPath);
            }
        }

        [Fact]
        public void UnlicensedMissingOrUnreadableWorkflowFileLeavesTheCurrentWorkflow()
        {
            var app = new WindowlessAppContext();
            Workflow current = app.CurrentWorkflow;
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cwfx");
            try
            {
                CalXML_Writer.WriteCompressedXMLString(new FileInfo(path), current.GetSaveData(WorkflowSaveRestoreTypes.WorkflowOnly));

                Assert.False(app.LoadWorkFlowFromFile(path));
                Assert.False(app.LoadWorkFlowFromFile(path + ".missing"));
                File.WriteAllText(path, "not a workflow");
                Assert.False(app.LoadWorkFlowFromFile(path));
                Assert.Same(current, app.CurrentWorkflow);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }

    [Collection("VirtualPanel")]
    public class Cal003SettingsTests
    {
        [Fact]
        public void SettingsSavedOnChangeAndLoadedBack()
        {
            var engine = new Cal.CalIO.Bootstrapper(new CalWinCOM.WinCOM_Bootstrapper(new Cal.CalIO.LoaderInfo("Loader.ccfx"), "tester", DateTime.Now), null);
            var manager = engine.GetNewContextManager(null);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                AppSettings settings = AppSettings.GetSettings(path, engine.ConfigManager, manager);
                settings.UI_Preferences.LastWorkflowPath = "panel.cwfx";
                settings.UI_Preferences.UI_OptionsSource.UseSoftwareCMF = true;
                settings.CloseSettings();

                AppSettings loaded = AppSettings.GetSettings(path, engine.ConfigManager, manager);
                Assert.Equal("panel.cwfx", loaded.UI_Preferences.LastWorkflowPath);
                Assert.True(loaded.UI_Preferences.UI_OptionsSource.UseSoftwareCMF);
                Assert.Same(loaded.UI_Preferences.UI_OptionsSource, Cal.CalIO.BaseOptions.UI_OptionsSource);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void MeterConnectedWithNoPatternSourceSavesTheSettings()
        {
            var engine = new Cal.CalIO.Bootstrapper(new CalWinCOM.WinCOM_Bootstrapper(new Cal.CalIO.LoaderInfo("Loader.ccfx"), "tester", DateTime.Now), null);
            var manager = engine.GetNewContextManager(null);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                AppSettings.GetSettings(path, engine.ConfigManager, manager);
                File.Delete(path);

                manager.AddMeter(new Cal.CalIO.MeterInitObject(11, "12345678", engine.ConfigManager.SupportedMeters[11]));

                Assert.Null(manager.SourceResponse);
                Assert.True(File.Exists(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void UnreadableSettingsFileGivesDefaults()
        {
            var engine = new Cal.CalIO.Bootstrapper(new CalWinCOM.WinCOM_Bootstrapper(new Cal.CalIO.LoaderInfo("Loader.ccfx"), "tester", DateTime.Now), null);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(path, "not xml");
            try
            {
                AppSettings settings = AppSettings.GetSettings(path, engine.ConfigManager, engine.GetNewContextManager(null));
                Assert.True(settings.UI_Preferences.LeftPanelPinned);
                Assert.Equal(AppWorkflowLoadModes.LoadLast, settings.UI_Preferences.WorkflowLoadMode);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
