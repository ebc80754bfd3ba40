using CalAppPlatform;
using System;
using System.Xml.Serialization;
using CalAppPlatform;

namespace Valmenex.LorneBex {
  /// <summary>
  /// One cube import file format with its header controls and bit depth.
  /// </summary>
  public class CubeFileFormat {
    /// <summary>
    ///   Dynamically hook up a control to the User Interface via a key defined in this XML
    /// </summary>
    [XmlElement("Control")]
    public DisplayControl_XML[] HeaderControls;
    [XmlAttribute]
    public int Format { get; set; }
    [XmlAttribute]
    public string Extension { get; set; }
    [XmlAttribute]
    public string FileSearchFilter { get; set; }
    [XmlAttribute]
    public string Name { get; set; }

    /// <summary>
    /// This format requires custom DataPoints for the cube space.
    /// </summary>
    [XmlAttribute]
    public string CubeDatapoints_Key { get; set; }

    /// <summary>
    /// Bit depth goes through a string property so that text which will not parse leaves the -1
    /// default as it is.
    /// </summary>
    [XmlAttribute("CubeBitDepth")]
    public string Bitdepth_XML { get { return CubeBitDepth.ToString(); } set { int result; if (int.TryParse(value, out result)) { CubeBitDepth = result; } } }

    /// <summary>
    /// -1 means no bit depth was given in the file.
    /// </summary>
    private int _CubeBitDepth = -1;
    public int CubeBitDepth { get { return _CubeBitDepth; } set { _CubeBitDepth = value; } }


    /// <summary>
    /// The grayscale interpolation method used with this format.
    /// </summary>
    [XmlAttribute]
    public GrayscalePriorityInterpolationMethod GSInterpolation = GrayscalePriorityInterpolationMethod.Percentage;

    public override string ToString()
    {
      // Unnamed formats fall back to the type name for display.
      if (String.IsNullOrWhiteSpace(Name))
      {
        return base.ToString();
      }
      else
      {
        return Name;
      }
    }


  }
}
