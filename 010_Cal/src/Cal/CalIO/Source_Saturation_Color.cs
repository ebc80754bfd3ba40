namespace Cal.CalIO
{
  using System;
  using System.Collections.Generic;
  using System.Xml.Serialization;
  using CalAppPlatform;
  using CalBinding;

  /// <summary>
  /// Colorspace management used to generate a saturation ramp between K and full color.
  /// </summary>
  public class Source_Saturation_Color
  {

    /// <summary>
    /// Written to and read from the XML through Color_XML as the enum name.
    /// </summary>
    [XmlIgnore]
    public GamutColor Color { get; set; }
    /// <summary>
    /// Color specified for this class
    /// </summary>
    [XmlAttribute("Color")]
    public String Color_XML
    {
      get
      {
        return this.Color.ToString();
      }
      set
      {
        GamutColor newColor;
        // Text that does not parse leaves Color unchanged rather than failing the load.
        if (Utility.EnumTryParse(value, out newColor))
        {
          Color = newColor;
        }
      }
    }

    /// <summary>
    /// Saturation level in XYB
    /// </summary>
    [XmlElement("Point")]
    public List<SourceSaturationPoint> Points { get; set; }
    /// <summary>
    /// Generates a list of points for just 100% saturation for use in the old 100% only mode of the controller.
    /// </summary>
    /// <param name="color">Single colorspace</param>
    /// <returns>A source_saturation_color that only contains 100% saturation data.</returns>
    public static Source_Saturation_Color GetFullSaturationOnly(GamutColor color)
    {
      // Builds a color with a single point. The RGB values come from Utility.GetRGB_Percent as
      // integers and are stored in the double properties.
      Source_Saturation_Color ret = new Source_Saturation_Color();
      ret.Color = color;
      int red, green, blue;
      Utility.GetRGB_Percent(color, out red, out green, out blue);
      ret.Points = new List<SourceSaturationPoint>() { 
                new SourceSaturationPoint() { 
                    SaturationPercentLabel = 1.0, //Generator label
                    Red = red,
                    Green = green, 
                    Blue = blue 
                } 
            };

      return ret;
    }
    public Source_Saturation_Color()
    { }
  }

  /// <summary>
  /// Saturation data, Represents a specific bit location with a named level
  /// </summary>
  public class SourceSaturationPoint
  {
    /// <summary>
    /// Percent label used for file generation
    /// </summary>
    [XmlAttribute]
    public double SaturationPercentLabel { get; set; }
    //The following attributes are in percentage
    /// <summary>
    /// encoded red percentage value
    /// </summary>
    [XmlAttribute]
    public double Red { get; set; }
    /// <summary>
    /// encoded green percentage value
    /// </summary>
    [XmlAttribute]
    public double Green { get; set; }
    /// <summary>
    /// encoded blue percentage value
    /// </summary>
    [XmlAttribute]
    public double Blue { get; set; }
  }

  /// <summary>
  /// Same shape as SourceSaturationPoint, but with whole-number channels from 0 to 65535 instead of
  /// percentages.
  /// </summary>
  public class SourceSaturationBitPoint
  {
    /// <summary>
    /// Percent label used for file generation
    /// </summary>
    [XmlAttribute]
    public double SaturationPercentLabel { get; set; }

    /// <summary>
    /// 16 bit red value. For supporting saturation output at 16 bit for sources with lower native bit depth support
    /// </summary>
    [XmlAttribute]
    public ushort Red { get; set; }
    /// <summary>
    /// 16 bit green value. For supporting saturation output at 16 bit for sources with lower native bit depth support
    /// </summary>
    [XmlAttribute]
    public ushort Green { get; set; }
    /// <summary>
    /// 16 bit blue value. For supporting saturation output at 16 bit for sources with lower native bit depth support
    /// </summary>
    [XmlAttribute]
    public ushort Blue { get; set; }

    /// <summary>
    /// Gets the 3d index for this 3d LUT 
    /// </summary>
    /// <returns></returns>
    public ulong GetColorspaceIndex()
    {
      return Colorspace.EncodeRGB_Index(Red, Green, Blue);
    }
  }
}
