/*
 * Defines the XML shape of a meter's NIST data: a SupportsNIST flag attribute and a wrapped
 * SerialPatterns list of SerialPattern elements, each pairing a serial type with a pattern string.
 */
namespace Cal.CalIO
{
    public class NIST_Info
    {
        [System.Xml.Serialization.XmlAttribute()]
        public bool SupportsNIST { get; set; }

        [System.Xml.Serialization.XmlArray()]
        [System.Xml.Serialization.XmlArrayItem("SerialPattern")]
        public NIST_Cert_Pattern[] SerialPatterns { get; set; }
    }

    public partial class NIST_Cert_Pattern
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public NIST_SerialType SerialType;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Pattern;
    }
}
