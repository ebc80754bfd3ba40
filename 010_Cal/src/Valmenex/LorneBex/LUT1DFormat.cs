using CalAppPlatform;
using System.Xml.Serialization;
using CalAppPlatform;

namespace Valmenex.LorneBex {
    /// <summary>
    /// The 1D LUT formats available to a device, plus the controls shown with them.
    /// </summary>
    public class LUT1DFormats {
        /// <summary>
        /// For 1DLUTs:
        /// The available 1D LUT formats
        /// </summary>
        [XmlElement("Format1D")]
        public LUT1DFormat[] Formats;

        /// <summary>
        /// For 1DLUTs:
        /// Dynamically hook up a control to the User Interface via a key defined in this XML
        /// </summary>
        [XmlElement("Control")]
        public DisplayControl_XML[] LUT_Controls;
    }

    /// <summary>
    /// Define a specification available to dynamically import calibration LUTs.
    /// </summary>
    public class LUT1DFormat {
        [XmlAttribute]
        public int Format { get; set; }

        [XmlAttribute]
        public string Extension { get; set; }

        [XmlAttribute]
        public string FileSearchFilter { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Defaults apply when the attribute is absent; the name "EntiresDefault" must keep
        /// matching the file.
        /// </summary>
        [XmlAttribute]
        public int EntiresDefault = 10;

        [XmlAttribute]
        public int OutputDefault = 10;

        [XmlAttribute]
        public int RangeExpansionDefault = 1;
    }
}
