namespace CalAppPlatform
{
    using System;
    using System.Collections;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Small helpers shared by the platform layers: enum parsing, running engine calls off the
    /// calling thread, and stimulus bit conversions at any bit depth.
    /// </summary>
    public static class AppUtility
    {
        public static bool EnumTryParse<T>(string value, out T result) where T : struct
        {
            return Enum.TryParse(value, out result);
        }

        /// <summary>
        /// Runs the action on a background thread and waits for it; an exception it throws is
        /// rethrown to the caller.
        /// </summary>
        public static void BackgroundVoid(Action action)
        {
            BackgroundInt(() => { action(); return 0; });
        }

        public static int BackgroundInt(Func<int> function)
        {
            int result = 0;
            Exception error = null;
            Thread worker = new Thread(() =>
            {
                try
                {
                    result = function();
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            worker.IsBackground = true;
            worker.Start();
            worker.Join();
            if (error != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            }
            return result;
        }

        /// <summary>
        /// Stimulus percent to a code value at the given bit depth; video range spans 16-235 scaled
        /// to the depth (64-940 at 10 bits). Ties round to even and the result is clamped.
        /// </summary>
        public static int GetBitFromPercent(double percent, int bitDepth, bool isVideo)
        {
            int minValue;
            double range;
            GetRange(bitDepth, isVideo, out minValue, out range);
            int bits = (int)Math.Round((percent / 100) * range, MidpointRounding.ToEven) + minValue;
            int maxBit = (1 << bitDepth) - 1;
            return Math.Max(0, Math.Min(maxBit, bits));
        }

        /// <summary>
        /// Code value at the given bit depth back to its stimulus percent.
        /// </summary>
        public static double GetPercentActualFromBit(int bit, int bitDepth, bool isVideo)
        {
            int minValue;
            double range;
            GetRange(bitDepth, isVideo, out minValue, out range);
            return (bit - minValue) / range * 100;
        }

        private static void GetRange(int bitDepth, bool isVideo, out int minValue, out double range)
        {
            if (isVideo)
            {
                minValue = 16 << (bitDepth - 8);
                range = 219 << (bitDepth - 8);
            }
            else
            {
                minValue = 0;
                range = (1 << bitDepth) - 1;
            }
        }

        /// <summary>
        /// Moves a code value from one bit depth to another by shifting, e.g. 128 at 8 bits is 512 at 10 bits.
        /// </summary>
        public static int Shift_Bit(int value, int fromBits, int toBits)
        {
            return toBits >= fromBits ? value << (toBits - fromBits) : value >> (fromBits - toBits);
        }

        /// <summary>
        /// The RGB code values of a colour at a level: the colour's channels take the level and the
        /// others the code value of 0%.
        /// </summary>
        public static void GetRGB_Values(GamutColor color, int level, int bit_0_Perc, out int red, out int green, out int blue)
        {
            red = green = blue = level;
            switch (color)
            {
                case GamutColor.Red:
                    green = blue = bit_0_Perc;
                    break;
                case GamutColor.Green:
                    red = blue = bit_0_Perc;
                    break;
                case GamutColor.Blue:
                    red = green = bit_0_Perc;
                    break;
                case GamutColor.Cyan:
                    red = bit_0_Perc;
                    break;
                case GamutColor.Magenta:
                    green = bit_0_Perc;
                    break;
                case GamutColor.Yellow:
                    blue = bit_0_Perc;
                    break;
                case GamutColor.Black:
                    red = green = blue = bit_0_Perc;
                    break;
            }
        }

        /// <summary>
        /// One character per bit, '1' for set, lowest index first.
        /// </summary>
        public static string BitArrayToString(BitArray bits)
        {
            StringBuilder text = new StringBuilder(bits.Length);
            for (int i = 0; i < bits.Length; i++)
            {
                text.Append(bits[i] ? '1' : '0');
            }
            return text.ToString();
        }

        public static BitArray StringToBitArray(string text)
        {
            BitArray bits = new BitArray(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                bits[i] = text[i] == '1';
            }
            return bits;
        }
    }
}
