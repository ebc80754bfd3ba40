using System.Collections.Generic;
using System.Xml.Serialization;
using XmlDB;

namespace WorkstationUI
{
    /// <summary>
    /// The presets made from the factory calibration (Factory.ccfx), in the order of the
    /// monitor's presets, and the highest luminance they reach.
    /// </summary>
    public class XML_FactoryDataStore
    {
        public XML_FactoryDataStore()
        {
            CalibrationData = new List<XML_CalibrationSet>();
        }

        [XmlAttribute]
        public double MaxCalibratedNits { get; set; }

        [XmlArray("CalibrationData")]
        [XmlArrayItem("Preset")]
        public List<XML_CalibrationSet> CalibrationData { get; set; }
    }
}
