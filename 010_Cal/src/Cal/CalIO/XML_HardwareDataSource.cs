using System.Collections.Generic;
using System.Xml.Serialization;

namespace Cal.CalIO
{
    /// <summary>
    /// A hardware object's exported fields as name and text, saved with a calibration log.
    /// </summary>
    public class XML_HardwareDataSource
    {
        [XmlArray]
        [XmlArrayItem("Property")]
        public List<XmlKeyValueNode> Properties { get; set; } = new List<XmlKeyValueNode>();
    }
}
