using CalAppPlatform;
using System;
using System.Linq;
using System.Xml.Serialization;
using CalAppPlatform;

namespace Valmenex.LorneBex {
    /// <summary>
    /// Connection, query and feature flags for a device, read from the Setup element.
    /// </summary>
    public class DisplayDeviceSetup : CalAppPlatform.IDisplayDeviceSetup {
        /// <summary>
        /// The uniformity grid (columns, rows) a networked display measures on, when enabled.
        /// </summary>
        public bool EnableUniformityGrid { get; set; }
        public int GridX { get; set; }
        public int GridY { get; set; }

        /// <summary>
        /// Denote what type of RGB colorspace is output and how it can be managed.
        /// Required to handle "RGB Tracking" setting, as it needs to know how much of each channel is reflected in the RGB Gain Channels fed from the meter
        /// Composed of P3 D65, DCI, REC709 (by default)
        /// </summary>
        [XmlAttribute]
        public string RGB;

        /// <summary>
        /// Denote the Colorspace prefix used when attempting to call targeting profiles
        /// </summary>
        [XmlAttribute]
        public string Gamut;


        /// <summary>
        /// Denote how to measure the Luminance (and therefore take gamma readings).
        /// Modern Display types measured luminance on an independent luminance meter
        /// Peripheral device types measured luminance via the RGB whites DDC Index Query
        /// </summary>
        [XmlAttribute]
        public string Luminance;

        /// <summary>
        /// The Control's key to set the output to the Contrast DataPoint.
        /// </summary>
        [XmlAttribute]
        public string Contrast;

        /// <summary>
        /// The Control's key to set the output to 2%-3% luminance
        /// </summary>
        [XmlAttribute]
        public string Brightness;

        /// <summary>
        /// The Control's key to set the output to the color datapoint
        /// </summary>
        [XmlAttribute]
        public string Color;

        /// <summary>
        /// The Control's key to set the output to the tint datapoint
        /// </summary>
        [XmlAttribute]
        public string Tint;

        /// <summary>
        /// Should I query for Gamut related settings?
        /// </summary>
        [XmlIgnore]
        public bool QueryGamut;

        /// <summary>
        /// Booleans go through string properties; bool.TryParse accepts only "True"/"False" in any
        /// case, so any other text sets the flag false.
        /// </summary>
        [XmlAttribute("QueryGamut")]
        public string QueryGamut_XML { get { return QueryGamut.ToString(); } set { bool.TryParse(value, out QueryGamut); } }

        /// <summary>
        /// Should I query for Luminance related settings?
        /// </summary>
        [XmlIgnore]
        public bool QueryLuminance;

        [XmlAttribute("QueryLuminance")]
        public string QueryLuminance_XML { get { return QueryLuminance.ToString(); } set { bool.TryParse(value, out QueryLuminance); } }

        /// <summary>
        /// Should I query the device upon connect for it's datapoint structure?
        /// </summary>
        [XmlIgnore]
        public bool QueryDatapoints;

        [XmlAttribute("QueryDatapoints")]
        public string QueryDatapoints_XML { get { return QueryDatapoints.ToString(); } set { bool.TryParse(value, out QueryDatapoints); } }

        /// <summary>
        /// Should I query the device upon connect for it's cube datapoint structure?
        /// </summary>
        [XmlIgnore]
        public bool QueryCubeDatapoints;

        [XmlAttribute("QueryCubeDatapoints")]
        public string QueryCubeDatapoints_XML { get { return QueryCubeDatapoints.ToString(); } set { bool.TryParse(value, out QueryCubeDatapoints); } }

        /// <summary>
        /// Should I query for Gamut RGB settings?
        /// </summary>
        [XmlIgnore]
        public bool QueryRGB;

        [XmlAttribute("QueryRGB")]
        public string QueryRGB_XML { get { return QueryRGB.ToString(); } set { bool.TryParse(value, out QueryRGB); } }


        /// <summary>
        /// Does the device support addressable sources?
        /// </summary>
        [XmlIgnore]
        public bool Addressable;

        /// <summary>
        /// As with the other flags, an unparsable value resets Addressable to false.
        /// </summary>
        [XmlAttribute("Addressable")]
        public string AddressableXML
        { get { return Addressable.ToString(); } set { bool.TryParse(value, out Addressable); } }

        /// <summary>  
        /// Should the HSL feature be enabled?
        /// </summary>
        [XmlIgnore]
        public bool HSB;

        [XmlAttribute("HSB")]
        public string HSB_XML { get { return this.HSB.ToString(); } set { bool.TryParse(value, out this.HSB); } }

        /// <summary>
        /// Should the RGB CMS feature be enabled?
        /// </summary>
        [XmlIgnore]
        public bool RGB_CMS;

        [XmlAttribute("RGB_CMS")]
        public string RGB_CMS_XML { get { return RGB_CMS.ToString(); } set { bool.TryParse(value, out RGB_CMS); } }

        /// <summary>
        /// Any special notes about the device?  Like if it doesn't support addressability?
        /// or whether or not it's an IR device?
        /// </summary>
        [XmlAttribute]
        public string Notes { get; set; }

        /// <summary>
        /// Should the calbration query Capability for available settings, this automatically overrides the QueryDatapoints?
        /// </summary>
        [XmlIgnore]
        public bool QueryCapability;

        /// <summary>
        /// The flag itself is described as overriding QueryDatapoints; this setter only stores it.
        /// </summary>
        [XmlAttribute("QueryCapability")]
        public string QueryCapability_XML { get { return QueryCapability.ToString(); } set { bool.TryParse(value, out QueryCapability); } }

        #region IO DEVICE PROPERTIES
        /// <summary>
        /// Create of a Control with this value to use as default
        /// </summary>
        [XmlAttribute]
        public double StepSize = (100.0 / 1024);

        [XmlAttribute]
        public double StepNative = (100.0 / 1024);

        /// <summary>
        /// Is the device an IR Device
        /// </summary>
        [XmlIgnore]
        public bool IR;

        /// <summary>
        /// Is the device an IR Device
        /// </summary>
        [XmlAttribute("IR")]
        public string IR_XML { get { return IR.ToString(); } set { bool.TryParse(value, out IR); } }

        /// <summary>
        /// Is the device filename a Windows EXE?
        /// </summary>
        [XmlIgnore]
        public bool EXE;

        /// <summary>
        /// Is the device filename a Windows EXE?
        /// </summary>
        [XmlAttribute("EXE")]
        public string EXE_XML { get { return EXE.ToString(); } set { bool.TryParse(value, out EXE); } }

        /// <summary>
        /// Is this a COM port device?
        /// </summary>
        [XmlIgnore]
        public bool Com;

        /// <summary>  
        /// Is this a COM port device?
        /// </summary>
        [XmlAttribute("Com")]
        public string Com_XML { get { return Com.ToString(); } set { bool.TryParse(value, out Com); } }

        /// <summary>
        /// Does the Device use a socket to communicate?
        /// </summary>
        [XmlIgnore]
        public bool Socket;

        /// <summary>
        /// Does the Device use a socket to communicate?
        /// </summary>
        [XmlAttribute("Socket")]
        public string Socket_XML { get { return Socket.ToString(); } set { bool.TryParse(value, out Socket); } }

        /// <summary>
        /// The port to connect to.
        /// </summary>
        [XmlIgnore]
        public int Port;

        /// <summary>
        /// The port to connect to.
        /// </summary>
        [XmlAttribute("Port")]
        public string Port_XML { get { return Port.ToString(); } set { int.TryParse(value, out Port); } }

        /// <summary>
        /// Specify the communications address.
        /// Leave undefined/blank and the application will handle the addressing.
        /// </summary>
        [XmlAttribute]
        public string Address;

        /// <summary>
        /// When set to true in the XML Attributes, enables caching of spline_writes commands by one 'spline_writes'
        /// command for each of Red, Green, Blue
        /// </summary>
        [XmlIgnore]
        public bool CacheSplineWrites;

        /// <summary>
        /// Unlike the other flags, an unparsable value keeps the current setting instead of
        /// clearing it.
        /// </summary>
        [XmlAttribute("CacheSplineWrites")]
        public string CacheSplineWrites_XML
        {
            get { return CacheSplineWrites.ToString(); }
            set { bool result;
                if (bool.TryParse(value, out result)) { CacheSplineWrites = result; }
            }
        }

        /// <summary>
        /// Does the device support virtual LUT Input/Output?
        /// </summary>
        [XmlAttribute]
        public bool SupportsVirtualLUT
        { get { return _SupportsVirtualLUT; } set { _SupportsVirtualLUT = value; } }

        /// <summary>
        /// Defaults to false when the attribute is absent.
        /// </summary>
        private bool _SupportsVirtualLUT = false;


        [XmlAttribute]
        public bool HasICC
        { get { return _HasICC; } set { _HasICC = value; } }

        private bool _HasICC = false;

        /// <summary>
        /// Does the device support device target discovery?
        /// </summary>
        [XmlAttribute]
        public bool SupportsCalmanDiscovery { get; set; }

        [XmlAttribute]
        public string ResetMessage { get; set; }

        /// <summary>
        /// Denote the Background Processor to use when interpolating values and exporting for the purpose of 
        /// cross-manufacturer compatibility of interpolation techniques and/or targeting
        /// </summary>
        [XmlAttribute]
        public GrayscalePriorityInterpolationMethod GSInterpolation = GrayscalePriorityInterpolationMethod.Percentage;

        #endregion
    }
}
