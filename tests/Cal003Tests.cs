using System;
using System.IO;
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
        public WindowlessAppContext() : base(new Cal.CalIO.Bootstrapper(new CalWinCOM.WinCOM_Bootstrapper(new Cal.CalIO.LoaderInfo("Loader.ccfx"), "tester", DateTime.Now), null), null) { }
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
            var container = new AppActionContainer();
            var order = new System.Collections.Generic.List<string>();
            using (var done = new ManualResetEvent(false))
            {
                // METER.WAIT runs on the queue's worker; DISPLAYACTION.FullReset without a display
                // fails and cancels what follows in its container.
                foreach (string text in new[] { "METER.WAIT(20)", "DISPLAYACTION.FullReset", "METER.WAIT(5000)" })
                {
                    string name = text;
                    AppActionQueue.Instance.EnqueueSyncCommand(new DecodedAppAction(text, container, null, null, x => { lock (order) order.Add(name); if (name == "METER.WAIT(5000)") done.Set(); }));
                }
                Assert.True(done.WaitOne(3000));
            }
            Assert.Equal(new[] { "METER.WAIT(20)", "DISPLAYACTION.FullReset", "METER.WAIT(5000)" }, order);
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
        public void OptionsActionsReachTheEngineThroughTheQueue()
        {
            var engine = new Cal.CalIO.Bootstrapper(new CalWinCOM.WinCOM_Bootstrapper(new Cal.CalIO.LoaderInfo("Loader.ccfx"), "tester", DateTime.Now), null);
            var context = engine.GetNewContextManager(null).GetNewContext(new Cal.CalIO.OptionsMaster("actions"));
            context.Options.UseMeasuredWhite = false;

            RunQueued("OPTIONS.SetUseMeasuredWhite", context);

            Assert.True(context.Options.UseMeasuredWhite);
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
    }

    [Collection("VirtualPanel")]
    public class Cal003WorkflowDataTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void HistoryContextSavedWithItsWorkflowAndRestored(bool compressed)
        {
            var manager = new WindowlessAppContext().TheContextManager;
            var context = manager.GetNewContext(new Cal.CalIO.OptionsMaster("History 1"));
            context.Options.UseMeasuredWhite = true;
            context.Name = "Run 1";
            var workflow = new XML_Workflow { Title = "Panel", GUID = "", UIVersion = "5.0.0.0", IOVersion = "5.0.0.0" };
            var layout = new XML_Layout { Title = "Grayscale" };
            layout.History.Add(new XML_DataHistory { Title = "History 1", saveData = context.GetSerializedData() });
            workflow.LayoutCategories.Add(new XML_LayoutCategory { Title = "Calibrate", Layouts = { layout } });
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cdfx");
            try
            {
                if (compressed)
                    CalXML_Writer.WriteCompressedXMLString(new FileInfo(path), workflow);
                else
                    CalXML_Writer.WriteXMLString(new FileInfo(path), workflow, false);

                var saved = (XML_Workflow)CalXML_Writer.GetSerializedData(typeof(XML_Workflow), path);
                var restored = manager.GetNewContext(new Cal.CalIO.OptionsMaster("History 1"));
                Assert.True(restored.RestoreSerializedData(saved.LayoutCategories[0].Layouts[0].History[0].saveData, 0));
                Assert.Equal("Run 1", restored.Name);
                Assert.True(restored.Options.UseMeasuredWhite);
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
