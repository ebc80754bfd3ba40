using System.Xml.Serialization;

namespace Cal.CalIO
{
    /// <summary>
    /// A saved context: its name, options, data sets and the report fields of its hardware.
    /// </summary>
    public class XML_ContextData
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlElement]
        public XML_Options_Data ContextOptions { get; set; }

        /// <summary>
        /// One entry for each of CalData's data sets, in CalData's order.
        /// </summary>
        [XmlArrayItem]
        public XML_CalDataSet[] DataSets { get; set; }

        [XmlElement]
        public XML_HardwareDataSource MeterDataSource { get; set; }
        [XmlElement]
        public XML_HardwareDataSource SourceDataSource { get; set; }
        [XmlElement]
        public XML_HardwareDataSource DisplayDataSource { get; set; }
    }
}
