using System.Linq;
using System.Xml.Serialization;

namespace CalMAN_Workflow
{
    /// <summary>
    /// A panel type's help as read from the application's help file: one element per chart sub
    /// type.
    /// </summary>
    public class ChildWindowHelpContent_XML
    {
        [XmlAttribute]
        public ChildWindowTypes ItemType;

        [XmlElement("Element")]
        public ChildWindowHelpElement_XML[] Elements = new ChildWindowHelpElement_XML[0];
    }

    public class ChildWindowHelpElement_XML : HelpContent_ElementBase_XML
    {
        [XmlAttribute]
        public ChartSubType SubType = ChartSubType.NOSUBTYPE;
    }

    /// <summary>
    /// The help a panel shows for its current sub type.
    /// </summary>
    public class ChildWindowHelpContent : HelpContentBase, IHelpContent
    {
        public ChildWindowHelpContent(HelpContent_ElementBase_XML xmlData) : base(xmlData) { }

        /// <summary>
        /// The element for the sub type, else the one without a sub type, else empty help.
        /// </summary>
        public static ChildWindowHelpContent GetChildHelp(ChildWindowHelpContent_XML help, ChartSubType subType)
        {
            ChildWindowHelpElement_XML[] elements = help.Elements ?? new ChildWindowHelpElement_XML[0];
            HelpContent_ElementBase_XML element = elements.FirstOrDefault(e => e.SubType == subType)
                ?? elements.FirstOrDefault(e => e.SubType == ChartSubType.NOSUBTYPE)
                ?? new HelpContent_ElementBase_XML() { ContentType = HelpContentType.String, StringContent = "" };
            return new ChildWindowHelpContent(element);
        }
    }
}
