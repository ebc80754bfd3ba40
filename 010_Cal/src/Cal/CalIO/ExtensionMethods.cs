/*
 * Provides extension helpers for doubles, data tables, bit arrays and integers. The double
 * comparisons share tolerances derived from the binary64 and binary32 significand widths.
 * AlmostEqual passes the default tolerance to AlmostEqualWithError, which sends values near zero
 * to the absolute check and all others to the relative check. GetNearestActiveBit turns a
 * percentage into a bit index through Utility, then uses GetActiveBitIndexesAsShorts to find the
 * closest set bit. ContainsActiveBit and CountActiveBits scan a mask directly.
 */
#region CalIO Namespace
namespace Cal.CalIO
{
  using System;
  using System.Collections;
  using System.Data;
  using System.Linq;
  using CalAppPlatform;

  /// <summary>
  /// Extension methods that the built in classes are missing that are required for development and verification
  /// </summary>
  public static class ExtensionMethods
  {
    #region Doubles

    /// <summary>
    /// 2^-53, about 1.11e-16, the unit of a double's 53-bit significand. These readonly fields can
    /// read the constants declared below because consts are compile-time values, not
    /// runtime-initialised statics.
    /// </summary>
    private static readonly double _doubleMachinePrecision = Math.Pow(BinaryBaseNumber, -DoublePrecision);
    /// <summary>
    /// 2^-24, about 5.96e-8, the matching unit for a single's 24-bit significand.
    /// </summary>
    private static readonly double _singleMachinePrecision = Math.Pow(BinaryBaseNumber, -SinglePrecision);
    /// <summary>
    /// Ten machine units, about 1.11e-15, used by AlmostEqual as its relative tolerance.
    /// </summary>
    private static readonly double _defaultDoubleRelativeAccuracy =
      _doubleMachinePrecision * 10;
    private static readonly Single _defaultSingleRelativeAccuracy =
      (float)(_singleMachinePrecision * 10);
    private const int BinaryBaseNumber = 2;
    private const int DoublePrecision = 53;
    private const int SinglePrecision = 24;

    /// <summary>
    /// Detects if the Double class is actual a value rather than +- infinity or double.NaN
    /// </summary>
    /// <param name="test">Variable to be tested.</param>
    /// <returns>True if test is in fact real.</returns>
    public static Boolean IsARealNumber(this Double test)
    {
      // True for any finite value, including zero and subnormals.
      return !(Double.IsNaN(test) || Double.IsInfinity(test));
    }
    #endregion

    #region DataTables
    /// <summary>
    /// Transfers all the data from one table to another but does not change the existing schema pointer or table data.
    /// </summary>
    /// <param name="target">DataTable to which the data is transferred to.</param>
    /// <param name="source">DataTable that supplies the data to be transfered.</param>
    /// <returns>True if the data was transered.</returns>
    public static Boolean TransferTableData(this DataTable target, DataTable source)
    {
      if (source == null)
      {
        return false;
      }

      if (target == null)
      {
        return false;
      }

      // Clear target collection and merge source collection
      target.Rows.Clear();
      // Rows are cleared first so the merge leaves only source rows; MissingSchemaAction.Add
      // appends any source columns the target lacks.
      target.Merge(source, true, MissingSchemaAction.Add);

      return true;
    }
    #endregion

    #region BitArrays
    /// <summary>
    /// Returns on the first set bit found while scanning from the highest index down; a null or
    /// all-clear array gives false.
    /// </summary>
    public static Boolean ContainsActiveBit(this BitArray testArray)
    {
      if (testArray != null)
      {
        for (int i = testArray.Length - 1; i >= 0; i--)
        {
          if (testArray[i])
          {
            return true;
          }
        }
        return false;
      }
      return false;
    }

    /// <summary>
    /// A null array yields 0 rather than an exception.
    /// </summary>
    public static int CountActiveBits(this BitArray testArray)
    {
      int returnCount = 0;
      if (testArray != null)
      {
        for (int i = testArray.Length - 1; i >= 0; i--)
        {
          if (testArray[i])
          {
            returnCount++;
          }
        }
      }
      return returnCount;
    }

    public static ushort GetNearestActiveBit(this BitArray testArray, double Percent, bool is8Bit, bool isVideo)
    {
      // Ties between two equally near set bits resolve to the higher index.
      return GetNearestActiveBit(testArray, Percent, is8Bit, isVideo, true);
    }

    public static ushort GetNearestActiveBit(this BitArray testArray, double percent, bool is8Bit, bool isVideo, bool equidistantGetsHigher)
    {
      ushort retVal = 0;
      // Target index for the percentage; when that exact bit is set, it is returned at once.
      ushort findBit = (ushort)Utility.GetBitFromPercent(percent, is8Bit, isVideo);
      if (testArray[findBit])
      {
        return findBit;
      }

      ushort? before = null;
      ushort? after = null;
      bool found = false;

      //Good rule of thumb to use the getactive methods whenever possible as they offer better performance
      if (testArray != null && testArray.Length < (int)ushort.MaxValue)
      {
        var returnVals = testArray.GetActiveBitIndexesAsShorts();
        // before keeps the last set index below the target seen so far and after takes the first
        // one above it; the loop stops once both exist.
        foreach (var value in returnVals)
        {
          if (value < findBit)
          {
            before = value;
          }

          if (value > findBit && after == null)
          {
            after = value;
          }

          if (before != null && after != null)
          {
            found = true;
            break;
          }
        }

        if (found)
        {
          // Example: target 10, before 8, after 12 gives differences 2 and 2, a tie settled by
          // equidistantGetsHigher; with before 9, the smaller difference picks 9.
          int differenceBefore = findBit - before.Value;
          int differenceAfter = after.Value - findBit;

          if (differenceBefore == differenceAfter)
          {
            if (equidistantGetsHigher)
            {
              retVal = after.Value;
            }
            else
            {
              retVal = before.Value;
            }
          }
          else if (differenceBefore < differenceAfter)
          {
            retVal = before.Value;
          }
          else
          {
            retVal = after.Value;
          }
        }
        else
        {
          // Reached when the loop found no set bit on one or both sides; when only one side has a
          // set bit, that side's index is returned.
          if (after == null && before == null)
          {
            throw new Exception("No commands could be found close to stimLevel :" + findBit);
          }

          if (before == null)
          {
            return after.Value;
          }

          return before.Value;
        }
      }

      // Stays 0 when the array length is not below ushort.MaxValue, since the search block is
      // skipped.
      return retVal;
    }

    #endregion

    #region Integers

    public static bool IsOdd(this Int32 number)
    {
      // Two's complement keeps the low bit set for negative odd numbers, so -3 is also reported
      // odd.
      return ((number & 1) == 1);
    }

    #endregion
    #region Doubles

    public static Boolean AlmostEqual(this Double a, Double b)
    {
      return AlmostEqualWithError(a, b, _defaultDoubleRelativeAccuracy);
    }

    /// <summary>
    /// True when the value lies in [min, max] widened by tolerance on each side.
    /// </summary>
    public static Boolean AlmostInRange(this Double value, Double min, Double max, Double tolerance)
    {
      // Example: value 1.05 with range [0, 1] and tolerance 0.1 passes, since max becomes 1.1.
      return value >= min - tolerance && value <= max + tolerance;
    }

    public static Boolean IsNumericType(this Type type)
    {
      return Utility.IsNumericType(type);
    }

    public static Boolean AlmostEqualWithError(this Double a, Double b, Double maximumError)
    {
      // Infinities compare exactly, so +inf matches only +inf; NaN never matches anything,
      // including itself.
      if (Double.IsInfinity(a) || Double.IsInfinity(b))
      {
        return a == b;
      }
      if (Double.IsNaN(a) || Double.IsNaN(b))
      {
        return false;
      }
      // Relative error collapses near zero, so a value smaller than 2^-53 in magnitude switches to
      // absolute error; for example, 0 and 1e-20 with tolerance 1e-15 count as equal.
      if (Math.Abs(a) < _doubleMachinePrecision || Math.Abs(b) < _doubleMachinePrecision)
      {
        return AlmostEqualWithAbsoluteError(a, b, maximumError);
      }
      return AlmostEqualWithRelativeError(a, b, maximumError);
    }

    public static Boolean AlmostEqualWithRelativeError(this Double a, Double b, Double maximumRelativeError)
    {
      if (Double.IsInfinity(a) || Double.IsInfinity(b))
      {
        return a == b;
      }
      if (Double.IsNaN(a) || Double.IsNaN(b))
      {
        return false;
      }
      // An exact zero on one side has no scale to relate to, so the tolerance acts as an absolute
      // bound.
      if ((a == 0 && Math.Abs(b) < maximumRelativeError) ||
          (b == 0 && Math.Abs(a) < maximumRelativeError))
      {
        return true;
      }
      Double difference = (a - b);

      // The allowed gap scales with the larger magnitude; for example, 100 and 100 plus 1e-13 with
      // the default 1.11e-15 tolerance give a bound of about 1.11e-13, so they match.
      Double maximumBinaryError = Math.Abs(maximumRelativeError) * Math.Max(Math.Abs(a), Math.Abs(b)); ;
      return Math.Abs(difference) < maximumBinaryError;
    }

    public static Boolean AlmostEqualWithAbsoluteError(this Double a, Double b, Double maximumAbsoluteError)
    {
      Double difference = (a - b);
      if (Double.IsInfinity(a) || Double.IsInfinity(b))
      {
        return a == b;
      }
      if (Double.IsNaN(a) || Double.IsNaN(b))
      {
        return false;
      }
      // Strict less-than, so a difference exactly equal to the tolerance fails.
      return Math.Abs(difference) < maximumAbsoluteError;
    }

    #endregion
  }
}
#endregion
