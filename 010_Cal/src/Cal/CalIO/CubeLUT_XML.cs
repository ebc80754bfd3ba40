using System.Linq;
using System.Xml.Serialization;

namespace Cal.CalIO
{
    /// <summary>
    /// A saved 3D LUT: its bit depth, grid levels and points.
    /// </summary>
    public class CubeLUT_XML
    {
        public CubeLUT_XML()
        {
        }

        public CubeLUT_XML(CubeLUT_Control lut)
        {
            Is8Bit = lut.Is8Bit;
            AvailableIndexes = lut.AvailableIndexes;
            Points = lut.LUT.Values.Select(point => new CubeLUT_Point_XML(point)).ToArray();
        }

        [XmlAttribute]
        public bool Is8Bit { get; set; }
        [XmlArray]
        public ushort[] AvailableIndexes { get; set; } = new ushort[0];
        [XmlArray]
        [XmlArrayItem("Point")]
        public CubeLUT_Point_XML[] Points { get; set; } = new CubeLUT_Point_XML[0];
    }
}
