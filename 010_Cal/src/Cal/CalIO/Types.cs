/*
 * XML-serializable descriptions of display control settings: sets of datapoints plus
 * colour-management HSL and RGB controls. In DatapointSetDescription, string attribute properties
 * parse into typed properties and are rebuilt from them. A bit mask string becomes bit arrays, and
 * those arrays drive the lookup of per-bit LUT points. Points come from the explicit RGB or luma
 * lists when those lists have entries, and are otherwise derived from the bit. Equality is
 * value-based on a subset of fields, while hashing uses Key.
 */
using System;
using System.Collections;
using System.Linq;
using System.Xml.Serialization;


using CalAppPlatform;

using CalBinding;

namespace Cal.CalIO {
    /// <summary>
    /// Specfic display's description of a dynamic controls datapoints.
    /// </summary>
    public class DatapointSetDescription {
        /// <summary>
        /// Sets defaults that stay in place when the deserialized element lacks the matching
        /// attributes.
        /// </summary>
        public DatapointSetDescription() {
            this.IsAligned = true;
            this.SupportedRanges = NominalRanges.PC;
            this.Key = "";
            this.Virtual = false;
        }

        [XmlAttribute("Key")]
        public string Key {
            get;
            set;
        }

        [XmlAttribute("Name")]
        public string Name {
            get;
            set;
        }

        [XmlAttribute("Value")]
        public string DataPointMask {
            get;
            set;
        }

        [XmlAttribute("StepSize")]
        public string StepSize_String {
            // The "R" format with invariant culture writes a value that parses back to the same
            // double whatever the machine locale.
            get {
                return this.StepSize.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
            }

            set {
                double result;

                // Text that fails to parse is ignored, so StepSize keeps its previous value (0
                // unless already set) and no exception is raised.
                if (double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result))
                    StepSize = result;
            }
        }

        [XmlAttribute]
        public bool Virtual {
            get;
            set;
        }

        [XmlAttribute]
        public double StepNative {
            get;
            set;
        }

        [XmlIgnore]
        public double StepSize {
            get;
            set;
        }

        [XmlAttribute("Range")]
        public string Range_XML {
            get {
                return SupportedRanges.ToString();
            }

            set {
                NominalRanges parsedLevels;

                // Only Both, PC and Video are accepted; unparseable text or any other enum value
                // leaves SupportedRanges unchanged, PC by default.
                if (Utility.EnumTryParse(value, out parsedLevels)) {
                    if ((parsedLevels == NominalRanges.Both) || (parsedLevels == NominalRanges.PC) || (parsedLevels == NominalRanges.Video))
                        SupportedRanges = parsedLevels;
                }
            }
        }

        [XmlIgnore]
        public NominalRanges SupportedRanges {
            get;
            // The protected setter makes Range_XML the only public way to change the range.
            protected set;
        }

        [XmlAttribute]
        public bool IsDefault {
            get;
            set;
        }

        [XmlAttribute]
        public bool IsNative {
            get;
            set;
        }

        [XmlIgnore]
        public BitArray DataPointBitArray {
            // Rebuilt from DataPointMask on every access rather than cached, so mask changes show
            // up at once.
            get {
                return Utility.StringToBitArray(this.DataPointMask);
            }
        }

        [XmlAttribute]
        public bool IsAligned {
            get;
            set;
        }

        [XmlIgnore]
        public BitArray DataPoint_8Bit_BitArray {
            get {
                // The 8-bit view used by both point lookups.
                return Utility.Get_8Bit_Array(this.DataPointBitArray);
            }
        }

        /// <summary>
        /// Empty by default; an empty list means points are derived from the bit instead of looked
        /// up.
        /// </summary>
        [XmlArray("RGB_Points")]
        [XmlArrayItem("LUT_Point")]
        public LUT_Point_XML[] RGB_Points = new LUT_Point_XML[] { };

        [XmlArray("LUMA_Points")]
        [XmlArrayItem("LUT_Point")]
        public LUT_Point_XML[] Luma_Points = new LUT_Point_XML[] { };

        /// <summary>
        /// Both point getters share one lookup and pass only their own list, so RGB and luma follow
        /// identical rules.
        /// </summary>
        public ILUT_PointInfo Get_RGB_Point(int bit, bool isVideo) {
            return GetLUT_Point(bit, this.DataPoint_8Bit_BitArray, RGB_Points, isVideo, this.StepSize, this.StepNative);
        }

        public ILUT_PointInfo Get_Luma_Point(int bit, bool isVideo) {
            return GetLUT_Point(bit, this.DataPoint_8Bit_BitArray, Luma_Points, isVideo, this.StepSize, this.StepNative);
        }

        static ILUT_PointInfo GetLUT_Point(int bit, BitArray activePoints_8Bit, LUT_Point_XML[] points, bool isVideo, double stepSize, double stepNative) {
            // Highest active bit in the 8-bit mask; Enumerable.Last throws
            // InvalidOperationException when the mask has no active bits.
            int max = activePoints_8Bit.GetActiveBitIndexes().Last();

            var maxPecent = Utility.GetPercentActualFromBit(max, true, isVideo);

            // The requested bit must be active, otherwise ArgumentOutOfRangeException lists the
            // active entries.
            if (activePoints_8Bit[bit]) {
                // A non-empty list must hold an entry for the bit; a missing entry throws rather
                // than falling back to a derived point.
                if (points.Length > 0) {
                    // see if there is an entry for the specific bit we're looking for
                    LUT_Point_XML point = points.FirstOrDefault((point2) => point2.Bit == bit);

                    if (point != null)
                        return point;

                    throw new ArgumentException("RGB_Points does not contain an entry for bit " + bit + ". Entries for '" + string.Join(", ", points.Select((point2) => point2.Bit.ToString()).ToArray()) + "'.");
                }


                // no points are given, so derive the point from the bit.
                double defaultPercent = Utility.GetPercentActualFromBit(bit, true, isVideo);
                // With active bits 3 and 7 and a request for bit 3, Default is the percent for bit
                // 3 and Max is the percent for bit 7; Min is 0 and both step values are copied.
                return new LUT_Point_XML() { Bit = bit, Min = 0.0, Default = defaultPercent, Max = maxPecent, StepSize = stepSize, StepNative = stepNative };

            }

            throw new ArgumentOutOfRangeException("bit", bit.ToString(), "DynamicControls entires " + string.Join(", ", activePoints_8Bit.GetActiveBitIndexesAsShorts()));
        }

        /// <summary>
        /// Checks nulls first, so two nulls are equal and one null is not. Only Key, Name, the mask
        /// and both step values are compared, the doubles exactly; ranges, flags and point lists
        /// are ignored.
        /// </summary>
        public static bool operator ==(DatapointSetDescription lhObj, DatapointSetDescription rhObj) {
            if (ReferenceEquals(lhObj, null) || ReferenceEquals(rhObj, null))
                return ReferenceEquals(lhObj, rhObj);

            if (ReferenceEquals(lhObj, rhObj))
                return true;

            if ((lhObj.Key != rhObj.Key) || (lhObj.Name != rhObj.Name))
                return false;

            return (lhObj.DataPointMask == rhObj.DataPointMask) && (lhObj.StepSize == rhObj.StepSize) && (lhObj.StepNative == rhObj.StepNative);
        }

        public static bool operator !=(DatapointSetDescription lhObj, DatapointSetDescription rhObj) {
            return !(lhObj == rhObj);
        }

        public override int GetHashCode() {
            if (Key == null)
                return base.GetHashCode();

            // Equal instances share Key, so hashing on Key alone agrees with the operator for
            // non-null keys.
            return this.Key.GetHashCode();
        }


        public override bool Equals(object obj) {
            // A non-matching type becomes null through the as cast, so the result is false.
            return this == obj as DatapointSetDescription;
        }

        public override string ToString() {
            // Shows Key and the range text, not the mask or steps.
            return string.Format("'{0}' Key, '{1}' level", Key, Range_XML);
        }
    }

    public class CMS_HSL_Description {
        /// <summary>
        /// Hue starts mid-range at 50 of 0 to 100, while Sat and Lum start at their maximum of 100.
        /// </summary>
        public CMS_HSL_Description() {
            Hue = new AutomatiableControlDescription() { Min = 0.0, Default = 50.0, Max = 100.0 };
            Sat = new AutomatiableControlDescription() { Min = 0.0, Default = 100.0, Max = 100.0 };
            Lum = new AutomatiableControlDescription() { Min = 0.0, Default = 100.0, Max = 100.0 };
            OverlyInteractive = false;
        }

        [XmlElement]
        public AutomatiableControlDescription Hue {
            get;
            set;
        } 

        [XmlElement]
        public AutomatiableControlDescription Sat {
            get;
            set;
        }

        [XmlElement]
        public AutomatiableControlDescription Lum {
            get;
            set;
        }

        [XmlAttribute]
        public bool MaxSatAtDefault {
            get;
            set;
        }

        [XmlAttribute]
        public bool OverlyInteractive {
            get;
            set;
        }
    }

    public class CMS_RGB_Description {
        public CMS_RGB_Description() {
            // A single 0 to 100 control defaulting to 50, neither matrix nor virtual;
            // UseSinglePass keeps the bool default of false.
            RGB_Description = new AutomatiableControlDescription() { Min = 0.0, Default = 50.0, Max = 100.0 };
            IsMatrix = false;
            IsVirtual = false;
        }

        [XmlAttribute]
        public bool IsMatrix {
            get;
            set;
        }

        [XmlAttribute]
        public bool IsVirtual {
            get;
            set;
        }

        [XmlAttribute]
        public bool UseSinglePass {
            get;
            set;
        }

        [XmlElement]
        public AutomatiableControlDescription RGB_Description {
            get;
            set;
        }
    }
}
