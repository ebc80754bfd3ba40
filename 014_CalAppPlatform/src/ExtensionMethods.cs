namespace CalAppPlatform
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public static class ExtensionMethods
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
            {
                action(item);
            }
        }

        public static string LOC(this string rawText)
        {
            return Localizer.LOC(rawText);
        }

        /// <summary>
        /// The indexes of the set bits, lowest first.
        /// </summary>
        public static int[] GetActiveBitIndexes(this BitArray bits)
        {
            List<int> indexes = new List<int>();
            for (int i = 0; i < bits.Length; i++)
            {
                if (bits[i])
                {
                    indexes.Add(i);
                }
            }
            return indexes.ToArray();
        }

        public static ushort[] GetActiveBitIndexesAsShorts(this BitArray bits)
        {
            return Array.ConvertAll(GetActiveBitIndexes(bits), index => (ushort)index);
        }
    }
}
