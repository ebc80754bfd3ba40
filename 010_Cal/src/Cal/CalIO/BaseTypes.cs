/*
 * Maps a meter profile XML file onto classes read and written by XmlSerializer, and builds display
 * control settings from device information. Numbers and flags live in XmlIgnore members, and the
 * file sees them only through string properties tagged as attributes, whose getters format and
 * whose setters parse. A root element holds meter identity, thresholds and an array of named
 * profiles. Each profile carries XYZ matrices built from three keyed rows. DisplayControls is
 * separate from serialization: it can refresh setup strings from the live display, parse them into
 * enums, and then derive per-channel gamma flags from the grayscale control type.
 */
using CalAppPlatform;
// MeterTypes.cs
//
// This file defines the top level types associated with implementing meters
// and display devices.

using System;
using System.Xml.Serialization;
using System.Globalization;
using System.Collections;

namespace Cal.CalIO {

    //
    // Design Note:  Serialization Pattern for XML File
    //
    // The "_XML" classes enclosed below define the layout of the xml file, the serialization
    // behavior and public string proxies for values that are stored as attributes.
    //
    #region XML Serialization model
    [XmlRoot("root")]
    public class MeterProfile_XML_Root {
        #region Attributes
        /// <summary>
        /// Attribute names differ from member names (Key, DisplayString, Name, Version), so the XML
        /// names must stay as they are when members are renamed.
        /// </summary>
        [XmlAttribute("Key")]
        public string MeterSerial;

        [XmlAttribute("DisplayString")]
        public string MeterName;

        [XmlAttribute("Name")]
        public string AppName;

        [XmlAttribute("Version")]
        public string AppVersion;

        [XmlIgnore]
        public bool LowLightHandlerEnabled { get; set; }

        /// <summary>
        /// Writes "1" or "0". On read, "1" or "true" in any casing gives true, and any other text
        /// gives false.
        /// </summary>
        [XmlAttribute("LowLight")]
        public string LowLight {
            get {
                return LowLightHandlerEnabled ? "1" : "0"; ;
            }
            set {
                LowLightHandlerEnabled = (value == "1") || (value.ToLower() == "true");
            }
        }

        [XmlIgnore]
        public double ExposuresLow { get; set; }

        /// <summary>
        /// Parsed with NumberStyles.Float and the invariant culture, so "1.5e3" gives 1500. "1,5"
        /// fails, and ExposuresLow then keeps its previous value, which is 0 on a new instance.
        /// </summary>
        [XmlAttribute("ExposuresLow")]
        public string ExposuresLow_String {
            get {
                return this.ExposuresLow.ToString(CultureInfo.InvariantCulture);
            }
            set {
                double d;

                if (double.TryParse(value, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out d)) {
                    this.ExposuresLow = d;
                }
            }
        }

        [XmlIgnore]
        public double ExposuresHigh { get; set; }

        /// <summary>
        /// Same invariant-culture rule as ExposuresLow_String: failed parses leave the value
        /// unchanged.
        /// </summary>
        [XmlAttribute("ExposuresHigh")]
        public string ExposuresHigh_String {
            get {
                return this.ExposuresHigh.ToString(CultureInfo.InvariantCulture);
            }
            set {
                double d;

                if (double.TryParse(value, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out d)) {
                    this.ExposuresHigh = d;
                }
            }
        }

        [XmlIgnore]
        public double LowTrigger { get; set; }

        /// <summary>
        /// Same invariant-culture rule: unparseable text leaves LowTrigger unchanged.
        /// </summary>
        [XmlAttribute("LowTrigger")]
        public string LowTrigger_String {
            get {
                return this.LowTrigger.ToString(CultureInfo.InvariantCulture);
            }
            set {
                double d;

                if (double.TryParse(value, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out d)) {
                    this.LowTrigger = d;
                }
            }
        }

        /// <summary>
        /// Defaults to true, so a file without this attribute leaves status lights on.
        /// </summary>
        private bool _UseStatusLights = true;
        [XmlAttribute]
        public bool UseStatusLights {
            get {
                return this._UseStatusLights;
            }
            set {
                this._UseStatusLights = value;
            }
        }

        [XmlIgnore]
        public int ActionButton;

        /// <summary>
        /// Unlike the double proxies, this one parses with the current culture. Invalid text leaves
        /// ActionButton at its previous value, 0 by default.
        /// </summary>
        [XmlAttribute("ActionButton")]
        public string ActionButton_String {
            get {
                return this.ActionButton.ToString(CultureInfo.InvariantCulture);
            }
            set {
                int i;
                if (int.TryParse(value, out i)) {
                    this.ActionButton = i;
                }
            }
        }
        #endregion

        [XmlElement]
        public MeterMode Mode { get; set; }

        /// <summary>
        /// Written as a short date in the current culture and read back with DateTime.TryParse,
        /// also in the current culture, so a file moved between cultures may not round-trip.
        /// Unparseable text sets NIST_ISSUE to null, and a null getter result leaves the attribute
        /// out of the output.
        /// </summary>
        [XmlAttribute]
        public string NIST_ISSUE_XML {
            get {
                if (this.NIST_ISSUE.HasValue)
                    return this.NIST_ISSUE.Value.ToShortDateString();
                else
                    return null;
            }
            set {
                DateTime temp;
                if (DateTime.TryParse(value, out temp))
                    this.NIST_ISSUE = temp;
                else
                    this.NIST_ISSUE = null;
            }
        }

        [XmlIgnore]
        public DateTime? NIST_ISSUE { get; set; }

        /// <summary>
        /// Stays "None" when the root has no Profile attribute.
        /// </summary>
        [XmlAttribute("Profile")]
        public string DefaultProfileName = "None";

        /// <summary>
        /// Profile elements repeat directly under the root with no wrapper element. New instances
        /// start with an empty array rather than null.
        /// </summary>
        [XmlElement("Profile")]
        public MeterProfile_XML_Profile[] Profiles = new MeterProfile_XML_Profile[0];

        /// <summary>
        /// A value of -1 marks a root whose file carried no MeterUnit attribute.
        /// </summary>
        [XmlAttribute]
        public int MeterUnit = -1;

    }

    /// <summary>
    /// A single named profile stored under the root: its mode, date, edit flag, technique and XYZ
    /// matrices.
    /// </summary>
    public class MeterProfile_XML_Profile {
        [XmlElement]
        public MeterMode Mode;

        [XmlAttribute("Key")]
        public string Name;

        [XmlIgnore]
        public DateTime Date;

        /// <summary>
        /// Uses the current culture's default DateTime format in both directions. A failed parse
        /// keeps the prior Date, which is DateTime.MinValue on a new instance.
        /// </summary>
        [XmlAttribute("Date")]
        public string Date_String {
            get {
                return this.Date.ToString();
            }
            set {
                DateTime d;

                if (DateTime.TryParse(value, out d)) {
                    this.Date = d;
                }
            }
        }

        /// <summary>
        /// Defaults to true when the file has no Editable attribute.
        /// </summary>
        [XmlIgnore]
        public bool Editable = true;

        /// <summary>
        /// Same "1"/"true" rule as LowLight: any other text makes the profile non-editable.
        /// </summary>
        [XmlAttribute("Editable")]
        public string EditableString {
            get {
                if (this.Editable == true) {
                    return "1";
                } else {
                    return "0";
                }
            }
            set {
                if (value == "1" || value.ToLower() == "true") {
                    this.Editable = true;
                } else {
                    this.Editable = false;
                }

            }
        }

        [XmlElement("CalibrationTechnique")]
        public MeterProfile.CalTechnique CalibrationTechnique;

        [XmlElement("XYZ")]
        public MeterProfile_XML_XYZ XYZ = new MeterProfile_XML_XYZ();

        /// <summary>
        /// Written inside a Bodner_3XYZ wrapper element. A new profile starts with six zeroed
        /// matrices.
        /// </summary>
        [XmlArray("Bodner_3XYZ")]
        public MeterProfile_XML_XYZ[] Bodner_3XYZ = new MeterProfile_XML_XYZ[] { new MeterProfile_XML_XYZ(), new MeterProfile_XML_XYZ(), new MeterProfile_XML_XYZ(), new MeterProfile_XML_XYZ(), new MeterProfile_XML_XYZ(), new MeterProfile_XML_XYZ() };
    }

    /// <summary>
    /// A 3-row matrix. The rows are held as separate fields and exposed to the serializer as a Row
    /// list.
    /// </summary>
    public class MeterProfile_XML_XYZ {
        [XmlIgnore]
        public MeterProfile_XML_XYZ_Row X;
        [XmlIgnore]
        public MeterProfile_XML_XYZ_Row Y;
        [XmlIgnore]
        public MeterProfile_XML_XYZ_Row Z;

        /// <summary>
        /// Seeding the rows with keys "X", "Y" and "Z" means the RawRows getter always produces
        /// three keyed rows, even before any data is loaded.
        /// </summary>
        public MeterProfile_XML_XYZ() {
            X = new MeterProfile_XML_XYZ_Row("X");
            Y = new MeterProfile_XML_XYZ_Row("Y");
            Z = new MeterProfile_XML_XYZ_Row("Z");
        }

        /// <summary>
        /// The getter returns a fresh array each time. The setter places rows by their Key, not by
        /// their position. Unknown keys are skipped, a missing key keeps its default row, and with
        /// duplicate keys the last one wins. For example, rows keyed Z then X replace Z and X, and
        /// Y stays zero.
        /// </summary>
        [XmlElement("Row")]
        public MeterProfile_XML_XYZ_Row[] RawRows {
            get {
                return new MeterProfile_XML_XYZ_Row[] { X, Y, Z };
            }
            set {
                foreach (MeterProfile_XML_XYZ_Row r in value) {
                    switch (r.DataFeild) {
                        case "X": X = r; break;
                        case "Y": Y = r; break;
                        case "Z": Z = r; break;
                        default: break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// One row of a matrix. DataFeild selects the slot, and I, X, Y and Z are values stored as
    /// invariant-culture attributes.
    /// </summary>
    public class MeterProfile_XML_XYZ_Row {

        [XmlAttribute("Key")]
        public string DataFeild;

        [XmlIgnore]
        public double I;

        /// <summary>
        /// Each of the four value proxies parses with Float style and the invariant culture, and
        /// keeps the old value when parsing fails.
        /// </summary>
        [XmlAttribute("I")]
        public string I_string {
            get {
                return this.I.ToString(CultureInfo.InvariantCulture);
            }
            set {
                double d;

                if (double.TryParse(value, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out d)) {
                    this.I = d;
                }
            }
        }

        [XmlIgnore]
        public double X;

        [XmlAttribute("X")]
        public string X_string {
            get {
                return this.X.ToString(CultureInfo.InvariantCulture);
            }
            set {
                double d;

                if (double.TryParse(value, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out d)) {
                    this.X = d;
                }
            }
        }

        [XmlIgnore]
        public double Y;

        [XmlAttribute("Y")]
        public string Y_string {
            get {
                return this.Y.ToString(CultureInfo.InvariantCulture);
            }
            set {
                double d;

                if (double.TryParse(value, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out d)) {
                    this.Y = d;
                }
            }
        }

        [XmlIgnore]
        public double Z;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to build rows while reading.
        /// </summary>
        public MeterProfile_XML_XYZ_Row() {
        }

        public MeterProfile_XML_XYZ_Row(string DataFeild) {
            this.DataFeild = DataFeild;
        }

        [XmlAttribute("Z")]
        public string Z_string {
            get {
                return this.Z.ToString(CultureInfo.InvariantCulture);
            }
            set {
                double d;

                if (double.TryParse(value, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out d)) {
                    this.Z = d;
                }
            }
        }
    }
    #endregion XML Serialization Model

    /// <summary>
    /// Holds read-only display capability settings, parsed once in the constructor, plus a
    /// replaceable 256-bit grayscale point mask.
    /// </summary>
    public class DisplayControls {

        public readonly Grayscale_ControlType grayscaleControls;

        // Brightness
        public readonly bool Brightness;
        // Contrast
        public readonly bool Contrast;

        public readonly ColorTintControlType Color;
        public readonly ColorTintControlType Tint;

        // Gamma

        public readonly bool GammaRed;
        public readonly bool GammaGreen;
        public readonly bool GammaBlue;
        public readonly WhiteGammaAdjMode WhiteGammaMode;

        /// <summary>
        /// One bit per grayscale level, all cleared by default. It is replaced either by the
        /// constructor's data point mask or by UpdateGrayscale.
        /// </summary>
        private BitArray gamma = new BitArray(256, false);

        public BitArray Gamma {
            get {
                return this.gamma;
            }
        }

        /// <summary>
        /// Stores the caller's BitArray reference itself, so later changes the caller makes to
        /// newPoints show through Gamma.
        /// </summary>
        internal void UpdateGrayscale(BitArray newPoints) {
            this.gamma = newPoints;

        }

        /// <summary>
        /// Both keep Native unless the matching setup string parses in the constructor.
        /// </summary>
        public readonly CMS_ControlPoints GamutCoords = CMS_ControlPoints.Native;
        public readonly CMS_ControlPoints GamutLumininace = CMS_ControlPoints.Native;

        /// <summary>
        /// The Query flags run first and overwrite the setup strings on the caller's
        /// controlsFromXML object with values from oDisplay. This order lets the parsing below see
        /// the live values. Luminance is fetched through Utility.BackgroundString.
        /// </summary>
        public DisplayControls(DisplayDeviceInfo controlsFromXML, ICalDisplay oDisplay) {
            if (controlsFromXML.Setup.QueryRGB) controlsFromXML.Setup.RGB = oDisplay.RGB.ToString();
            if (controlsFromXML.Setup.QueryGamut) controlsFromXML.Setup.Gamut = oDisplay.Gamut.ToString();
            if (controlsFromXML.Setup.QueryLuminance) controlsFromXML.Setup.Luminance = Utility.BackgroundString
                    (() => {
                        return oDisplay.Luminance;
                    });

            // Only the first ActiveDatapoints entry supplies the mask. A null or empty array keeps
            // the all-false default.
            if (controlsFromXML.ActiveDatapoints != null && controlsFromXML.ActiveDatapoints.Length > 0) {
                this.gamma = Utility.StringToBitArray(controlsFromXML.ActiveDatapoints[0].DataPointMask);
            }

            // Enum.Parse is case-sensitive here. An unknown name throws, the exception is
            // swallowed, and GamutCoords keeps Native.
            if (!string.IsNullOrEmpty(controlsFromXML.Setup.Gamut)) {
                try {
                    GamutCoords = (CMS_ControlPoints)Enum.Parse(typeof(CMS_ControlPoints), controlsFromXML.Setup.Gamut);
                } catch { }
            }
            if (!string.IsNullOrEmpty(controlsFromXML.Setup.Luminance)) {
                try {
                    GamutLumininace = (CMS_ControlPoints)Enum.Parse(typeof(CMS_ControlPoints), controlsFromXML.Setup.Luminance);
                } catch { }
            }
            // Empty or unparseable RGB text falls back to None, so the readonly field is always
            // assigned before the gamma flags are computed.
            try {
                if (!string.IsNullOrEmpty(controlsFromXML.Setup.RGB)) {
                    this.grayscaleControls = (Grayscale_ControlType)Enum.Parse(typeof(Grayscale_ControlType), controlsFromXML.Setup.RGB);
                } else {
                    this.grayscaleControls = Grayscale_ControlType.None;
                }
            } catch {
                this.grayscaleControls = Grayscale_ControlType.None;
            }

            // Must come last, because it reads grayscaleControls and assigns the readonly gamma
            // fields directly through out parameters.
            SetGammaFlagsFromGSMode(this.grayscaleControls, out this.GammaRed, out this.GammaGreen, out this.GammaBlue, out this.WhiteGammaMode);
        }

        /// <summary>
        /// Maps a grayscale control type to the channels that get separate gamma adjustment and a
        /// white mode. For example, Red turns off red gamma, keeps green and blue, and uses
        /// Balance. Overall turns all three off and uses Monochrome. None, White, WhitePreGamma and
        /// unlisted values turn all three on and differ only in white mode.
        /// </summary>
        public static void SetGammaFlagsFromGSMode(Grayscale_ControlType gsControls, out bool gammaRed, out bool gammaGreen, out bool gammaBlue, out WhiteGammaAdjMode whiteMode) {
            // These initial values are overwritten by every branch, including default. They exist
            // only so every out parameter is definitely assigned.
            gammaRed = gammaGreen = gammaBlue = false;
            whiteMode = WhiteGammaAdjMode.None;

            switch (gsControls) {
                case Grayscale_ControlType.None:
                    gammaRed = true;
                    gammaGreen = true;
                    gammaBlue = true;
                    whiteMode = WhiteGammaAdjMode.Gamma;
                    break;
                case Grayscale_ControlType.Red:
                    gammaRed = false;
                    gammaGreen = true;
                    gammaBlue = true;
                    whiteMode = WhiteGammaAdjMode.Balance;
                    break;
                case Grayscale_ControlType.Green:
                    gammaRed = true;
                    gammaGreen = false;
                    gammaBlue = true;
                    whiteMode = WhiteGammaAdjMode.Balance;
                    break;
                case Grayscale_ControlType.Blue:
                    gammaRed = true;
                    gammaGreen = true;
                    gammaBlue = false;
                    whiteMode = WhiteGammaAdjMode.Balance;
                    break;
                case Grayscale_ControlType.Overall:
                    gammaRed = false;
                    gammaGreen = false;
                    gammaBlue = false;
                    whiteMode = WhiteGammaAdjMode.Monochrome;
                    break;
                case Grayscale_ControlType.White:
                    gammaRed = true;
                    gammaGreen = true;
                    gammaBlue = true;
                    whiteMode = WhiteGammaAdjMode.Balance;
                    break;
                case Grayscale_ControlType.WhitePreGamma:
                    gammaRed = true;
                    gammaGreen = true;
                    gammaBlue = true;
                    whiteMode = WhiteGammaAdjMode.BalanceAndGamma;
                    break;
                default:
                    gammaRed = true;
                    gammaGreen = true;
                    gammaBlue = true;
                    whiteMode = WhiteGammaAdjMode.Gamma;
                    break;
            }
        }
    }
}
