using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ClientPlatform;

namespace XmlDB
{
    /// <summary>
    /// One stored monitor: identity, selected preset, presets, backlight hours and DDC defaults.
    /// </summary>
    public class XML_Monitor
    {
        public XML_Monitor()
        {
            CalibrationPresets = new List<XML_CalibrationSet>();
            DDC_Defaults_XML = new List<ProfileDDC_DefaultsXML>();
        }

        [XmlAttribute]
        public int MonitorID { get; set; }

        [XmlAttribute]
        public string MonitorSerial { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string UniqueIdentifier { get; set; }

        [XmlAttribute]
        public int SelectedProfileID { get; set; }

        [XmlAttribute]
        public uint BacklightMinutes { get; set; }

        [XmlArray("CalibrationPresets")]
        [XmlArrayItem("Preset")]
        public List<XML_CalibrationSet> CalibrationPresets { get; set; }

        [XmlArray("DDC_Defaults")]
        [XmlArrayItem("DDC_Default")]
        public List<ProfileDDC_DefaultsXML> DDC_Defaults_XML { get; set; }

        /// <summary>
        /// Converted on each access; set a new list to change the stored defaults.
        /// </summary>
        [XmlIgnore]
        public List<ProfileDDC_Defaults> DDC_Defaults
        {
            get { return DDC_Defaults_XML.Select(val => val.GetAsDefaults()).ToList(); }
            set { DDC_Defaults_XML = value == null ? new List<ProfileDDC_DefaultsXML>() : value.Select(val => new ProfileDDC_DefaultsXML(val)).ToList(); }
        }
    }
}
