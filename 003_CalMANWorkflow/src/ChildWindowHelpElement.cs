/*
 * Help content for one child window that also carries a chart subtype; the parameterless form
 * builds empty string content with NOSUBTYPE.
 */
using System;

using System.Xml.Serialization;

namespace CalMAN_Workflow
{
    public class ChildWindowHelpElement : HelpContentBase
    {
        public ChartSubType SubType { get; private set; }
        public ChildWindowHelpElement(ChildWindowHelpElement_XML xmlData) : base(xmlData) 
        {
            this.SubType = xmlData.SubType;
        }
        /// <summary>
        /// An empty string makes the base constructor skip RTF conversion, so RTF_File stays an
        /// empty array.
        /// </summary>
        public ChildWindowHelpElement() : base(new HelpContent_ElementBase_XML() { ContentType = HelpContentType.String, StringContent = "" }) 
        {
            this.SubType = ChartSubType.NOSUBTYPE;
        }
    }
}
