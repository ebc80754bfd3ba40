using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// A saved workflow (.cwfx, and with data .cdfx): its versions, images, global options,
    /// report sources and categories of layouts.
    /// </summary>
    public class XML_Workflow : IWorklfowComponent_XML
    {
        [XmlAttribute]
        public string Title { get; set; }
        [XmlAttribute]
        public string GUID;
        [XmlAttribute]
        public string UIVersion;
        [XmlAttribute]
        public string IOVersion;
        [XmlAttribute]
        public string DLLVersion;
        [XmlAttribute]
        public string WorkflowVersion;
        [XmlAttribute]
        public bool IsCustom;
        [XmlAttribute]
        public bool IsDesignModeCustom;
        [XmlAttribute]
        public double OriginalWindowWidth;
        [XmlAttribute]
        public double OriginalWindowHeight;
        [XmlAttribute]
        public DateTime SaveTime;

        public string Description;
        public List<ChildWindowSavedProperty> Properties { get; set; }
        public HelpContent_ElementBase_XML Help { get; set; }
        public XML_WorkflowImage[] WorkflowImages;
        public XML_Options_Data GlobalOptions;
        public XML_ReportSourceManager ReportSources;
        public XML_UserFields[] userfields;
        public List<XML_LayoutCategory> LayoutCategories = new List<XML_LayoutCategory>();

        public XML_Workflow()
        {
            Properties = new List<ChildWindowSavedProperty>();
        }
    }

    /// <summary>
    /// Reads only what the licence check needs from a workflow file.
    /// </summary>
    [XmlRoot("XML_Workflow")]
    public class XML_Workflow_AbrLicensing
    {
        [XmlAttribute]
        public string Title;
        [XmlAttribute]
        public string GUID;
        [XmlAttribute]
        public bool IsDesignModeCustom;
    }

    /// <summary>
    /// A saved report workflow (.crfx, and a single report page .cpfx): the workflow fields and
    /// one layout of report pages.
    /// </summary>
    public class XML_ReportWorkflow : IWorklfowComponent_XML
    {
        [XmlAttribute]
        public string Title { get; set; }
        [XmlAttribute]
        public string GUID;
        [XmlAttribute]
        public string UIVersion;
        [XmlAttribute]
        public string IOVersion;
        [XmlAttribute]
        public string DLLVersion;
        [XmlIgnore]
        public Version WorkflowVersion;
        [XmlAttribute("WorkflowVersion")]
        public string WorkflowVersionText
        {
            get { return WorkflowVersion == null ? null : WorkflowVersion.ToString(); }
            set { WorkflowVersion = string.IsNullOrEmpty(value) ? null : new Version(value); }
        }
        [XmlAttribute]
        public bool IsCustom;
        [XmlAttribute]
        public bool IsDesignModeCustom;
        [XmlAttribute]
        public double OriginalWindowWidth;
        [XmlAttribute]
        public double OriginalWindowHeight;
        [XmlAttribute]
        public DateTime SaveTime;

        public string Description;
        public List<ChildWindowSavedProperty> Properties { get; set; }
        public HelpContent_ElementBase_XML Help { get; set; }
        public XML_WorkflowImage[] WorkflowImages;
        public XML_Options_Data GlobalOptions;
        public XML_UserFields[] userfields;
        public XML_Layout ReportPages;

        public XML_ReportWorkflow()
        {
            Properties = new List<ChildWindowSavedProperty>();
        }
    }
}
