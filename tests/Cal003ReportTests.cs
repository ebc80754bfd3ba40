using System;
using System.IO;
using System.Linq;
using Cal.CalIO;
using CalMAN_Workflow;
using Xunit;

namespace CalTests
{
    static class Cal003TestData
    {
        /// <summary>
        /// A new context whose grayscale is read off a display of gamma 2.2, in 10% steps, with a
        /// white of 100 cd/m².
        /// </summary>
        public static CalContext ContextWithGrayscale(this CalAppContext app, ContextManager manager = null)
        {
            var options = new OptionsMaster("test");
            options.SelectedGrayscaleLevels = options.AvailableGrayscaleLevels.First(levels => levels.LevelFamily.Key == "10_Point");
            CalContext context = (manager ?? app.TheContextManager).GetNewContext(options);
            MeasureCollection points = context.Data.GrayScaleData.Measurements;
            foreach (MeasureDataPoint point in points.ToList())
            {
                double Y = 100 * Math.Pow(point.UnitStimulusPercent / 100, 2.2);
                points.SetXYZfromPatternIndex(point.PatternIndex, Y * 0.9505, Y, Y * 1.089);
            }
            return context;
        }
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
