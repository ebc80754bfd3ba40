using CalAppPlatform;

namespace Cal.CalIO
{
    /// <summary>
    /// The chromaticities of a gamut's red, green and blue primaries. The standard sets are shared
    /// instances; a custom set carries its own coordinates.
    /// </summary>
    public class GamutPrimarySet
    {
        public static readonly GamutPrimarySet Rec709_sRGB = new GamutPrimarySet(GamutPrimaryTypes.Rec709_sRGB, 0.640, 0.330, 0.300, 0.600, 0.150, 0.060);
        public static readonly GamutPrimarySet Rec2020 = new GamutPrimarySet(GamutPrimaryTypes.Rec2020, 0.708, 0.292, 0.170, 0.797, 0.131, 0.046);
        public static readonly GamutPrimarySet DCI_P3 = new GamutPrimarySet(GamutPrimaryTypes.DCI_P3, 0.680, 0.320, 0.265, 0.690, 0.150, 0.060);
        public static readonly GamutPrimarySet Adobe = new GamutPrimarySet(GamutPrimaryTypes.Adobe, 0.640, 0.330, 0.210, 0.710, 0.150, 0.060);
        public static readonly GamutPrimarySet SMPTE_C = new GamutPrimarySet(GamutPrimaryTypes.SMPTE_C, 0.630, 0.340, 0.310, 0.595, 0.155, 0.070);
        public static readonly GamutPrimarySet EBU_PAL = new GamutPrimarySet(GamutPrimaryTypes.EBU_PAL, 0.640, 0.330, 0.290, 0.600, 0.150, 0.060);
        public static readonly GamutPrimarySet NTSC = new GamutPrimarySet(GamutPrimaryTypes.NTSC, 0.670, 0.330, 0.210, 0.710, 0.140, 0.080);

        /// <summary>
        /// Marks a custom set; its coordinates start as Rec709's.
        /// </summary>
        public static readonly GamutPrimarySet Custom = new GamutPrimarySet(GamutPrimaryTypes.Custom, 0.640, 0.330, 0.300, 0.600, 0.150, 0.060);

        public GamutPrimarySet(GamutPrimaryTypes gamutType, double red_x, double red_y, double green_x, double green_y, double blue_x, double blue_y)
        {
            GamutType = gamutType;
            Red_x = red_x;
            Red_y = red_y;
            Green_x = green_x;
            Green_y = green_y;
            Blue_x = blue_x;
            Blue_y = blue_y;
        }

        public GamutPrimaryTypes GamutType { get; private set; }

        public double Red_x { get; private set; }
        public double Red_y { get; private set; }
        public double Green_x { get; private set; }
        public double Green_y { get; private set; }
        public double Blue_x { get; private set; }
        public double Blue_y { get; private set; }

        /// <summary>
        /// The shared set of a standard type; Custom and Unknown give Custom.
        /// </summary>
        public static GamutPrimarySet GetGamutPrimaries(GamutPrimaryTypes type)
        {
            switch (type)
            {
                case GamutPrimaryTypes.Rec709_sRGB:
                    return Rec709_sRGB;
                case GamutPrimaryTypes.Rec2020:
                    return Rec2020;
                case GamutPrimaryTypes.DCI_P3:
                    return DCI_P3;
                case GamutPrimaryTypes.Adobe:
                    return Adobe;
                case GamutPrimaryTypes.SMPTE_C:
                    return SMPTE_C;
                case GamutPrimaryTypes.EBU_PAL:
                    return EBU_PAL;
                case GamutPrimaryTypes.NTSC:
                    return NTSC;
                default:
                    return Custom;
            }
        }

        public GamutPrimarySet_XML GetXML()
        {
            return new GamutPrimarySet_XML()
            {
                GamutType = GamutType,
                Red_x = Red_x,
                Red_y = Red_y,
                Green_x = Green_x,
                Green_y = Green_y,
                Blue_x = Blue_x,
                Blue_y = Blue_y
            };
        }

        /// <summary>
        /// The set saved by GetXML: a standard type gives its shared set, a custom one its own
        /// coordinates; nothing saved gives Rec709.
        /// </summary>
        public static GamutPrimarySet GetResoteredGamutSet(GamutPrimarySet_XML xml)
        {
            if (xml == null)
                return Rec709_sRGB;
            if (xml.GamutType != GamutPrimaryTypes.Custom)
                return GetGamutPrimaries(xml.GamutType);
            return new GamutPrimarySet(GamutPrimaryTypes.Custom, xml.Red_x, xml.Red_y, xml.Green_x, xml.Green_y, xml.Blue_x, xml.Blue_y);
        }
    }

    /// <summary>
    /// Serialised form of a GamutPrimarySet.
    /// </summary>
    public class GamutPrimarySet_XML
    {
        [System.Xml.Serialization.XmlAttribute]
        public GamutPrimaryTypes GamutType { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double Red_x { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double Red_y { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double Green_x { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double Green_y { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double Blue_x { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public double Blue_y { get; set; }
    }
}
