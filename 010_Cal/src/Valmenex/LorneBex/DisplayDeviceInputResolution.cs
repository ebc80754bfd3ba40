using System;
using System.Xml.Serialization;

namespace Valmenex.LorneBex
{
  /// <summary>
  ///   Layer 3 The Source Type.
  /// </summary>
  public class DisplayDeviceInputResolution {
    /// <summary>
    ///   Gets or sets the key.
    /// </summary>
    [XmlAttribute]
    public string Key {
      // Plain backing-field accessors; the XmlAttribute name must keep matching the file.
      get {
        return this.keyField;
      }
      set {
        this.keyField = value;
      }
    }

    /// <summary>
    ///   Gets or sets the white point.
    /// </summary>
    [XmlAttribute]
    public string WhitePoint {
      get {
        return this.whitePointField;
      }
      set {
        this.whitePointField = value;
      }
    }

    /// <summary>
    ///   Gets or sets the display string.
    /// </summary>
    [XmlAttribute]
    public string DisplayString {
      get {
        return this.displayStringField;
      }
      set {
        this.displayStringField = value;
      }
    }

    /// <summary>
    /// Stays null when the attribute is missing from the Resolution element.
    /// </summary>
    private string keyField;

    /// <summary>
    /// Kept as raw text; nothing here parses or validates the white point.
    /// </summary>
    private string whitePointField;

    /// <summary>
    /// Text shown to the user for this resolution; null when the attribute is omitted.
    /// </summary>
    private string displayStringField;

  }
}
