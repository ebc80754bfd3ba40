using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;
using Cal.CalIO;
using Newtonsoft.Json.Linq;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Gives the writer for an export format: CSV (text, the chosen separator), JSON, or Excel
    /// (an XML spreadsheet Excel opens).
    /// </summary>
    public static class DataFormatterFactory
    {
        public static ICalDataExportFormat GetExportFormatter(ICalDataExportOptions options)
        {
            switch (options.Format)
            {
                case DataExportFormat.JSON:
                    return new JSON_DataFormatter(options);
                case DataExportFormat.Excel:
                    return new Excel_DataFormatter(options);
                case DataExportFormat.CSV:
                default:
                    return new CSV_DataFormatter(options);
            }
        }
    }

    /// <summary>
    /// Turns data sets into tables of text: per data set, a header of the property names (and the
    /// wavelengths, with spectral data) when headers are on, then one row per point; with the
    /// Columns orientation the table is turned so each point is a column.
    /// </summary>
    public abstract class TableDataFormatter : ICalDataExportFormat
    {
        protected readonly ICalDataExportOptions Options;

        protected TableDataFormatter(ICalDataExportOptions options)
        {
            Options = options;
        }

        public DataExportFormat Format { get { return Options.Format; } }
        public abstract string Extension { get; }
        public abstract byte[] GetSaveData(CalDataSet[] dataSets, List<CompositeDataCollection> additivityData);

        protected List<List<string>> GetTable(CalDataSet dataSet)
        {
            List<MeasureDataPoint> points = new List<MeasureDataPoint>();
            for (int i = 0; i < dataSet.Measurements.Count; i++)
            {
                MeasureDataPoint point = dataSet.Measurements[i];
                if (point != null)
                {
                    points.Add(point);
                }
            }

            List<double> wavelengths = new List<double>();
            if (Options.IncludeSpectralData)
            {
                wavelengths = points.Where(p => p.SpectralData != null).SelectMany(p => p.SpectralData.Readings.Select(r => r.NM)).Distinct().OrderBy(nm => nm).ToList();
            }

            List<List<string>> table = new List<List<string>>();
            if (Options.ShowDataHeaders)
            {
                table.Add(Options.Properties.Select(p => p.Name).Concat(wavelengths.Select(nm => ToText(nm))).ToList());
            }
            foreach (MeasureDataPoint point in points)
            {
                List<string> row = Options.Properties.Select(p => ToText(p.GetValue(point, null))).ToList();
                foreach (double nm in wavelengths)
                {
                    var reading = (point.SpectralData != null) ? point.SpectralData.Readings.FirstOrDefault(r => r.NM == nm) : null;
                    row.Add(reading != null ? ToText(reading.Intensity) : "");
                }
                table.Add(row);
            }

            if (Options.DataOrientation == DataOrientations.Columns && table.Count > 0)
            {
                int width = table.Max(row => row.Count);
                table = Enumerable.Range(0, width).Select(col => table.Select(row => col < row.Count ? row[col] : "").ToList()).ToList();
            }
            return table;
        }

        protected static string ToText(object value)
        {
            return (value == null) ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    public class CSV_DataFormatter : TableDataFormatter
    {
        public CSV_DataFormatter(ICalDataExportOptions options) : base(options) { }

        public override string Extension { get { return "csv"; } }

        /// <summary>
        /// A field holding the separator, a quote or a line break is quoted (quotes doubled). Data
        /// sets are parted by an empty line.
        /// </summary>
        public override byte[] GetSaveData(CalDataSet[] dataSets, List<CompositeDataCollection> additivityData)
        {
            CSV_ExportOptions csvOptions = Options as CSV_ExportOptions;
            string separator = (csvOptions != null && !string.IsNullOrEmpty(csvOptions.FeildSeperator)) ? csvOptions.FeildSeperator : ",";
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < dataSets.Length; i++)
            {
                if (i > 0)
                {
                    text.AppendLine();
                }
                if (csvOptions != null && csvOptions.ShowRunTypeHeaders)
                {
                    text.AppendLine(Quote(dataSets[i].TheRunType.ToString(), separator));
                }
                foreach (List<string> row in GetTable(dataSets[i]))
                {
                    text.AppendLine(string.Join(separator, row.Select(field => Quote(field, separator))));
                }
            }
            return Encoding.UTF8.GetBytes(text.ToString());
        }

        private static string Quote(string field, string separator)
        {
            if (field.Contains(separator) || field.Contains("\"") || field.Contains("\n") || field.Contains("\r"))
            {
                return "\"" + field.Replace("\"", "\"\"") + "\"";
            }
            return field;
        }
    }

    public class JSON_DataFormatter : TableDataFormatter
    {
        public JSON_DataFormatter(ICalDataExportOptions options) : base(options) { }

        public override string Extension { get { return "json"; } }

        /// <summary>
        /// An array with one object per data set: its run type and its table rows.
        /// </summary>
        public override byte[] GetSaveData(CalDataSet[] dataSets, List<CompositeDataCollection> additivityData)
        {
            JArray sets = new JArray();
            foreach (CalDataSet dataSet in dataSets)
            {
                sets.Add(new JObject(
                    new JProperty("RunType", dataSet.TheRunType.ToString()),
                    new JProperty("Rows", new JArray(GetTable(dataSet).Select(row => new JArray(row))))));
            }
            return Encoding.UTF8.GetBytes(sets.ToString());
        }
    }

    public class Excel_DataFormatter : TableDataFormatter
    {
        public Excel_DataFormatter(ICalDataExportOptions options) : base(options) { }

        public override string Extension { get { return "xml"; } }

        /// <summary>
        /// An XML spreadsheet with one worksheet per data set, named by its run type.
        /// </summary>
        public override byte[] GetSaveData(CalDataSet[] dataSets, List<CompositeDataCollection> additivityData)
        {
            StringBuilder xml = new StringBuilder();
            xml.AppendLine("<?xml version=\"1.0\"?>");
            xml.AppendLine("<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\">");
            for (int i = 0; i < dataSets.Length; i++)
            {
                xml.AppendLine("<Worksheet ss:Name=\"" + SecurityElement.Escape((i + 1) + " " + dataSets[i].TheRunType) + "\"><Table>");
                foreach (List<string> row in GetTable(dataSets[i]))
                {
                    xml.Append("<Row>");
                    foreach (string field in row)
                    {
                        double number;
                        bool isNumber = double.TryParse(field, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
                        xml.Append("<Cell><Data ss:Type=\"" + (isNumber ? "Number" : "String") + "\">" + SecurityElement.Escape(field) + "</Data></Cell>");
                    }
                    xml.AppendLine("</Row>");
                }
                xml.AppendLine("</Table></Worksheet>");
            }
            xml.AppendLine("</Workbook>");
            return Encoding.UTF8.GetBytes(xml.ToString());
        }
    }
}
