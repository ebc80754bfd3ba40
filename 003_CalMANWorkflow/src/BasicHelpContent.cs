/*
 * Concrete help content with no behaviour of its own; all loading comes from HelpContentBase's
 * constructor.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace CalMAN_Workflow
{
    public class BasicHelpContent : HelpContentBase, IHelpContent, INotifyPropertyChanged
    {
        public BasicHelpContent(HelpContent_ElementBase_XML xmlData) : base(xmlData) { }

    }
}
