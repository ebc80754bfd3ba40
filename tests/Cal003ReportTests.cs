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
        /// A new context whose grayscale is read off a display of gamma 2.2 with a white of 100 cd/m².
        /// </summary>
        public static CalContext ContextWithGrayscale(this CalAppContext app)
        {
            return app.TheContextManager.GetNewContext(new OptionsMaster("test")).WithGrayscale();
        }

        /// <summary>
        /// The context's grayscale in 10% steps, read off a display of gamma 2.2 with a white of
        /// 100 cd/m².
        /// </summary>
        public static CalContext WithGrayscale(this CalContext context)
        {
            context.Options.SelectedGrayscaleLevels = context.Options.AvailableGrayscaleLevels.First(levels => levels.LevelFamily.Key == "10_Point");
            MeasureCollection points = context.Data.GrayScaleData.Measurements;
            foreach (MeasureDataPoint point in points.ToList())
            {
                double Y = 100 * Math.Pow(point.UnitStimulusPercent / 100, 2.2);
                points.SetXYZfromPatternIndex(point.PatternIndex, Y * 0.9505, Y, Y * 1.089);
            }
            return context;
        }
    }

    public class Cal003ReportTests
    {
        [Fact]
        public void ReportSourceImportsTheNameDataAndDisplayFieldsOfItsContext()
        {
            var app = new WindowlessAppContext();
            app.StartNewWorkFlow();
            var context = ((CalContext)app.CurrentWorkflow.SelectedCategory.SelectedLayout.SelectedHistory.calContext).WithGrayscale();
            context.Name = "Run 1";
            ReportSource source = app.CurrentWorkflow.ReportsManager.AvailableReportSources[0];

            source.DataSourceProp.PathString = new WorkflowContextIndex(0, 0, 0).ToString();
            app.CurrentWorkflow.ReportsManager.ImportData();

            ReportContext report = source.ReportData;
            Assert.Equal("Run 1", report.Name);
            Assert.Equal(context.DisplayData.PropertyNames.Select(name => context.DisplayData.GetPropertyValue(name).ValueAsString),
                report.DisplayData.PropertyNames.Select(name => report.DisplayData.GetPropertyValue(name).ValueAsString));
            Assert.Equal(context.Data.GrayScaleData.Measurements.Select(point => point.Y),
                report.Data.GrayScaleData.Measurements.Select(point => point.Y));
        }

        [Fact]
        public void AddedReportSourceStaysRemovableAfterRestore()
        {
            var app = new WindowlessAppContext();
            app.StartNewWorkFlow();
            ReportSourcesManager manager = app.CurrentWorkflow.ReportsManager;
            manager.AddReportSource();

            var restored = new ReportSourcesManager(app.CurrentWorkflow, app, manager.GetSaveData(WorkflowSaveRestoreTypes.WorkflowOnly), WorkflowSaveRestoreTypes.WorkflowOnly);
            Assert.Equal(new[] { false, false, true }, restored.AvailableReportSources.Select(source => source.Removable));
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
