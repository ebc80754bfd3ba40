using System;
using System.Linq;
using System.Xml.Serialization;
using CalAppPlatform;

namespace Valmenex.LorneBex
{
    /// <summary>
    /// The XML schema for the DeviceInfo (dev\displays.xml)
    /// XML attributes may have their naming schemes changed (IE Instead of Min, call it stepMin) but ensure the XmlAttribute naming ALWAYS matches
    /// the XML document to keep it consistent.
    /// ALWAYS be sure to update the INSTALLER after updating this schema.
    /// </summary>
    public class DisplayDeviceInfo : CalAppPlatform.IDisplayDeviceInfo
    {
        CalAppPlatform.IDisplayDeviceSetup CalAppPlatform.IDisplayDeviceInfo.Setup => Setup;
        CalAppPlatform.DisplayControl_XML[] CalAppPlatform.IDisplayDeviceInfo.Controls => Controls;

        /// <summary>
        /// Creates the device info with an empty CMS description.
        /// </summary>
        public DisplayDeviceInfo()
        {
            // The constructor always supplies a CMS element, so a freshly created device
            // serializes a CMS node even when the file never defined one.
            CMS = new CMS_Description();
        }

        /// <summary>
        /// The IO setup
        /// </summary>
        [XmlElement]
        public DisplayDeviceSetup Setup { get; set; }

        /// <summary>
        /// Serializes as a "CMS" child element holding the HSL and RGB descriptions.
        /// </summary>
        [XmlElement]
        public CMS_Description CMS { get; set; }

        /// <summary>
        /// Each input is written as a repeated "Input" element directly under the device, with no
        /// wrapping array element.
        /// </summary>
        [XmlElement("Input", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public DisplayDeviceInput[] Input
        { get { return inputField; } set { inputField = value; } }

        /// <summary>
        /// Left null when the XML has no Input elements, so callers cannot assume an empty array.
        /// </summary>
        private DisplayDeviceInput[] inputField;

        /// <summary>
        /// The key of the color model
        /// </summary>
        [XmlAttribute]
        public string Key { get; set; }

        /// <summary>
        /// The Display's manufacturer
        /// </summary>
        [XmlAttribute]
        public string Manufacture { get; set; }

        /// <summary>
        /// The model
        /// </summary>
        [XmlAttribute]
        public string Model { get; set; }

        /// <summary>
        /// The value
        /// </summary>
        [XmlAttribute]
        public int Value { get; set; }

        /// <summary>
        /// The key to the associated Display DLL
        /// </summary>
        [XmlAttribute]
        public string Dll { get; set; }

        /// <summary>
        /// The class type the source specifies
        /// </summary>
        [XmlAttribute]
        public string Type { get; set; }

        /// <summary>
        /// Access all the defined Datapoints from the XML definitions
        /// </summary>
        [XmlArray("Datapoints")]
        [XmlArrayItem("Datapoint")]
        public DatapointSetDescription[] DatapointsOriginal = new DatapointSetDescription[0];

        /// <summary>
        /// The datapoints that we have setup during runtime
        /// We have to create a clone of the original when starting a task to ensure our datapoints aren't being messed with.
        /// </summary>
        [XmlIgnore]
        public DatapointSetDescription[] ActiveDatapoints = new DatapointSetDescription[0];

        /// <summary>
        /// Do we need to simulate cube compression
        /// </summary>
        [XmlAttribute]
        public bool IsSimulated_Cube { get { return _IsSimulated_Cube; } set { _IsSimulated_Cube = value; } }

        /// <summary>
        /// Defaults to false, so a device without the attribute reads as not simulating cube
        /// compression.
        /// </summary>
        private bool _IsSimulated_Cube = false;

        /// <summary>
        /// The Associated Controls
        /// </summary>
        [XmlArray]
        [XmlArrayItem("Control")]
        public DisplayControl_XML[] Controls;

        /// <summary>
        /// The Cube Datapoints
        /// </summary>
        [XmlArray]
        [XmlArrayItem("Levels")]
        public DatapointSetDescription[] CubeDatapoints = new DatapointSetDescription[0];

        /// <summary>
        /// The Cube Datapoints set up during runtime
        /// </summary>
        [XmlIgnore]
        public DatapointSetDescription[] ActiveCubeDatapoints = new DatapointSetDescription[0];

        /// <summary>
        /// Key/value pairs written as repeated "CubeLut" items under a "CubeLuts" element; defaults
        /// to an empty array rather than null.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("CubeLut")]
        public XmlKeyValueNode[] CubeLuts = new XmlKeyValueNode[0];

        /// <summary>
        /// Describes the format of the Cube Import file.
        /// </summary>     
        [XmlArray]
        [XmlArrayItem("Format")]
        public CubeFileFormat[] Formats;

        /// <summary>
        /// The 1DLUT Information
        /// </summary>
        [XmlElement]
        public LUT1DFormats Formats1D;

		/// <summary>
		/// Setup the different memory spaces supported
		/// </summary>
		[XmlArray]
		[XmlArrayItem("Memory")]
		public MemorySetting[] Memories = new MemorySetting[0];

        /// <summary>
        /// Denote how to measure the Luminance (and therefore take gamma readings).
        /// Modern Display types measured luminance on an independent luminance meter
        /// Peripheral device types measured luminance via the RGB whites DDC Index Query
        /// </summary>        
        [XmlAttribute]
        public string LuminanceDDC
        { get { return _LuminanceDDC; } set { _LuminanceDDC = value; } }

        /// <summary>
        /// Used when the attribute is absent; XmlSerializer only overwrites it when the attribute
        /// is present in the file.
        /// </summary>
        private string _LuminanceDDC = "2_CONTRAST";
    }

    /// <summary>
    /// The root node for the app's settings file.
    /// </summary>
    [XmlRoot]
    public class DisplaysRoot
    {
        /// <summary>
        /// The available display devices and their supported models
        /// </summary>
        [XmlElement("Device", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public DisplayDeviceInfo[] Device { get; set; }

        /// <summary>
        /// Describes the format of the Cube Import file.
        /// </summary>     
        [XmlArray]
        [XmlArrayItem("Format")]
        public CubeFileFormat[] InputFormats;

        /// <summary>
        /// The key of the Resource Library
        /// </summary>
        [XmlAttribute]
        public string Key { get; set; }

        /// <summary>
        /// The name of the resource
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// The current version of the XML file
        /// </summary>
        [XmlAttribute]
        public string Version { get; set; }
    }
}
