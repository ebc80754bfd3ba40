using System.Xml.Serialization;

namespace Cal.CalIO
{
    /// <summary>
    /// A named description of which cube points a cube calibration measures: a luminance ramp of
    /// levels (or white only), and whether the full grid can be read.
    /// </summary>
    public class CubeDescription_XML
    {
        [XmlAttribute]
        public string Key { get; set; }
        [XmlAttribute]
        public CubeDescriptionTypes CubeType { get; set; }
        [XmlAttribute]
        public bool IsFullGridAvailable { get; set; }
        [XmlElement]
        public CalLevels LuminanceLevels { get; set; }

        public override string ToString()
        {
            return Key;
        }
    }
}
