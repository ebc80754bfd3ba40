using System.Xml.Serialization;

namespace Cal.CalIO
{
    /// <summary>
    /// The profiling part of a calibration log: the native gamut, the options and the XYZ read at
    /// each code value, without the per-point calibration loops.
    /// </summary>
    public class CubeProfile_XML
    {
        public CubeProfile_XML()
        {
        }

        public CubeProfile_XML(AutoCalLog_XML log)
        {
            NativeGamut = log.NativeGamut;
            ContextOptions = log.ContextOptions;
            ProfileData = log.ProfileData ?? new XML_DataSet_XYZData[0];
        }

        [XmlElement]
        public XML_CalGamut NativeGamut { get; set; }
        [XmlElement]
        public XML_Options_Data ContextOptions { get; set; }
        [XmlArray]
        public XML_DataSet_XYZData[] ProfileData { get; set; } = new XML_DataSet_XYZData[0];
    }
}
