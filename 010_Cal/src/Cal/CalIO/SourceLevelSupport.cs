namespace Cal.CalIO
{
  using System;
  using System.Collections;
  using System.Xml.Serialization;
  using CalAppPlatform;

  /// <summary>
  /// Contains an actual pattern support table for a window or field in either color or white.
  /// </summary>
  public class SourceLevelSupport : IComparable<SourceLevelSupport>
  {
    public int BitDepth;

    /// <summary>
    /// Encoded bit map that is populated from the source.xml data, if a source has a pattern in its declared native bit resolution or a lower one.
    /// </summary>
    [XmlAttribute("Value")]
    public string MaskAsString
    {
      get
      {
        return Utility.BitArrayToString(this.currentMask);
      }
      set
      {
        // An empty or missing attribute gives a cleared 256-bit mask rather than null.
        if (string.IsNullOrEmpty(value))
        {
          currentMask = new BitArray(256, false);
        }
        else
        {
          currentMask = Utility.StringToBitArray(value);
        }
      }
    }

    /// <summary>
    /// CurrentMask as a bit array.
    /// </summary>
    [XmlIgnore]
    public BitArray PatternMask
    {
      get
      {
        // Hands out a clone, so changes made by callers never reach this object's mask.
        if (currentMask != null)
        {
          return (BitArray)currentMask.Clone();
        }

        return new BitArray(256, false);
      }

      set
      {
        // Only a 256-bit array is accepted. Any other length, or null, clears the mask instead.
        if ((value != null) && (value.Length == 256))
        {
          currentMask = (BitArray)value.Clone();
        }
        else
        {
          currentMask = new BitArray(256, false);
        }
      }
    }

    /// <summary>
    /// Comparison between levelsupport objects.
    /// </summary>
    /// <param name="compareObj">Object to compare against.</param>
    /// <returns>Zero if the objects are equal.</returns>
    public Int32 CompareTo(SourceLevelSupport compareObj)
    {
      if (compareObj == null)
      {
        return -1;
      }

      if (compareObj.currentMask == null)
      {
        return -1;
      }

      if (currentMask == null)
      {
        return 1;
      }

      int returnValue = 0;

      // Masks of different length differ by their length difference before any bit is looked at.
      returnValue = currentMask.Length - compareObj.currentMask.Length;
      if (returnValue != 0)
      {
        return returnValue;
      }

      // The first differing index decides. If this side has the bit set, the result is i + 2,
      // otherwise -(i + 2). For example, a first difference at index 3 with this bit set gives 5.
      // The offset keeps every result clear of the ±1 used for a missing mask.
      for (int i = 0; i < currentMask.Length; i++)
      {
        if (currentMask[i] != compareObj.currentMask[i])
        {
          if (currentMask[i])
          {
            return i + 2;
          }

          return 0 - (1 + i + 1);
        }
      }

      return 0;
    }

    /// <summary>
    /// Creates a deep copy of the object.
    /// </summary>
    /// <returns>Deep copy of the levels support object.</returns>
    public SourceLevelSupport Copy()
    {
      SourceLevelSupport ret = new SourceLevelSupport();
      ret.BitDepth = this.BitDepth;
      // Going through the string form gives the copy its own BitArray.
      ret.MaskAsString = this.MaskAsString;

      return ret;
    }

    #region Overload operators
    /// <summary>
    /// == override
    /// </summary>
    /// <param name="lhObj">Left hand SourceLevelSupport</param>
    /// <param name="rhObj">Right hand SourceLevelSupport</param>
    /// <returns>true if objects are equal</returns>
    public static Boolean operator ==(SourceLevelSupport lhObj, SourceLevelSupport rhObj)
    {
      if (Object.ReferenceEquals(lhObj, null)) return Object.ReferenceEquals(rhObj, null);
      if (Object.ReferenceEquals(rhObj, null)) return Object.ReferenceEquals(lhObj, null);
      return Utility.CompareBitArrays(lhObj.currentMask, rhObj.currentMask);
    }

    /// <summary>
    /// != override
    /// </summary>
    /// <param name="lhObj">Left hand SourceLevelSupport</param>
    /// <param name="rhObj">Right hand SourceLevelSupport</param>
    /// <returns>false if objects are not equal</returns>
    public static Boolean operator !=(SourceLevelSupport lhObj, SourceLevelSupport rhObj)
    {
      return !(lhObj == rhObj);
    }

    public override int GetHashCode()
    {
      if (currentMask != null)
      {
        int hash = 17;
        for (int i = 0; i < currentMask.Length; i++)
        {
          if (currentMask[i])
          {
            hash = unchecked(hash * 31 + i);
          }
        }

        return hash;
      }
      else
      {
        return 0;
      }
    }
    public override bool Equals(object obj)
    {
      // Exact type test, so an instance of a subclass never equals a SourceLevelSupport.
      if (obj == null || typeof(SourceLevelSupport) != obj.GetType())
      {
        return false;
      }

      return this == (SourceLevelSupport)obj;
    }
    #endregion




    /// <summary>
    /// Active pattern levels currently supported.
    /// </summary>
    private BitArray currentMask = new BitArray(256, false);

    /// <summary>
    /// For the test levels theres a minimum pattern that is always required
    /// </summary>
    /// <param name="sourceToCheck">Source data struct to that contains all of the sources supported levels.</param>
    public static void VerifyMinimumSupport(SourceLevelSupport sourceToCheck)
    {
      // A table with no levels at all gets 100% white switched on, so testing always has at least
      // one pattern. The bit index depends on whether BitDepth is 8.
      bool is8bit = sourceToCheck.BitDepth == 8;
      if (ExtensionMethods.CountActiveBits(sourceToCheck.currentMask) == 0)
      {
        // Only 100% white is required for testing a source
        sourceToCheck.currentMask[Utility.GetBitFromPercent(100, is8bit, true)] = true;
      }
    }
  }
}
