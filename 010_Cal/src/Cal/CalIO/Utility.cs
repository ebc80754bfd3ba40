using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using CalAppPlatform;

namespace Cal.CalIO
{
    /// <summary>
    /// Code value / percent conversions for 8 and 10 bit signals in data (0-255, 0-1023) or video
    /// (16-235, 64-940) range, pattern masks as bit arrays, and small collection helpers. The
    /// overloads that take a rounding type or a stimulus unit are in Options.cs beside those enums.
    /// </summary>
    public static partial class Utility
    {
        #region Bits and percent

        public static int GetMaxBit(bool is8Bit)
        {
            return is8Bit ? 255 : 1023;
        }

        private static void GetRange(bool is8Bit, bool isVideo, out int minValue, out double range)
        {
            if (isVideo)
            {
                minValue = is8Bit ? 16 : 64;
                range = is8Bit ? 219 : 876;
            }
            else
            {
                minValue = 0;
                range = is8Bit ? 255 : 1023;
            }
        }

        /// <summary>
        /// Code value of a stimulus percent, rounded half to even and clamped to the bit depth.
        /// </summary>
        public static int GetBitFromPercent(double percent, bool is8Bit, bool isVideo = false)
        {
            int bits = GetBitFromPercentAllowOutOfRange(percent, is8Bit, isVideo);
            return Math.Max(0, Math.Min(GetMaxBit(is8Bit), bits));
        }

        /// <summary>
        /// As above; roundPercent first rounds the percent to a whole percent.
        /// </summary>
        public static int GetBitFromPercent(double percent, bool is8Bit, bool isVideo, bool roundPercent)
        {
            return GetBitFromPercent(roundPercent ? Math.Round(percent, MidpointRounding.AwayFromZero) : percent, is8Bit, isVideo);
        }

        /// <summary>
        /// Code value of a stimulus percent, rounded half to even, not clamped (percents below 0 or
        /// above 100 give code values outside the range).
        /// </summary>
        public static int GetBitFromPercentAllowOutOfRange(double percent, bool is8Bit, bool isVideo)
        {
            GetRange(is8Bit, isVideo, out int minValue, out double range);
            return (int)Math.Round(percent / 100.0 * range, MidpointRounding.ToEven) + minValue;
        }

        /// <summary>
        /// Stimulus percent of a code value (the exact, unrounded value).
        /// </summary>
        public static double GetPercentActualFromBit(int bit, bool is8Bit, bool isVideo = false)
        {
            GetRange(is8Bit, isVideo, out int minValue, out double range);
            return (bit - minValue) / range * 100.0;
        }

        /// <summary>
        /// Stimulus percent of a code value rounded to one decimal, for display.
        /// </summary>
        public static double GetPercentRoundedFromBit(int bit, bool is8Bit, bool isVideo)
        {
            return Math.Round(GetPercentActualFromBit(bit, is8Bit, isVideo), 1, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// IRE of a code value; NTSC puts black at 7.5 IRE.
        /// </summary>
        public static double GetIREFromBit(int bit, bool is8Bit, bool isVideo, bool isNTSC)
        {
            double percent = GetPercentActualFromBit(bit, is8Bit, isVideo);
            double ire = isNTSC ? 7.5 + percent * 0.925 : percent;
            return Math.Round(ire, 1, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Percent position of a value between min (0%) and max (100%).
        /// </summary>
        public static double GetPercentActualFromRange(int value, double min, double max)
        {
            return (value - min) / (max - min) * 100.0;
        }

        /// <summary>
        /// 8 bit code value on the 10 bit scale (two bits left).
        /// </summary>
        public static ushort Shift_8Bit_To_10Bit(ushort bit)
        {
            return (ushort)(bit << 2);
        }

        /// <summary>
        /// The lowest point at or above value; the last point when none is.
        /// </summary>
        public static ushort GetClosestActivePointAbove(ushort[] points, ushort value)
        {
            foreach (ushort point in points.OrderBy(p => p))
            {
                if (point >= value)
                    return point;
            }
            return points[points.Length - 1];
        }

        /// <summary>
        /// Stimulus percents of a colour at full saturation: primaries and secondaries at 100/0,
        /// white (and reference white) at 100 on all channels.
        /// </summary>
        public static void GetRGB_Percent(GamutColor color, out int red, out int green, out int blue)
        {
            switch (color)
            {
                case GamutColor.Red:
                    red = 100; green = 0; blue = 0;
                    break;
                case GamutColor.Green:
                    red = 0; green = 100; blue = 0;
                    break;
                case GamutColor.Blue:
                    red = 0; green = 0; blue = 100;
                    break;
                case GamutColor.Cyan:
                    red = 0; green = 100; blue = 100;
                    break;
                case GamutColor.Magenta:
                    red = 100; green = 0; blue = 100;
                    break;
                case GamutColor.Yellow:
                    red = 100; green = 100; blue = 0;
                    break;
                default:
                    red = 100; green = 100; blue = 100;
                    break;
            }
        }

        #endregion

        #region Bit arrays (pattern masks)

        public static bool CompareBitArrays(BitArray first, BitArray second)
        {
            if (first == null || second == null)
                return first == second;
            if (first.Length != second.Length)
                return false;
            for (int i = 0; i < first.Length; i++)
            {
                if (first[i] != second[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// One character a bit, '1' set, '0' clear, index 0 first.
        /// </summary>
        public static string BitArrayToString(BitArray bits)
        {
            var chars = new char[bits.Length];
            for (int i = 0; i < bits.Length; i++)
                chars[i] = bits[i] ? '1' : '0';
            return new string(chars);
        }

        public static BitArray StringToBitArray(string value)
        {
            if (value == null)
                return new BitArray(0);
            var bits = new BitArray(value.Length);
            for (int i = 0; i < value.Length; i++)
                bits[i] = value[i] == '1';
            return bits;
        }

        /// <summary>
        /// A 1024-point (10 bit) mask on the 256-point (8 bit) scale: an 8 bit point is set when its
        /// 10 bit point (4 x) is set.
        /// </summary>
        public static BitArray Get_8Bit_Array(BitArray tenBitArray)
        {
            var bits = new BitArray(256);
            for (int i = 0; i < 256; i++)
            {
                int tenBit = i << 2;
                bits[i] = tenBit < tenBitArray.Length && tenBitArray[tenBit];
            }
            return bits;
        }

        #endregion

        #region Collections and reflection

        public static void ForEach<T>(IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items.ToList())
                action(item);
        }

        public static bool ArraysEqual<T>(T[] first, T[] second)
        {
            if (first == null || second == null)
                return first == second;
            return first.SequenceEqual(second);
        }

        public static bool EnumTryParse<T>(string value, out T result) where T : struct
        {
            return Enum.TryParse(value, true, out result) && Enum.IsDefined(typeof(T), result);
        }

        /// <summary>
        /// Reading order, as positions in the list, that alternates between the low and the high half
        /// of the list, each half shuffled, so consecutive patterns are far apart. The same seed gives
        /// the same order.
        /// </summary>
        public static List<int> RandomizeHiLow<T>(List<T> items, int seed)
        {
            var random = new Random(seed);
            var positions = Enumerable.Range(0, items.Count).ToList();
            var low = positions.Take(items.Count / 2).OrderBy(i => random.Next()).ToList();
            var high = positions.Skip(items.Count / 2).OrderBy(i => random.Next()).ToList();
            var result = new List<int>(items.Count);
            for (int i = 0; i < Math.Max(low.Count, high.Count); i++)
            {
                if (i < high.Count)
                    result.Add(high[i]);
                if (i < low.Count)
                    result.Add(low[i]);
            }
            return result;
        }

        public static List<int> RandomizeHiLow<T>(List<T> items)
        {
            return RandomizeHiLow(items, Environment.TickCount);
        }

        /// <summary>
        /// The property a member expression such as p => p.Y reads.
        /// </summary>
        public static PropertyInfo GetPropertyInfo<TSource, TProperty>(TSource source, Expression<Func<TSource, TProperty>> propertyLambda)
        {
            Expression body = propertyLambda.Body;
            if (body is UnaryExpression unary)
                body = unary.Operand;
            var member = body as MemberExpression;
            if (member == null || !(member.Member is PropertyInfo))
                throw new ArgumentException("Expression does not refer to a property: " + propertyLambda, nameof(propertyLambda));
            return (PropertyInfo)member.Member;
        }

        public static bool IsNumericType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
                return false;
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Invariant-culture text of a value ("" for null).
        /// </summary>
        public static string GetStringFromNative(object value, Type type)
        {
            if (value == null)
                return string.Empty;
            if (value is IFormattable formattable)
                return formattable.ToString(null, CultureInfo.InvariantCulture);
            return value.ToString();
        }

        /// <summary>
        /// Runs the query on a worker thread, waits for it and gives its text ("" for null).
        /// </summary>
        public static string BackgroundString<T>(Func<T> query)
        {
            T value = Task.Run(query).Result;
            return value == null ? string.Empty : value.ToString();
        }

        #endregion

        /// <summary>
        /// Writes the context's CGT readings into the MDFF: each patch line (name, R, G, B) gets
        /// the measured X, Y, Z. The target gamut's x, y of red, green, blue and white go to a
        /// temporary file for the colour library. False when a patch has no reading.
        /// </summary>
        public static bool MarshalMeasurementsToMDFF(string mdffPath, CalContext context, out string tempGamut)
        {
            tempGamut = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetFileNameWithoutExtension(mdffPath) + "_gamut.csv");
            MeasureCollection readings = context.Data.CGTData.Measurements;
            string[] lines = System.IO.File.ReadAllLines(mdffPath);
            int patch = 0;
            for (int i = 0; i < lines.Length; i++)
            {
                string[] fields = lines[i].Split(',');
                double value;
                if (fields.Length < 4 || !double.TryParse(fields[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    continue;
                }
                if (patch >= readings.Count || !readings[patch].IsSet)
                {
                    return false;
                }
                MeasureDataPoint reading = readings[patch++];
                lines[i] += string.Format(CultureInfo.InvariantCulture, ",{0},{1},{2}", reading.X, reading.Y, reading.Z);
            }
            System.IO.File.WriteAllLines(mdffPath, lines);
            CalGamut gamut = context.Options.GamutCoordinates;
            System.IO.File.WriteAllLines(tempGamut, new IxyYn[] { gamut.Red, gamut.Green, gamut.Blue, gamut.White }
                .Select(target => string.Format(CultureInfo.InvariantCulture, "{0},{1}", target.x, target.y)));
            return true;
        }
    }
}
