using System.Collections.Generic;
using System.Xml.Serialization;

namespace XmlDB
{
    /// <summary>
    /// Root of the client calibration database file: every known monitor with its presets.
    /// </summary>
    [XmlRoot("CalibrationDB")]
    public class XML_DataStore
    {
        public XML_DataStore()
        {
            Monitors = new List<XML_Monitor>();
        }

        [XmlArray("Monitors")]
        [XmlArrayItem("Monitor")]
        public List<XML_Monitor> Monitors { get; set; }
    }
}
