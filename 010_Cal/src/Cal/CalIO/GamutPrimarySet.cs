using CalAppPlatform;
using System;
using CalAppPlatform;
using System.Linq;
using System.Xml.Serialization;

namespace Cal.CalIO
{
    /// <summary>
    /// A named set of primary chromaticities; the standard sets are shared instances.
    /// </summary>
    public class GamutPrimarySet
    {
        public GamutPrimaryTypes PrimaryType { get; private set; }
        public double Red_x { get; set; }
        public double Red_y { get; set; }
        public double Green_x { get; set; }
        public double Green_y { get; set; }
        public double Blue_x { get; set; }
        public double Blue_y { get; set; }

        GamutPrimarySet(GamutPrimaryTypes type, double rx, double ry, double gx, double gy, double bx, double by)
        {
            PrimaryType = type;
            Red_x = rx; Red_y = ry; Green_x = gx; Green_y = gy; Blue_x = bx; Blue_y = by;
        }

        public static readonly GamutPrimarySet Rec709_sRGB = new GamutPrimarySet(GamutPrimaryTypes.Rec709_sRGB, 0.64, 0.33, 0.30, 0.60, 0.15, 0.06);
        public static readonly GamutPrimarySet Rec2020 = new GamutPrimarySet(GamutPrimaryTypes.Rec2020, 0.708, 0.292, 0.170, 0.797, 0.131, 0.046);
        public static readonly GamutPrimarySet DCI_P3 = new GamutPrimarySet(GamutPrimaryTypes.DCI_P3, 0.680, 0.320, 0.265, 0.690, 0.150, 0.060);
        public static readonly GamutPrimarySet Adobe = new GamutPrimarySet(GamutPrimaryTypes.Adobe, 0.64, 0.33, 0.21, 0.71, 0.15, 0.06);
        public static readonly GamutPrimarySet SMPTE_C = new GamutPrimarySet(GamutPrimaryTypes.SMPTE_C, 0.630, 0.340, 0.310, 0.595, 0.155, 0.070);
        public static readonly GamutPrimarySet EBU_PAL = new GamutPrimarySet(GamutPrimaryTypes.EBU_PAL, 0.64, 0.33, 0.29, 0.60, 0.15, 0.06);
        public static readonly GamutPrimarySet NTSC = new GamutPrimarySet(GamutPrimaryTypes.NTSC, 0.67, 0.33, 0.21, 0.71, 0.14, 0.08);
        public static readonly GamutPrimarySet ProPhoto = new GamutPrimarySet(GamutPrimaryTypes.Custom, 0.7347, 0.2653, 0.1596, 0.8404, 0.0366, 0.0001);
        public static readonly GamutPrimarySet Custom = new GamutPrimarySet(GamutPrimaryTypes.Custom, 0, 0, 0, 0, 0, 0);

        static readonly GamutPrimarySet[] Standard = { Rec709_sRGB, Rec2020, DCI_P3, Adobe, SMPTE_C, EBU_PAL, NTSC };

        /// <summary>
        /// The standard set of a primaries type; Custom (or an unknown type) for any other.
        /// </summary>
        public static GamutPrimarySet GetGamutPrimaries(GamutPrimaryTypes type)
        {
            return Standard.FirstOrDefault(set => set.PrimaryType == type) ?? Custom;
        }

        public GamutPrimarySet_XML GetXML()
        {
            return new GamutPrimarySet_XML() { PrimaryType = PrimaryType };
        }

        public static GamutPrimarySet GetResoteredGamutSet(GamutPrimarySet_XML xmlData)
        {
            return xmlData == null ? Rec709_sRGB : GetGamutPrimaries(xmlData.PrimaryType);
        }

        public override string ToString()
        {
            return PrimaryType.ToString();
        }
    }

    public class GamutPrimarySet_XML
    {
        [XmlAttribute]
        public GamutPrimaryTypes PrimaryType { get; set; }
    }
}
