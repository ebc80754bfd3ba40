using System;
using System.Xml.Serialization;
using System.Linq;

namespace Cal.CalIO
{
    /// <summary>
    /// Serializable form of an AutoCalLog.
    /// </summary>
    [XmlRoot()]
    public class AutoCalLog_XML
    {
        #region Meter Profile Models

        /// <summary>
        /// Meter profile data saved together with the run.
        /// </summary>
        [XmlElement()]
        public MeterProfile_XML_Root MeterProfile;

        #endregion

        [XmlElement()]
        public DateTime StartTime;

        [XmlElement()]
        public DateTime EndTime;

        [XmlElement()]
        public int TotalReads;

        /// <summary>
        /// Reports the CalMAN version at the time that this log was generated.
        /// </summary>
        [XmlIgnore()]
        public Version CalMAN_Ver { get; set; }

        /// <summary>
        /// Serialization method to get the string version of CalMAN that the log was generated with.
        /// </summary>
        [XmlAttribute("CalMAN_Ver")]
        public string CalMAN_Ver_XML 
        {
            get
            {
                // Throws while serializing when CalMAN_Ver was never set.
                return CalMAN_Ver.ToString();
            }
            set
            {
                Version Ver;
                // Text that cannot be parsed is dropped without error and leaves CalMAN_Ver as it
                // was.
                if (Version.TryParse(value, out Ver))
                    this.CalMAN_Ver = Ver;
            }
        }

        /// <summary>
        /// The type of the Autocal command that this log is generate from.
        /// </summary>
        [XmlAttribute()]
        public string AutoCalCommandType { get; set; }


        /// <summary>
        /// The Samples that represent the Native color gamut for this display
        /// </summary>
        [XmlElement()]
        public XML_CalGamut NativeGamut { get; set; }

        /// <summary>
        /// The XYZ data that represents the lowest measure Y value during the command.
        /// </summary>
        [XmlElement()]
        public XML_XYZ NativeMinY { get; set; }

        /// <summary>
        /// The XYZ data that represents the highest measured Y value during the command.
        /// </summary>
        [XmlElement()]
        public XML_XYZ PeakMaxY { get; set; }


        /// <summary>
        /// The XYZ data that represents the measured native red primarity for this display.
        /// </summary>
        [XmlElement()]
        public XML_XYZ NativeRed { get; set; }

        /// <summary>
        /// The XYZ data that represents the measured native green primarity for this display.
        /// </summary>
        [XmlElement()]
        public XML_XYZ NativeGreen { get; set; }

        /// <summary>
        /// The XYZ data that represents the measured native blue primarity for this display.
        /// </summary>
        [XmlElement()]
        public XML_XYZ NativeBlue { get; set; }


        /// <summary>
        /// The XYZ data that represents the measured native cyan primarity for this display.
        /// </summary>
        [XmlElement()]
        public XML_XYZ NativeCyan { get; set; }

        /// <summary>
        /// The XYZ data that represents the measured native magenta primarity for this display.
        /// </summary>
        [XmlElement()]
        public XML_XYZ NativeMagenta { get; set; }

        /// <summary>
        /// The XYZ data that represents the measured native yellow primarity for this display.
        /// </summary>
        [XmlElement()]
        public XML_XYZ NativeYellow { get; set; }


        /// <summary>
        /// A collection of XYZ measurements that track the profile of the display across the spectrum.
        /// </summary>
        [XmlArray()]
        [XmlArrayItem("ProfilePoint")]
        public XML_DataSet_XYZData[] ProfileData { get; set; }

        /// <summary>
        /// XML Data for drift point deltas.
        /// </summary>
        [XmlArray()]
        [XmlArrayItem("DriftSet")]
        public FourColorReadSet[] DriftTracking { get; set; }

        /// <summary>
        /// The LUT state at the end of the scan.
        /// </summary>
        [XmlElement()]
        public GrayscaleLUT_XML GS_LUT { get; set; }

        /// <summary>
        /// CMS settings state at the end of the scan.
        /// </summary>
        [XmlElement()]
        public CMS_Controls_XML CMS_Settings { get; set; }

        /// <summary>
        /// Virtual LUT state at the end of the scan.
        /// </summary>
        [XmlElement()]
        public VirtualCubeLUT_XML VirtualLUT { get; set; }

        /// <summary>
        /// Hardware LUT state at he end of the scan.
        /// </summary>
        [XmlElement()]
        public CubeLUT_XML HardwareLUT { get; set; }

        /// <summary>
        /// DDC state at the end of the scan.
        /// </summary>
        [XmlElement()]
        public DDC_XML DDC_Controls { get; set; }

        /// <summary>
        /// Settings of options before sequence began.
        /// </summary>
        [XmlElement()]
        public XML_Options_Data ContextOptions = new XML_Options_Data();

        /// <summary>
        /// The HardwareDataSource before the sequence began.
        /// </summary>
        [XmlElement()]
        public XML_HardwareDataSource MeterDataSource = new XML_HardwareDataSource();

        /// <summary>
        /// The display hardware source before the sequence began.
        /// </summary>
        [XmlElement()]
        public XML_HardwareDataSource DisplayDataSource = new XML_HardwareDataSource();

        /// <summary>
        /// The source hardware before the sequence began.
        /// </summary>
        [XmlElement()]
        public XML_HardwareDataSource SourceDataSource = new XML_HardwareDataSource();


        /// <summary>
        /// Serializable state of each point that the autocal command successfully changed.
        /// </summary>
        [XmlArray()]
        [XmlArrayItem("Point")]
        public AutoCalLog_Point_XML[] CalibrationPoints = new AutoCalLog_Point_XML[0];

        /// <summary>
        /// Default constructor for XML serialization and usage.
        /// </summary>
        public AutoCalLog_XML()
        {
        }
    }
}
