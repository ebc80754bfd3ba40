using System.Xml.Serialization;

namespace Cal.CalIO
{
    /// <summary>
    /// One named value, as text.
    /// </summary>
    public class XML_Property
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string Value { get; set; }
    }
}
