using System;
using System.IO;
using System.Linq;
using Cal.CalIO;
using CalMAN_Workflow;
using CalWinCOM;
using Xunit;

namespace CalTests
{
    /// <summary>
    /// The application context of 003 over the engine's stand-in, without the desktop program's
    /// windows: its window calls are not reached by these tests.
    /// </summary>
    class WindowlessAppContext : CalAppContext
    {
        public WindowlessAppContext()
            : base(new Bootstrapper(new WinCOM_Bootstrapper(new LoaderInfo("Loader.ccfx"), "tester", DateTime.Now), null), null)
        {
        }

        /// <summary>
        /// A new context whose grayscale is read off a display of gamma 2.2 with a white of
        /// 100 cd/m².
        /// </summary>
        public CalContext ContextWithGrayscale(ContextManager manager = null)
        {
            var options = new OptionsMaster("test");
            options.SelectedGrayscaleLevels = options.AvailableGrayscaleLevels.First(levels => levels.LevelFamily.Key == "10_Point");
            CalContext context = (manager ?? TheContextManager).GetNewContext(options);
            MeasureCollection points = context.Data.GrayScaleData.Measurements;
            foreach (MeasureDataPoint point in points.ToList())
            {
                double Y = 100 * Math.Pow(point.UnitStimulusPercent / 100, 2.2);
                points.SetXYZfromPatternIndex(point.PatternIndex, Y * 0.9505, Y, Y * 1.089);
            }
            return context;
        }

        public override Version UIVersion { get { return new Version(5, 0); } }
        public override Version IOVersion { get { return new Version(5, 0); } }
        public override string DLLVersion { get { return "5.0"; } }
        public override void ShowMeterProfiler() { throw new NotSupportedException(); }
        public override void ShowGamutTargetEditor() { throw new NotSupportedException(); }
        public override void ShowDiscIR_Editor() { throw new NotSupportedException(); }
        public override void ShowLevelsEditor() { throw new NotSupportedException(); }
        public override void ShowAboutWindow() { throw new NotSupportedException(); }
        public override void ShowPreferences() { throw new NotSupportedException(); }
        public override void ShowLogging() { throw new NotSupportedException(); }
        public override void ShowLicensing() { throw new NotSupportedException(); }
        public override void ShowFindMeter() { throw new NotSupportedException(); }
        public override void ShowFindMeter(int serialMask) { throw new NotSupportedException(); }
        public override void ShowFindMeterUSB() { throw new NotSupportedException(); }
        public override void ShowFindSource() { throw new NotSupportedException(); }
        public override void ShowFindSource(int sourceID) { throw new NotSupportedException(); }
        public override void ShowFindSource(int sourceID, string sourceArg) { throw new NotSupportedException(); }
        public override void ShowFindSource(int sourceID, ConnectionMethod connectType, string sourceArg) { throw new NotSupportedException(); }
        public override void ShowFindDisplay() { throw new NotSupportedException(); }
        public override void ShowFindDisplay(int displayID) { throw new NotSupportedException(); }
        public override void ShowFindDisplay(int displayID, string displayArg) { throw new NotSupportedException(); }
        public override void ShowFindDisplay(int displayID, ConnectionMethod connectType, string displayArg) { throw new NotSupportedException(); }
        public override void ShowFindClient() { throw new NotSupportedException(); }
        public override void ShowStartCalibration() { throw new NotSupportedException(); }
        public override void ShowStartCalibration(string workflowPath) { throw new NotSupportedException(); }
        public override void ShowSaveCalibration() { throw new NotSupportedException(); }
        public override void ShowFindCalibration() { throw new NotSupportedException(); }
        public override void ShowPatternWindow() { throw new NotSupportedException(); }
        public override void ShowPatternWindowSecondaryScreen() { throw new NotSupportedException(); }
        public override void ImportTargets() { throw new NotSupportedException(); }
        public override void ExportTargets() { throw new NotSupportedException(); }
        public override void EditCalibration() { throw new NotSupportedException(); }
        public override void EditCurrentIdentity() { throw new NotSupportedException(); }
        public override void EditCurrentCalibrator() { throw new NotSupportedException(); }
        public override void EditCurrentClient() { throw new NotSupportedException(); }
        public override void EditCurrentLocation() { throw new NotSupportedException(); }
        public override void EditCurrentDisplaySystem() { throw new NotSupportedException(); }
        public override void EditCurrentDisplay() { throw new NotSupportedException(); }
        public override void NewDisplaySystem(bool isArray) { throw new NotSupportedException(); }
        public override void ShowDDC_Window() { throw new NotSupportedException(); }
        public override void ShowLoadReportTemplate() { throw new NotSupportedException(); }
        public override System.Drawing.Bitmap[] ScrapeActiveCharts() { throw new NotSupportedException(); }
        public override void UpdateUILanguage() { throw new NotSupportedException(); }
        protected override void ShowLicenseDisplayClient(CalDisplay display) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// A workflow element holding one context, for panels shown outside a workflow.
    /// </summary>
    class ContextHolder : WorkflowComponent
    {
        readonly CalContext context;

        public ContextHolder(CalAppContext app, CalContext context) : base(app, null)
        {
            this.context = context;
        }

        public override CalContext GetSelectedContext() { return context; }
        public override bool Active { get { return true; } }
        protected override void UpdateChildRunType() { }
        public override void SetChildLocks(bool newState) { }
        public override void ChildSelectRequested(object sender, WorkflowChildSelectRequestEventArgs e) { }
        public override void DoPostRestoreWork(IWorkflowStatusSplash splash) { }
        public override void ClearData() { }
    }

    public class Cal003ReportTests
    {
        [Fact]
        public void ReportContextOfASavedContextGivesItsNameDataAndMeterFields()
        {
            var app = new WindowlessAppContext();
            ContextManager manager = app.Loader.GetNewContextManager(null);
            manager.AddMeter(new MeterInitObject(11, "12345678", app.ConfigManager.SupportedMeters[11]));
            CalContext context = app.ContextWithGrayscale(manager);
            context.Name = "Panel A";

            ReportContext report = manager.GetNewReportContext(new OptionsMaster("report"), context.GetSerializedData());

            Assert.Equal("Panel A", report.Name);
            Assert.Equal("12345678", report.MeterData.GetPropertyValue("Serial Number").ValueAsString);
            Assert.Equal(context.MeterData.PropertyNames, report.MeterData.PropertyNames);
            Assert.Equal(context.Data.GrayScaleData.Measurements.Select(point => point.Y),
                report.Data.GrayScaleData.Measurements.Select(point => point.Y));
        }

        [Fact]
        public void CsvExportWritesOneRowPerPointUnderItsRunType()
        {
            CalContext context = new WindowlessAppContext().ContextWithGrayscale();
            var options = new BaseCalDataExportOptions(DataExportFormat.CSV)
            {
                Properties = new[] { typeof(MeasureDataPoint).GetProperty("UnitStimulusPercent"), typeof(MeasureDataPoint).GetProperty("Y") },
                ShowDataHeaders = true
            };
            ICalDataExportFormat csv = DataFormatterFactory.GetExportFormatter(new CSV_ExportOptions(options) { FeildSeperator = ";", ShowRunTypeHeaders = true });

            string[] lines = System.Text.Encoding.UTF8.GetString(csv.GetSaveData(new CalDataSet[] { context.Data.GrayScaleData }, null))
                .Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            Assert.Equal("csv", csv.Extension);
            Assert.Equal(new[] { "GrayScale", "UnitStimulusPercent;Y" }, lines.Take(2));
            Assert.Equal(13, lines.Length);
            Assert.Equal("100;100", lines[12]);
            Assert.Equal(21.98, double.Parse(lines[7].Split(';')[1], System.Globalization.CultureInfo.InvariantCulture), 2);
        }
    }
}
