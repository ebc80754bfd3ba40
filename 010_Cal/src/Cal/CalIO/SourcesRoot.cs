namespace Cal.CalIO
{
  using System;
  using System.Xml.Serialization;

  /// <summary>
  /// Main class for a source_devices.xml file, this class loads and verifies both the
  /// user interface data as well as the source data.
  /// </summary>
  //-----------------------------------------------------
  // This file is auto -generated
  //-----------------------------------------------------
  [XmlRoot(Namespace = "", IsNullable = false)]
  public class SourcesRoot
  {
    /// <summary>
    /// contains individual device description
    /// </summary>
    [XmlElement("Device")]
    public SourceDeviceInfo[] Device;

    /// <summary>
    /// contains the key of the parent document used as an integrity check
    /// </summary>
    [XmlAttribute]
    public String Key;

    /// <summary>
    /// contains a user friendly name for the source xml file
    /// </summary>
    [XmlAttribute]
    public String Name;

    /// <summary>
    /// contains a the version of the document format
    /// </summary>
    [XmlAttribute]
    public String Version;

    /// <summary>
    /// a list of all the named saturation points
    /// </summary>
    [XmlArray("CommandRGB_Saturations")]
    [XmlArrayItem("Saturation")]
    public SourceSaturationDescription[] Saturations = new SourceSaturationDescription[] { };


    /// <summary>
    /// a list of global window sizes
    /// </summary>
    [XmlArray("WindowSizes")]
    [XmlArrayItem("Size")]
    public SourceSize[] WindowSizes = new SourceSize[] { };
  }
}
