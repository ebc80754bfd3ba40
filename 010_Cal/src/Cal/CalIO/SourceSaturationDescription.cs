namespace Cal.CalIO
{
  using System;
  using System.Collections.Generic;
  using System.Xml.Serialization;
  using CalBinding;
  using CalAppPlatform;

  /// <summary>
  /// Contains data for a single colorspace definition. Multiple colorspaces are combined to form the full saturation description.
  /// </summary>
  public class SourceSaturationDescription
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public SourceSaturationDescription()
    { }

    /// <summary>
    /// Human readable name of the colorspace
    /// </summary>
    [XmlAttribute]
    public String Name { get; set; }
    /// <summary>
    /// Saturation level from min to max.
    /// </summary>
    [XmlAttribute]
    public double Level { get; set; }

    /// <summary>
    /// Key used for validation and user selection.
    /// </summary>
    [XmlAttribute]
    public int Key { get; set; }

    /// <summary>
    /// There are two input types, one for bit and one for percent input. All new sources should always use percent.
    /// </summary>
    [XmlAttribute]
    public SourceInputType InputType { get; set; }

    /// <summary>
    /// Each step on the saturation bar has a value called the StepSize
    /// </summary>
    [XmlAttribute]
    public double StepSize { get; set; }

    /// <summary>
    /// The primaries a gamut referenced saturation source is built on.
    /// </summary>
    [XmlAttribute]
    public GamutPrimaryTypes GamutPrimaries { get; set; }

    /// <summary>
    /// Only the first saturation step is used.
    /// </summary>
    [XmlAttribute]
    public bool SingleSatOnly { get; set; }

    /// <summary>
    /// Builds a new dictionary on every read, so changes to it never reach the color properties.
    /// Colors that are not set appear as null values.
    /// </summary>
    [XmlIgnore]
    public Dictionary<GamutColor, Source_Saturation_Color> ColorLookUp
    {
      get
      {
        return new Dictionary<GamutColor, Source_Saturation_Color>()
        {
          {GamutColor.Red, this.Red },
          {GamutColor.Green, this.Green},
          {GamutColor.Blue, this.Blue },
          {GamutColor.Cyan, this.Cyan},
          {GamutColor.Magenta, this.Magenta},
          {GamutColor.Yellow, this.Yellow}
        };
      }
    }
    /// <summary>
    /// Red colorspace
    /// </summary>
    [XmlElement]
    public Source_Saturation_Color Red { get; set; }
    /// <summary>
    /// Green colorspace
    /// </summary>
    [XmlElement]
    public Source_Saturation_Color Green { get; set; }
    /// <summary>
    /// Blue colorspace
    /// </summary>
    [XmlElement]
    public Source_Saturation_Color Blue { get; set; }
    /// <summary>
    /// Cyan colorspace
    /// </summary>
    [XmlElement]
    public Source_Saturation_Color Cyan { get; set; }
    /// <summary>
    /// Magenta colorspace
    /// </summary>
    [XmlElement]
    public Source_Saturation_Color Magenta { get; set; }
    /// <summary>
    /// Yellow colorspace
    /// </summary>
    [XmlElement]
    public Source_Saturation_Color Yellow { get; set; }

    /// <summary>
    /// Built in 100% support table for forcing full saturation for the controller.
    /// </summary>
    /// <returns>Returns a new satDesc</returns>
    public static SourceSaturationDescription[] Get100PercentOnly()
    {
      SourceSaturationDescription temp = new SourceSaturationDescription();
      temp.Name = "100% Only";
      // Equality and hashing use Key alone, so this entry equals any other description whose Key
      // is int.MaxValue.
      temp.Key = int.MaxValue;
      temp.StepSize = 1.0;
      temp.Red = Source_Saturation_Color.GetFullSaturationOnly(GamutColor.Red);
      temp.Green = Source_Saturation_Color.GetFullSaturationOnly(GamutColor.Green);
      temp.Blue = Source_Saturation_Color.GetFullSaturationOnly(GamutColor.Blue);
      temp.Cyan = Source_Saturation_Color.GetFullSaturationOnly(GamutColor.Cyan);
      temp.Magenta = Source_Saturation_Color.GetFullSaturationOnly(GamutColor.Magenta);
      temp.Yellow = Source_Saturation_Color.GetFullSaturationOnly(GamutColor.Yellow);
      // Every call builds a new one-element array with new color objects.
      return new SourceSaturationDescription[] { temp };
    }

    #region Overload operators
    /// <summary>
    /// == override
    /// </summary>
    /// <param name="lhObj">Left hand SourceSaturationDescription</param>
    /// <param name="rhObj">Right hand SourceSaturationDescription</param>
    /// <returns>true if objects are equal</returns>
    public static Boolean operator ==(SourceSaturationDescription lhObj, SourceSaturationDescription rhObj)
    {
      // Null equals only null.
      if (Object.ReferenceEquals(lhObj, null) || Object.ReferenceEquals(rhObj, null))
      {
        return Object.ReferenceEquals(lhObj, rhObj);
      }

      // Descriptions are equal when their Keys match. Name, level, step size and colors are
      // ignored.
      return (lhObj.Key == rhObj.Key);
    }

    /// <summary>
    /// != override
    /// </summary>
    /// <param name="lhObj">Left hand SourceSaturationDescription</param>
    /// <param name="rhObj">Right hand SourceSaturationDescription</param>
    /// <returns>true if objects are not equal</returns>
    public static Boolean operator !=(SourceSaturationDescription lhObj, SourceSaturationDescription rhObj)
    {
      return !(lhObj == rhObj);
    }

    public override int GetHashCode()
    {
      // Uses Key alone, to stay consistent with ==.
      return Key;
    }

    public override bool Equals(Object obj)
    {
      // Another type, or null, becomes null here and so never equals this instance.
      SourceSaturationDescription sat = obj as SourceSaturationDescription;
      return sat == this;
    }
    #endregion
  }
}
