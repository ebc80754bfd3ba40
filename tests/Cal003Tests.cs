using System;
using System.IO;
using System.Threading;
using CalAppPlatform;
using CalMAN_Workflow;
using Xunit;

namespace CalTests
{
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
