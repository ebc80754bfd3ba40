using System.Xml.Serialization;

namespace Cal.CalIO
{
    /// <summary>
    /// The saved state of the selected cube description.
    /// </summary>
    public class CurrentCubeDescription_XML
    {
        [XmlAttribute]
        public string Key { get; set; }
    }
}
