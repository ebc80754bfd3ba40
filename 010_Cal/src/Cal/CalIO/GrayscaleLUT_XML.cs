using System.Linq;
using System.Xml.Serialization;

namespace Cal.CalIO
{
    /// <summary>
    /// A saved grayscale LUT: per level, the red, green, blue and luma settings.
    /// </summary>
    public class GrayscaleLUT_XML
    {
        public GrayscaleLUT_XML()
        {
        }

        public GrayscaleLUT_XML(GrayscaleLUT lut)
        {
            var points = lut.LUT.Values.OrderBy(point => point.BitLevel).ToList();
            Levels = points.Select(point => point.BitLevel).ToArray();
            Red = points.Select(point => point.Red).ToArray();
            Green = points.Select(point => point.Green).ToArray();
            Blue = points.Select(point => point.Blue).ToArray();
            Luma = points.Select(point => point.Luma).ToArray();
        }

        [XmlArray]
        public int[] Levels { get; set; } = new int[0];
        [XmlArray]
        public double[] Red { get; set; } = new double[0];
        [XmlArray]
        public double[] Green { get; set; } = new double[0];
        [XmlArray]
        public double[] Blue { get; set; } = new double[0];
        [XmlArray]
        public double[] Luma { get; set; } = new double[0];
    }
}
