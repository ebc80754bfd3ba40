using System.Xml.Serialization;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Saved help of a workflow element: a plain string, an RTF file path or embedded Base64 RTF.
    /// </summary>
    public class HelpContent_ElementBase_XML
    {
        [XmlAttribute]
        public HelpContentType ContentType;

        [XmlElement]
        public string StringContent;

        [XmlAttribute]
        public string RTF_FilePath;

        [XmlElement]
        public string RTF_Data;
    }
}
