namespace Cal.CalIO
{
  using System;
  using System.Xml.Serialization;
  using CalAppPlatform;
  using CalBinding;

  /// <summary>
  /// Describes a type of source communication denied by the source.xml file.
  /// </summary>
  public class SourceDeviceSetup
  {
    /// <summary>
    /// For supporting the now deprecated XML attribute.
    /// </summary>
    [XmlIgnore]
    public bool Comm;

    /// <summary>
    /// Most settings are kept as the raw attribute text. A missing attribute leaves its property
    /// null.
    /// </summary>
    [XmlAttribute]
    public String Addressable { get; set; }

    [XmlAttribute]
    public String Address { get; set; }

    [XmlAttribute]
    public String Delay { get; set; }

    /// <summary>
    /// Bits and QueryBits are public fields, not properties; XmlSerializer reads and writes them
    /// the same way.
    /// </summary>
    [XmlAttribute]
    public int Bits;

    [XmlAttribute]
    public bool QueryBits;

    [XmlAttribute]
    public String DVD { get; set; }

    [XmlAttribute]
    public String IR { get; set; }

    [XmlAttribute]
    public String Exe { get; set; }

    /// <summary>
    /// Carries Comm to and from the "Com" attribute as text. It writes "True" or "False". On
    /// reading, text that Boolean.TryParse rejects sets Comm to false.
    /// </summary>
    [XmlAttribute("Com")]
    public String ComSerializer
    {
      get
      {
        return this.Comm.ToString();
      }
      set
      {
        Boolean.TryParse(value, out this.Comm);
      }
    }

    [XmlAttribute]
    public String Socket { get; set; }

    [XmlAttribute]
    public String Resync { get; set; }

    [XmlAttribute]
    public String Port { get; set; }

    [XmlAttribute]
    public String Repeat { get; set; }

    [XmlAttribute]
    public String Format { get; set; }

    [XmlAttribute]
    public bool SupportsCalmanDiscovery { get; set; }

    /// <summary>
    /// Wait for connect before continuing.
    /// </summary>
    [XmlAttribute]
    public bool WaitConnect { get; set; }

    /// <summary>
    /// False if source needs to respect working resolution for testing.
    /// </summary>
    [XmlAttribute]
    public bool RespectsFullscreen { get; set; }

    [XmlAttribute]
    public String Range;

    /// <summary>
    /// Constructor
    /// </summary>
    public SourceDeviceSetup()
    {
    }
  }
}
