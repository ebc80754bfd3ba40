using System.Collections.Generic;

namespace Cal.CalIO
{
    /// <summary>
    /// One code value of a cube, with its packed index as cube commands are keyed.
    /// </summary>
    public class RGB_Triplet
    {
        public RGB_Triplet(ushort red, ushort green, ushort blue, bool is8Bit)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public ushort Red { get; private set; }
        public ushort Green { get; private set; }
        public ushort Blue { get; private set; }
        public int IntIndex { get { return CubeCollection.PackTo32Bit(Red, Green, Blue); } }

        /// <summary>
        /// Every combination of the levels on the three channels.
        /// </summary>
        public static List<RGB_Triplet> GetCube(ushort[] levels, bool is8Bit)
        {
            var cube = new List<RGB_Triplet>();
            foreach (var red in levels)
            {
                foreach (var green in levels)
                {
                    foreach (var blue in levels)
                    {
                        cube.Add(new RGB_Triplet(red, green, blue, is8Bit));
                    }
                }
            }
            return cube;
        }
    }
}
