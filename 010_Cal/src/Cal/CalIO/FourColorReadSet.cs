using CalAppPlatform;
using System;
using System.Text;
using System.Xml.Serialization;

namespace Cal.CalIO
{
    /// <summary>
    /// Data structure describing the results from a native gamut detection read using 4 red/green/blue points.
    /// </summary>
    public class FourColorReadSet
    {
        /// <summary>
        /// The white measurement
        /// </summary>
        [XmlElement]
        public XML_DataSet_XYZData White { get; set; }

        /// <summary>
        /// The red measurement
        /// </summary>
        [XmlElement]
        public XML_DataSet_XYZData Red { get; set; }

        /// <summary>
        /// The green measurement
        /// </summary>
        [XmlElement]
        public XML_DataSet_XYZData Green { get; set; }

        /// <summary>
        /// The blue measurement
        /// </summary>
        [XmlElement]
        public XML_DataSet_XYZData Blue { get; set; }

        /// <summary>
        /// The timestamp of the read.  Taken from the white.
        /// </summary>
        [XmlIgnore]
        public DateTime ReadTime { get { return White.ReadTime; } }

        /// <summary>
        /// Parameterless constructor for xml serialization.
        /// </summary>
        public FourColorReadSet() { }

        /// <summary>
        /// Create a new datapoint
        /// </summary>
        /// <param name="white"></param>
        /// <param name="red"></param>
        /// <param name="green"></param>
        /// <param name="blue"></param>
        /// <param name="level"></param>
        /// <param name="blackLevel"></param>
        /// <param name="readTime"></param>
        public FourColorReadSet(IXYZ white, IXYZ red, IXYZ green, IXYZ blue, ushort level, ushort blackLevel, DateTime readTime)
        {
            // White is level on all three channels, and each primary is level on its own channel
            // with blackLevel on the other two. The same readTime is stamped on all four.
            this.White = new XML_DataSet_XYZData(white, Colorspace.EncodeRGB_Index(level, level, level), readTime);
            this.Red = new XML_DataSet_XYZData(red, Colorspace.EncodeRGB_Index(level, blackLevel, blackLevel), readTime);
            this.Green = new XML_DataSet_XYZData(green, Colorspace.EncodeRGB_Index(blackLevel, level, blackLevel), readTime);
            this.Blue = new XML_DataSet_XYZData(blue, Colorspace.EncodeRGB_Index(blackLevel, blackLevel, level), readTime);
        }

        /// <summary>
        /// Converting to string for easier debugging.
        /// </summary>
        /// <returns></returns>
        public new string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("##");
            // Each line lists the name, the read time, the three channel indexes and then X, Y, Z.
            // All four lines print the white's timestamp.
            sb.AppendLine(string.Format("White, {0}, {1}, {2}, {3}, {4}, {5}, {6}", ReadTime, White.RedIndex, White.GreenIndex, White.BlueIndex,
                                                                                                White.XYZ.X, White.XYZ.Y, White.XYZ.Z));

            sb.AppendLine(string.Format("Red, {0}, {1}, {2}, {3}, {4}, {5}, {6}", ReadTime, Red.RedIndex, Red.GreenIndex, Red.BlueIndex,
                                                                                               Red.XYZ.X, Red.XYZ.Y, Red.XYZ.Z));

            sb.AppendLine(string.Format("Green, {0}, {1}, {2}, {3},: {4}, {5}, {6}", ReadTime, Green.RedIndex, Green.GreenIndex, Green.BlueIndex,
                                                                                                Green.XYZ.X, Green.XYZ.Y, Green.XYZ.Z));

            sb.AppendLine(string.Format("Blue,  {0}, {1}, {2}, {3},: {4}, {5}, {6}", ReadTime, Blue.RedIndex, Blue.GreenIndex, Blue.BlueIndex,
                                                                                                Blue.XYZ.X, Blue.XYZ.Y, Blue.XYZ.Z));

            return sb.ToString();
        }
    }
}
