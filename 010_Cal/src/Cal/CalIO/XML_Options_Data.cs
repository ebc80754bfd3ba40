/*
 * Options settings saved to XML, plus a fixed list of video-mode choices. XML_Options_Data is a
 * plain record for XmlSerializer: its constructor sets defaults and most members are
 * auto-properties. The two level targets are stored as invariant-culture strings, so a file reads
 * back the same whatever number format the machine uses.
 */
using System;
using System.Xml.Serialization;
using CalAppPlatform;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;

namespace Cal.CalIO
{
    public class VideoModeSelector
    {
        public bool IsDigitialVideo { get; protected set; }
        public String Name { get; protected set; }
        /// <summary>
        /// Returns Name, so a list bound to ModeList shows the names.
        /// </summary>
        public override String ToString()
        {
            return this.Name;
        }
        /// <summary>
        /// Exactly two entries, digital first, in a read-only collection. The protected setters
        /// stop code outside the class and its subclasses from changing them.
        /// </summary>
        public static readonly ReadOnlyCollection<VideoModeSelector> ModeList = new ReadOnlyCollection<VideoModeSelector>(
            new VideoModeSelector[]{
                new VideoModeSelector(){
                    IsDigitialVideo = true,
                    Name = "SelectorVideo"
                },
                new VideoModeSelector(){
                    IsDigitialVideo = false,
                    Name = "SelectorPC"
                }
            }
        );
    }

    public class XML_Options_Data
    {
        /// <summary>
        /// XmlSerializer builds the object through this constructor before filling in stored
        /// values, so an element missing from a file keeps these defaults: measured white on,
        /// measured black off, black target 0, white target 100, no history, reflection options
        /// off.
        /// </summary>
        public XML_Options_Data()
        {
            UsesMeasuredWhite = true;
            // Goes through the alias, so this sets BlackLevelCompensation.
            UseMeasuredBlack = false;
            BlackLevelTarget = 0;
            WhiteLevelTarget = 100;
            HistoryCount = 0;
            this.UsesReflectionOptions = false;
        }

        public XML_CalGamut GamutCoordinates { get; set; }
        public decimal Gamma { get; set; }
        public GammaFormulas GammaFormula { get; set; }
        public bool GrayscaleWindowField { get; set; }
        public string CurrentBitMask { get; set; }
        public CalLevelsFamily CurrentFamily { get; set; }
        public string CurrentGamutBitMask { get; set; }
        public CalLevelsFamily CurrentGamutLevelsFamily { get; set; }
        public XML_GammaDescription CustomGamma { get; set; }
        public string CurrentCubeBitMask { get; set; }
        public CalLevelsFamily CurrentCubeFamily { get; set; }
        public InternalPointCounts CurrentCubeSatPoints { get; set; }
        public CurrentCubeDescription_XML CurrentCubeDescription { get; set; }
        public bool AmbientOffset_Enabled { get; set; }
        public double AmbientOffset_X { get; set; }
        public double AmbientOffset_Y { get; set; }
        public double AmbientOffset_Z { get; set; }
        public bool ScreenOffset_Enabled { get; set; }
        public double ScreenOffset_x { get; set; }
        public double ScreenOffset_y { get; set; }
        public double ScreenOffset_Y { get; set; }
        public bool BlackLevelCompensation { get; set; }

        public Cal.CalIO.SourceSaturationDescription SelectedSaturation { get; set; }
        /// <summary>
        /// Alias of BlackLevelCompensation, sharing one value. Both are public read-write, so both
        /// are saved as separate elements, and on load the one read last decides.
        /// </summary>
        public bool UseMeasuredBlack
        {
            get { return this.BlackLevelCompensation; }
            set { this.BlackLevelCompensation = value; }
        }


        double _BlackLevelTarget;
        /// <summary>
        /// Kept out of the XML; BlackLevelTarget_XML carries the value instead.
        /// </summary>
        [XmlIgnore]
        public double BlackLevelTarget
        {
            get
            {
                return _BlackLevelTarget;
            }
            set
            {
                _BlackLevelTarget = value;
            }
        }
        public string BlackLevelTarget_XML
        {
            get
            {
                // Invariant culture keeps a dot as the decimal mark, so 2.5 saves as "2.5" even
                // where the machine's culture writes "2,5".
                return _BlackLevelTarget.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                double tempValue;
                // An empty or unparsable string leaves the current value in place (0 from the
                // constructor when loading) rather than throwing.
                if (!string.IsNullOrEmpty(value) && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out tempValue))
                {
                    _BlackLevelTarget = tempValue;
                }
            }
        }
        public bool UsesMeasuredWhite { get; set; }

        double _WhiteLevelTarget;
        [XmlIgnore]
        public double WhiteLevelTarget
        {
            get
            {
                return _WhiteLevelTarget;
            }
            set
            {
                _WhiteLevelTarget = value;
            }
        }
        public string WhiteLevelTarget_XML
        {
            get
            {
                return _WhiteLevelTarget.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                double tempValue;
                // As with the black target, bad text keeps the current value, 100 by default.
                if (!string.IsNullOrEmpty(value) && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out tempValue))
                {
                    _WhiteLevelTarget = tempValue;
                }
            }
        }


        public bool GamutWindowField { get; set; }
        public double GamutLevel { get; set; }
        public bool Use100WhiteReference { get; set; }
        public ColorMatchingFunction SPD_ConversionMode { get; set; }
        public bool DeltaECorrected { get; set; }
        public bool DeltaECorrectedGamut { get; set; }
        public bool RGBCorrected { get; set; }
        public bool IsVideoLevel { get; set; }
        public bool Is8Bit { get; set; }


        public XML_CustomColorDefinitionSet CustomColorSet { get; set; }
        public string CGT_Patchset_CSV { get; set; }

        /// <summary>
        /// Each entry is written as its own PropertyInfo element with no wrapper. The empty default
        /// keeps the field from being null on a new instance.
        /// </summary>
        [XmlElement("PropertyInfo")]
        public XmlKeyValueNode[] ReflectionBasedOptions = new XmlKeyValueNode[0];

        public int HistoryCount { get; set; }

        public StimulusUnits StimUnit { get; set; }

        public LumaUnits LumaUnit { get; set; }

        public bool Popups { get; set; }


        public bool PatternAutoSense { get; set; }

        public bool AutoAdvance { get; set; }

        public bool UsesReflectionOptions { get; set; }

    }
}
