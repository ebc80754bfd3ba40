using System.ComponentModel;
using System.Linq;

namespace Cal.CalIO
{
    /// <summary>
    /// The saved report fields of a meter, source or display, read back from a log.
    /// </summary>
    public class ReportHardwareSource : ICalDataSourceProvider
    {
        readonly XML_HardwareDataSource data;

        public ReportHardwareSource(XML_HardwareDataSource data, ReportHardwareType hardwareType)
        {
            this.data = data;
            HardwareType = hardwareType;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ReportHardwareType HardwareType { get; private set; }

        public string[] PropertyNames { get { return data.Properties.Select(node => node.Key).ToArray(); } }

        public IFieldValue GetPropertyValue(string propertyName)
        {
            var node = data.Properties.FirstOrDefault(property => property.Key == propertyName);
            return new StringFieldValue(node?.Value);
        }
    }
}
