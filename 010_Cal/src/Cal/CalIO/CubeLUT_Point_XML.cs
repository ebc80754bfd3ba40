using System.Xml.Serialization;

namespace Cal.CalIO
{
    /// <summary>
    /// One saved 3D LUT point: its code value and the output values there.
    /// </summary>
    public class CubeLUT_Point_XML
    {
        public CubeLUT_Point_XML()
        {
        }

        public CubeLUT_Point_XML(CubeLUT_Point point)
        {
            RedIndex = point.RedIndex;
            GreenIndex = point.GreenIndex;
            BlueIndex = point.BlueIndex;
            RedValue = point.Red;
            GreenValue = point.Green;
            BlueValue = point.Blue;
        }

        [XmlAttribute]
        public ushort RedIndex { get; set; }
        [XmlAttribute]
        public ushort GreenIndex { get; set; }
        [XmlAttribute]
        public ushort BlueIndex { get; set; }
        [XmlAttribute]
        public double RedValue { get; set; }
        [XmlAttribute]
        public double GreenValue { get; set; }
        [XmlAttribute]
        public double BlueValue { get; set; }
    }
}
