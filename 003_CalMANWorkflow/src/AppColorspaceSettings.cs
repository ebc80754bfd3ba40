using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The application's run and display preferences that the engine reads through
    /// IUI_OptionsSource. Saved in the settings file; every change raises PropertyChanged, which
    /// saves the file.
    /// </summary>
    public class AppColorspaceSettings : IUI_OptionsSource, INotifyPropertyChanged
    {
        private bool _AllowMultiPass;
        [XmlAttribute]
        public bool AllowMultiPass { get { return _AllowMultiPass; } set { Set(ref _AllowMultiPass, value, "AllowMultiPass"); } }

        private int _MultiPassCount = 1;
        [XmlAttribute]
        public int MultiPassCount { get { return _MultiPassCount; } set { Set(ref _MultiPassCount, value, "MultiPassCount"); } }

        private double _MaxDeltaE = 1.0;
        [XmlAttribute]
        public double MaxDeltaE { get { return _MaxDeltaE; } set { Set(ref _MaxDeltaE, value, "MaxDeltaE"); } }

        private bool _AdaptiveReads;
        [XmlAttribute]
        public bool AdaptiveReads { get { return _AdaptiveReads; } set { Set(ref _AdaptiveReads, value, "AdaptiveReads"); } }

        private bool _SameSessionRangeFinderOffsets;
        [XmlAttribute]
        public bool SameSessionRangeFinderOffsets { get { return _SameSessionRangeFinderOffsets; } set { Set(ref _SameSessionRangeFinderOffsets, value, "SameSessionRangeFinderOffsets"); } }

        private bool _ShowInformationPages;
        [XmlAttribute]
        public bool ShowInformationPages { get { return _ShowInformationPages; } set { Set(ref _ShowInformationPages, value, "ShowInformationPages"); } }

        private bool _Overscan;
        [XmlAttribute]
        public bool Overscan { get { return _Overscan; } set { Set(ref _Overscan, value, "Overscan"); } }

        private bool _SV_8_Bit = true;
        [XmlAttribute]
        public bool SV_8_Bit { get { return _SV_8_Bit; } set { Set(ref _SV_8_Bit, value, "SV_8_Bit"); } }

        private bool _AutoAdvance = true;
        [XmlAttribute]
        public bool AutoAdvance { get { return _AutoAdvance; } set { Set(ref _AutoAdvance, value, "AutoAdvance"); } }

        private double _CubeLuminanceHeadRoomLimit = 1.0;
        [XmlAttribute]
        public double CubeLuminanceHeadRoomLimit { get { return _CubeLuminanceHeadRoomLimit; } set { Set(ref _CubeLuminanceHeadRoomLimit, value, "CubeLuminanceHeadRoomLimit"); } }

        private int _DataSetSegmentSize = 500;
        [XmlAttribute]
        public int DataSetSegmentSize { get { return _DataSetSegmentSize; } set { Set(ref _DataSetSegmentSize, value, "DataSetSegmentSize"); } }

        private bool _DisplayWhiteOnStart;
        [XmlAttribute]
        public bool DisplayWhiteOnStart { get { return _DisplayWhiteOnStart; } set { Set(ref _DisplayWhiteOnStart, value, "DisplayWhiteOnStart"); } }

        private bool _EnablePatternInsertion;
        [XmlAttribute]
        public bool EnablePatternInsertion { get { return _EnablePatternInsertion; } set { Set(ref _EnablePatternInsertion, value, "EnablePatternInsertion"); } }

        private bool _EnablePatternInsertion_PCount;
        [XmlAttribute]
        public bool EnablePatternInsertion_PCount { get { return _EnablePatternInsertion_PCount; } set { Set(ref _EnablePatternInsertion_PCount, value, "EnablePatternInsertion_PCount"); } }

        private LumaUnits _LumaUnit = LumaUnits.cdm;
        [XmlAttribute]
        public LumaUnits LumaUnit { get { return _LumaUnit; } set { Set(ref _LumaUnit, value, "LumaUnit"); } }

        private StimulusUnits _StimulusUnit = StimulusUnits.percent;
        [XmlAttribute]
        public StimulusUnits StimulusUnit { get { return _StimulusUnit; } set { Set(ref _StimulusUnit, value, "StimulusUnit"); } }

        private bool _PatternAutoSense;
        [XmlAttribute]
        public bool PatternAutoSense { get { return _PatternAutoSense; } set { Set(ref _PatternAutoSense, value, "PatternAutoSense"); } }

        private UniformityReadDirections _UniformityReadDirection = UniformityReadDirections.TopToBottom;
        [XmlAttribute]
        public UniformityReadDirections UniformityReadDirection { get { return _UniformityReadDirection; } set { Set(ref _UniformityReadDirection, value, "UniformityReadDirection"); } }

        private bool _UseSoftwareCMF;
        [XmlAttribute]
        public bool UseSoftwareCMF { get { return _UseSoftwareCMF; } set { Set(ref _UseSoftwareCMF, value, "UseSoftwareCMF"); } }

        private ColorMatchingFunction _SPD_ConversionMode = ColorMatchingFunction.StandardObserver_2_Degree;
        [XmlAttribute]
        public ColorMatchingFunction SPD_ConversionMode { get { return _SPD_ConversionMode; } set { Set(ref _SPD_ConversionMode, value, "SPD_ConversionMode"); } }

        public event PropertyChangedEventHandler PropertyChanged;

        void Set<T>(ref T field, T value, string propertyName)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
    }
}
