/*
 * One matrix row as XML attributes: Key holds the color's enum name, and X, Y, Z hold its values.
 */
using System.Xml.Serialization;

namespace Cal.CalIO
{
    public class XML_RGBMatrixRow
    {
        [XmlAttribute]
        public string Key;
        [XmlAttribute]
        public double X;
        [XmlAttribute]
        public double Y;
        [XmlAttribute]
        public double Z;
    }
}
