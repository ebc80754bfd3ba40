using System.Xml.Serialization;

namespace CalMAN_Workflow
{
    /// <summary>
    /// A saved workflow image. Built-in images save only their type; user images carry their
    /// PNG as Base64 (older files: hex).
    /// </summary>
    public class XML_WorkflowImage
    {
        [XmlAttribute]
        public string Name;
        [XmlAttribute]
        public string UniqueID;
        [XmlAttribute]
        public string ImageType;
        [XmlAttribute]
        public bool ImageIsResource;
        [XmlAttribute]
        public bool IsBase64;
        [XmlAttribute]
        public ImageCompressionScheme CompressionScheme;
        [XmlElement]
        public string HexEncodedBinary;
    }
}
