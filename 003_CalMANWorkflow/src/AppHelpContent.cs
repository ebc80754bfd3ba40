/*
 * XML-serialized root "Help" element holding an array of per-child-window help entries, empty by
 * default.
 */
using System.Xml.Serialization;


namespace CalMAN_Workflow
{
    [XmlRoot("Help")]
    public class AppHelpContent 
    {
        [XmlArray]
        [XmlArrayItem("ChildWindow")]
        public ChildWindowHelpContent_XML[] ChildWindowsHelp = new ChildWindowHelpContent_XML[0];

        
    }
    
}
