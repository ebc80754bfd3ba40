using System.Xml.Serialization;

namespace Cal.CalIO
{
    /// <summary>
    /// A saved context: its options (and what IContextInfo implementations add).
    /// </summary>
    public class XML_ContextData
    {
        [XmlElement]
        public XML_Options_Data ContextOptions { get; set; }
    }
}
