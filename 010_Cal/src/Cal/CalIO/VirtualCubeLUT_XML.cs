using System.Linq;
using System.Xml.Serialization;

namespace Cal.CalIO
{
    /// <summary>
    /// A saved software LUT: which code values of its depth are grid levels (NativeLUTPoints, one
    /// entry a code value), the levels themselves (LuminanceRamps) and its points.
    /// </summary>
    public class VirtualCubeLUT_XML
    {
        public VirtualCubeLUT_XML()
        {
        }

        public VirtualCubeLUT_XML(CubeLUT_Control lut)
        {
            NativeLUTPoints = new bool[lut.Is8Bit ? 256 : 1024];
            foreach (var level in lut.AvailableIndexes)
            {
                NativeLUTPoints[level] = true;
            }
            LuminanceRamps = lut.AvailableIndexes;
            Points = lut.LUT.Values.Select(point => new CubeLUT_Point_XML(point)).ToArray();
        }

        [XmlArray]
        public bool[] NativeLUTPoints { get; set; } = new bool[0];
        [XmlArray]
        public ushort[] LuminanceRamps { get; set; } = new ushort[0];
        [XmlArray]
        [XmlArrayItem("Point")]
        public CubeLUT_Point_XML[] Points { get; set; } = new CubeLUT_Point_XML[0];
    }
}
