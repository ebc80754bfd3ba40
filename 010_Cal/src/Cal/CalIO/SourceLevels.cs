namespace Cal.CalIO
{
  using System;
  using System.Collections.ObjectModel;
  using System.Linq;
  using System.Xml.Serialization;
  using CalAppPlatform;

  /// <summary>
  /// Describes all the levels supported by the souce both internally for the source as well as externally for the user.
  /// </summary>
  public class SourceLevels : IComparable<SourceLevels>
  {
    /// <summary>
    /// Basic constructor for a SourceLevels object, just sets up some parameters for compareTo and ReadOnly pointers.
    /// </summary>
    public SourceLevels()
    {
      // Starts as an empty view to match the empty Saturations array, so readers never see null.
      SaturationsRO = new ReadOnlyCollection<SourceSaturationDescription>(new SourceSaturationDescription[0]);
    }

    /// <summary>
    /// For supporting the now deprecated XML XmlAttribute.
    /// </summary>
    [XmlIgnore]
    public NominalRanges RangeSupport;

    [XmlAttribute]
    public int Bits;

    /// <summary>
    /// Validated by the source at start up.
    /// </summary>
    public int BitDepth;

    /// <summary>
    /// Pattern support table for white windows, this isn't a < 8 bit table.
    /// </summary>
    [XmlElement("WhiteWindow")]
    public SourceLevelSupport WhiteWindowLevels = new SourceLevelSupport();

    /// <summary>
    ///  Pattern support table for white fields, this isn't a < 8 bit table.
    /// </summary>
    [XmlElement("WhiteField")]
    public SourceLevelSupport WhiteFieldLevels = new SourceLevelSupport();

    /// <summary>
    /// Pattern support table for color windows, this isn't a < 8 bit table.
    /// </summary>
    [XmlElement("ColorWindow")]
    public SourceLevelSupport ColorWindowLevels = new SourceLevelSupport();

    /// <summary>
    /// Pattern support table for color fields, this isn't a < 8 bit table.
    /// </summary>
    [XmlElement("ColorField")]
    public SourceLevelSupport ColorFieldLevels = new SourceLevelSupport();

    private SourceSaturationDescription[] _Saturations = new SourceSaturationDescription[0];
    /// <summary>
    /// An array of saturation points that the source supports.
    /// </summary>
    [XmlElement("Saturation")]
    public SourceSaturationDescription[] Saturations
    {
      get
      {
        return _Saturations;
      }
      set
      {
        // Keeps SaturationsRO as a read-only view over this same array. Null gives an empty view,
        // but Saturations itself stays null.
        _Saturations = value;
        if (_Saturations != null)
        {
          SaturationsRO = new ReadOnlyCollection<SourceSaturationDescription>(_Saturations);
        }
        else
        {
          SaturationsRO = new ReadOnlyCollection<SourceSaturationDescription>(new SourceSaturationDescription[0]);
        }
      }
    }

    [XmlIgnore]
    public ReadOnlyCollection<SourceSaturationDescription> SaturationsRO { get; set; }

    public bool IsCommandRGB { get; set; }

    /// <summary>
    /// Perform a deep compare of all source supported levels. All supported levels in levels1 are anded with those in levels2.
    /// The UI reflects these values back to the user.
    /// </summary>
    /// <param name="compareObj">Right hand levels object used for the compare.</param>
    /// <returns>Zero if the two objects are equal.</returns>
    public Int32 CompareTo(SourceLevels compareObj)
    {
      int returnValue;
      if (compareObj == null)
      {
        return -1;
      }

      // Tables are compared in a fixed order and the first nonzero result is returned, so its sign
      // and size come from SourceLevelSupport.CompareTo.
      returnValue = WhiteWindowLevels.CompareTo(compareObj.WhiteWindowLevels);

      if (returnValue != 0)
      {
        return returnValue;
      }

      returnValue = WhiteFieldLevels.CompareTo(compareObj.WhiteFieldLevels);
      if (returnValue != 0)
      {
        return returnValue;
      }

      returnValue = ColorWindowLevels.CompareTo(compareObj.ColorWindowLevels);
      if (returnValue != 0)
      {
        return returnValue;
      }

      returnValue = ColorFieldLevels.CompareTo(compareObj.ColorFieldLevels);
      if (returnValue != 0)
      {
        return returnValue;
      }

      // RangeSupport is an enum, so this compares the underlying values.
      returnValue = RangeSupport.CompareTo(compareObj.RangeSupport);
      if (returnValue != 0)
      {
        return returnValue;
      }

      // Saturation lists match only with the same length and the same Key at each position, so
      // order matters. Any difference gives -1 whichever object is on the left.
      if (this.Saturations.Length != compareObj.Saturations.Length)
      {
        return -1;
      }

      for (int i = 0; i < this.Saturations.Length; i++)
      {
        if (this.Saturations[i] != compareObj.Saturations[i])
        {
          return -1;
        }
      }

      return 0;
    }

    /// <summary>
    /// Creates a deep copy of the source levels.
    /// </summary>
    /// <returns>A new levels object with copied values as the target object.</returns>
    public SourceLevels Copy()
    {
      SourceLevels copy = new SourceLevels();
      copy.WhiteWindowLevels = this.WhiteWindowLevels.Copy();
      copy.WhiteFieldLevels = this.WhiteFieldLevels.Copy();
      copy.ColorWindowLevels = this.ColorWindowLevels.Copy();
      copy.ColorFieldLevels = this.ColorFieldLevels.Copy();
      copy.RangeSupport = this.RangeSupport;
      copy.BitDepth = this.BitDepth;
      copy.Bits = this.Bits;
      copy.IsCommandRGB = this.IsCommandRGB;
      if (this.Saturations != null)
      {
        // ToArray makes a new array, but the copy shares the description objects.
        copy.Saturations = Saturations.ToArray<SourceSaturationDescription>();
      }
      else
      {
        copy.Saturations = new SourceSaturationDescription[] { };
      }
      return copy;
    }

    #region Overload operators
    /// <summary>
    /// == override
    /// </summary>
    /// <param name="lhObj">Left hand SourceLevels</param>
    /// <param name="rhObj">Right hand SourceLevels</param>
    /// <returns>true if objects are equal</returns>
    public static Boolean operator ==(SourceLevels lhObj, SourceLevels rhObj)
    {
      // Null equals only null. Otherwise equality means CompareTo returns zero.
      if (Object.ReferenceEquals(lhObj, null)) return Object.ReferenceEquals(rhObj, null);
      if (Object.ReferenceEquals(rhObj, null)) return Object.ReferenceEquals(lhObj, null);
      return (lhObj.CompareTo(rhObj) == 0);
    }

    /// <summary>
    /// != override
    /// </summary>
    /// <param name="lhObj">Left hand SourceLevels</param>
    /// <param name="rhObj">Right hand SourceLevels</param>
    /// <returns>true if objects are not equal</returns>
    public static Boolean operator !=(SourceLevels lhObj, SourceLevels rhObj)
    {
      return (!(lhObj == rhObj));
    }

    /// <summary>
    /// Combines two level sets. It returns null when the bit depths differ; otherwise it returns a
    /// copy of levels1 whose masks keep only the levels supported by both.
    /// </summary>
    public static SourceLevels And(SourceLevels levels1, SourceLevels levels2)
    {
      if (levels1.BitDepth != levels2.BitDepth)
      {
        return null;
      }
      SourceLevels ret = levels1.Copy();

      // The result range follows levels2 except in three cases: levels2 Bit keeps levels1's range,
      // Both replaces only Bit, and PC replaces anything but Bit. For example, Video with PC gives
      // PC, and Bit with PC stays Bit.
      if (levels1.RangeSupport != levels2.RangeSupport)
      {
        switch (levels2.RangeSupport)
        {
          case NominalRanges.Bit:
            break;
          case NominalRanges.Video:
            ret.RangeSupport = NominalRanges.Video;
            break;
          case NominalRanges.Both:
            if (levels1.RangeSupport == NominalRanges.Bit)
            {
              ret.RangeSupport = NominalRanges.Both;
            }
            break;
          case NominalRanges.PC:
            if (levels1.RangeSupport != NominalRanges.Bit)
            {
              ret.RangeSupport = NominalRanges.PC;
            }
            break;
          default:
            break;
        }
      }
      // PatternMask returns a clone, so BitArray.And changes only that clone, and the result is
      // stored back through MaskAsString. Both masks must have the same length, or And throws.
      ret.WhiteWindowLevels.MaskAsString = Utility.BitArrayToString(ret.WhiteWindowLevels.PatternMask.And(levels2.WhiteWindowLevels.PatternMask));
      ret.WhiteFieldLevels.MaskAsString = Utility.BitArrayToString(ret.WhiteFieldLevels.PatternMask.And(levels2.WhiteFieldLevels.PatternMask));
      ret.ColorWindowLevels.MaskAsString = Utility.BitArrayToString(ret.ColorWindowLevels.PatternMask.And(levels2.ColorWindowLevels.PatternMask));
      ret.ColorFieldLevels.MaskAsString = Utility.BitArrayToString(ret.ColorFieldLevels.PatternMask.And(levels2.ColorFieldLevels.PatternMask));

      return ret;
    }
    public override bool Equals(object obj)
    {
      if (obj == null)
      {
        return false;
      }

      // Exact type test, so an instance of a subclass never equals a SourceLevels.
      if (obj.GetType() != typeof(SourceLevels))
      {
        return false;
      }

      SourceLevels compareObj = (SourceLevels)obj;

      return (this.CompareTo((SourceLevels)obj) == 0);
    }

    public override int GetHashCode()
    { 
      // Get hash code for the range, which equal objects always share.
      return RangeSupport.GetHashCode();
    }
    #endregion
  }
}
