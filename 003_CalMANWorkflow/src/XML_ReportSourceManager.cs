using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The saved report sources of a workflow: the calibration session, the report time, each
    /// source and the user fields.
    /// </summary>
    public class XML_ReportSourceManager
    {
        public Cal.CalDB.Calibration_XML CalibrationSessionData;
        [XmlAttribute]
        public DateTime ReportTime;
        public List<XML_ReportSource> ReportSources = new List<XML_ReportSource>();
        public XML_UserFields[] userfields;
    }

    /// <summary>
    /// One saved report source. Older files also carry company, calibrator and customer records.
    /// </summary>
    public class XML_ReportSource
    {
        public List<ChildWindowSavedProperty> Properties = new List<ChildWindowSavedProperty>();
        public XML_ContextData ReportData;
        public XML_CompanyInfo CompanyData;
        public XML_CalibratorInfo CalibratorData;
        public ReportCustomerInfo CustomerData;

        /// <summary>
        /// A new source holding only its title. It has no data source path, so it shows one
        /// context whatever the mode, and no report data, so its report context starts empty.
        /// </summary>
        public static XML_ReportSource GetDefaultSource(string title, DataSourceMode mode, CalAppContext appContext)
        {
            XML_ReportSource source = new XML_ReportSource();
            source.Properties.Add(new ChildWindowSavedProperty(TitleProperty.TitleProp_Key, title));
            return source;
        }
    }
}
