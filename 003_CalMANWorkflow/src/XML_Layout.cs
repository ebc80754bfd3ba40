using System.Collections.Generic;
using System.Xml.Serialization;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    public class XML_LayoutCategory : IWorklfowComponent_XML
    {
        [XmlAttribute]
        public string Title { get; set; }
        public List<ChildWindowSavedProperty> Properties { get; set; }
        public HelpContent_ElementBase_XML Help { get; set; }
        public List<XML_Layout> Layouts = new List<XML_Layout>();

        public XML_LayoutCategory()
        {
            Properties = new List<ChildWindowSavedProperty>();
        }
    }

    /// <summary>
    /// A saved layout (.clfx) or a report's pages: its colour space options and its data
    /// histories.
    /// </summary>
    public class XML_Layout : IWorklfowComponent_XML
    {
        [XmlAttribute]
        public string Title { get; set; }
        [XmlAttribute]
        public XML_LayoutType Type;
        [XmlAttribute]
        public bool OverrideLocalGamut;
        public List<ChildWindowSavedProperty> Properties { get; set; }
        public HelpContent_ElementBase_XML Help { get; set; }
        public XML_Options_Data LayoutColorspaceOptions;
        public List<XML_DataHistory> History = new List<XML_DataHistory>();

        public XML_Layout()
        {
            Properties = new List<ChildWindowSavedProperty>();
        }

        /// <summary>
        /// The layout's title, or when it has none the first titled history's.
        /// </summary>
        public string GetBestTitle()
        {
            if (!string.IsNullOrWhiteSpace(Title))
            {
                return Title;
            }
            if (History != null)
            {
                foreach (XML_DataHistory h in History)
                {
                    if (h != null && !string.IsNullOrWhiteSpace(h.Title))
                    {
                        return h.Title;
                    }
                }
            }
            return "";
        }
    }

    /// <summary>
    /// One data history tab or report page: its panels and, in a save with data, its context.
    /// </summary>
    public class XML_DataHistory : IWorklfowComponent_XML
    {
        [XmlAttribute]
        public string Title { get; set; }
        [XmlAttribute]
        public XML_DataHistoryType Type;
        public List<ChildWindowSavedProperty> Properties { get; set; }
        public HelpContent_ElementBase_XML Help { get; set; }
        public List<ChildWindowSaved> LayoutItems = new List<ChildWindowSaved>();
        public XML_ContextData saveData;

        public XML_DataHistory()
        {
            Properties = new List<ChildWindowSavedProperty>();
        }
    }
}
