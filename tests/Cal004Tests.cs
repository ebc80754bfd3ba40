using System.IO;
using Cal.CalIO;
using CalMAN_Workflow;
using Xunit;

namespace CalTests
{
    /// <summary>
    /// The desktop program's settings panels (meter, source, display) and its main menu's workflow
    /// list, through their view models on the windowless context.
    /// </summary>
    public class Cal004SettingsTests
    {
        /// <summary>
        /// A settings panel's context outside any workflow, as the finder dialogs make it.
        /// </summary>
        private static ChildWindowBaseVM Panel(WindowlessAppContext app)
        {
            return new ChildWindowBaseVM(app, (WorkflowBase)null, null);
        }

        [Fact]
        public void MeterSettingsChooseAndRemoveTheMeter()
        {
            var app = new WindowlessAppContext();
            var settings = new MeterSettingsVM(Panel(app));
            MeterHardwareResponse meter = app.TheContextManager.AddMeter(new MeterInitObject(11, "12345678", app.ConfigManager.SupportedMeters[11]));

            settings.SelectedMeter = meter;
            Assert.Same(meter, app.TheContextManager.MeterResponse);
            Assert.Same(meter, app.CurrentIOContext.MeterResponse);

            settings.RemoverCurrentMeter();
            Assert.DoesNotContain(meter, settings.ConnectedMeters);
            Assert.Null(settings.SelectedMeter);
            Assert.False(new DarkCalVM(Panel(app)).Calibrate());
        }

        [Fact]
        public void DisplaySettingsDisconnectConnectAndReinitialise()
        {
            var app = new WindowlessAppContext();
            var display = new DisplaySettingsVM(Panel(app));

            display.DisconnectCurrent();
            Assert.Null(app.TheContextManager.DisplayResponse);

            display.SelectedDeviceInfo = display.SupportedDisplays[0];
            Assert.Same(display.SupportedDisplays[0].Info, app.CurrentIOContext.DisplayResponse.Display.InitedFrom.DisplayInfo);

            display.ReInitDisplay();
            Assert.Same(display.SupportedDisplays[0].Info, app.TheContextManager.DisplayResponse.Display.InitedFrom.DisplayInfo);
        }

        /// <summary>
        /// A finder's automatic connect: the display of the ID is chosen and connected with the
        /// argument, a network display's address.
        /// </summary>
        [Fact]
        public void DisplaySettingsConnectTheDisplayOfAnIdWithItsArgument()
        {
            var app = new WindowlessAppContext();
            var display = new DisplaySettingsVM(Panel(app));
            display.DisconnectCurrent();

            display.Connect(1, "display-host");
            Assert.Same(display.SupportedDisplays[0], display.SelectedDeviceInfo);
            Assert.Equal("display-host", app.CurrentIOContext.DisplayResponse.Display.InitedFrom.IP);
        }

        /// <summary>
        /// The source licence stays in force: a source the engine does not license is not
        /// connected by choosing it, nor by a finder's connect.
        /// </summary>
        [Fact]
        public void SourceSettingsConnectNoUnlicensedSource()
        {
            var app = new WindowlessAppContext();
            var source = new SourceSettingsVM(Panel(app));

            source.DisconnectCurrent();
            Assert.Null(app.TheContextManager.SourceResponse);

            source.SelectedSource = source.SupportedSources["VirtualSource"];
            Assert.Null(app.TheContextManager.SourceResponse);
            Assert.Null(source.SelectedSource);
            Assert.False(source.Connect(61, "source-host"));
            Assert.Null(app.TheContextManager.SourceResponse);
        }

        /// <summary>
        /// The colour management editor's node writes a changed hue to the display at once and
        /// marks only that control as changed.
        /// </summary>
        [Fact]
        public void CmsNodeWritesHueToTheDisplay()
        {
            var app = new WindowlessAppContext();
            CalDisplay display = app.TheContextManager.DisplayResponse.Display;
            var red = new CMS_ControlNode(display, CalAppPlatform.GamutColor.Red, null);

            red.Hue = 3;
            Assert.Equal(3, display.RedHue);
            Assert.True(red.IsHueDirty);
            Assert.False(red.IsSaturationDirty);
        }

        /// <summary>
        /// Targets exported from one workflow's options to a targets file and imported into
        /// another's carry the gamut, the gamma formula and the white and black luminance targets.
        /// </summary>
        [Fact]
        public void TargetsFileCarriesGamutAndLuminanceTargets()
        {
            var exported = new OptionsMaster("exported");
            exported.GamutCoordinates = CalGamut.GetProPhoto();
            exported.WhiteLevelTarget = 120;
            exported.BlackLevelTarget = 0.05;
            exported.GammaFormula = GammaFormulas.ITU_BT1886;
            exported.Gamma = 2.4;
            string path = Path.Combine(Path.GetTempPath(), "cal004_" + System.Guid.NewGuid().ToString("N") + ".ctfx");
            try
            {
                CalAppPlatform.CalXML_Writer.WriteXMLString(path, ConfigurationManager.ExportTargets(exported));
                var imported = new OptionsMaster("imported");
                ConfigurationManager.ImportTarget((FullColorspaceTargets_XML)CalAppPlatform.CalXML_Writer.XML_StringToObject(
                    typeof(FullColorspaceTargets_XML), CalAppPlatform.CalXML_Writer.GetXmlString(path)), imported);

                Assert.Equal(120, imported.WhiteLevelTarget);
                Assert.Equal(0.05, imported.BlackLevelTarget);
                Assert.Equal(CalGamut.GetProPhoto().GamutName, imported.GamutCoordinates.GamutName);
                Assert.Equal(CalGamut.GetProPhoto().Red.x, imported.GamutCoordinates.Red.x, 4);
                Assert.Equal("ITU_BT1886", imported.GamutCoordinates.GammaFormula.GammaFormulaName);
                Assert.Equal("2.4", imported.GamutCoordinates.GammaFormula.GammaFormulaData[0].DataValue);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// A workflow file that is not tied to a licensed workflow is a custom one: the menu lists
        /// it only while the licences allow custom workflows.
        /// </summary>
        [Fact]
        public void MenuListsACustomWorkflowOnlyWhenLicensed()
        {
            var app = new WindowlessAppContext();
            string folder = Path.Combine(Path.GetTempPath(), "cal004_" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "panel.cwfx"), "<XML_Workflow Title=\"Panel A\" GUID=\"\" IsDesignModeCustom=\"true\" />");
                var tracker = new LicensedWorkflowTracker(app, folder, "*.cwfx", false);
                Assert.Empty(tracker.LicensedList);

                app.LicensedFeatures.CurrentPermissions.Features.AllowCustomWorkflow = true;
                tracker.Update();
                WorkflowInfo info = Assert.Single(tracker.LicensedList);
                Assert.Equal("Panel A", info.Name);
                Assert.Equal(Path.Combine(folder, "panel.cwfx"), info.Path);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// The language set the desktop start loads gives every key the code sets as a file
        /// dialog's filter a filter that a WinForms dialog accepts (a key alone throws).
        /// </summary>
        [Fact]
        public void LanguageSetGivesEachFileDialogAFilter()
        {
            LanguageManager.LoadLanguageSets(new LoaderInfo("Loader.ccfx"));
            var localizer = LanguageSetLocalizer.GetLocalizer();
            var dialog = new System.Windows.Forms.OpenFileDialog();
            foreach (string key in new[] { "FIND_WORKFLOW_FILTER", "FIND_WORKFLOW_DATA_FILTER", "FIND_REPORT_FILTER", "FIND_LAYOUT_FILTER",
                "FIND_REPORTPAGE_FILTER", "FIND_DOCUMENT_FILTER", "FIND_IMAGE_FILTER", "BackupFileFilter" })
                dialog.Filter = localizer.LOC(key);
        }
    }
}
