using System.Reflection;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// What a data export writes: the format, the point properties (columns), headers, spectral
    /// and additivity data, and whether each point is a row or a column.
    /// </summary>
    public class BaseCalDataExportOptions : ICalDataExportOptions
    {
        public BaseCalDataExportOptions(DataExportFormat format)
        {
            Format = format;
            Properties = new PropertyInfo[0];
        }

        public DataExportFormat Format { get; private set; }
        public PropertyInfo[] Properties { get; set; }
        public bool ShowDataHeaders { get; set; }
        public bool IncludeSpectralData { get; set; }
        public bool IncludeAdditivityData { get; set; }
        public DataOrientations DataOrientation { get; set; }
    }

    /// <summary>
    /// CSV export options: the base options plus the field separator and whether each data set
    /// starts with a line naming its run type.
    /// </summary>
    public class CSV_ExportOptions : ICalDataExportOptions
    {
        private readonly BaseCalDataExportOptions baseOptions;

        public CSV_ExportOptions(BaseCalDataExportOptions baseOptions)
        {
            this.baseOptions = baseOptions;
            FeildSeperator = ",";
        }

        public string FeildSeperator { get; set; }
        public bool ShowRunTypeHeaders { get; set; }

        public DataExportFormat Format { get { return baseOptions.Format; } }
        public PropertyInfo[] Properties { get { return baseOptions.Properties; } }
        public bool ShowDataHeaders { get { return baseOptions.ShowDataHeaders; } }
        public bool IncludeSpectralData { get { return baseOptions.IncludeSpectralData; } }
        public bool IncludeAdditivityData { get { return baseOptions.IncludeAdditivityData; } }
        public DataOrientations DataOrientation { get { return baseOptions.DataOrientation; } }
    }
}
