using System.ComponentModel;

namespace Cal.CalIO
{
    /// <summary>
    /// The run settings an options set uses until the application gives its own
    /// (BaseOptions.UI_OptionsSource): single pass, percent stimulus, cd/m².
    /// </summary>
    public class UI_OptionsDefaults : IUI_OptionsSource
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public bool AllowMultiPass { get; set; }
        public int MultiPassCount { get; set; } = 1;
        public double MaxDeltaE { get; set; } = 1.0;
        public bool AdaptiveReads { get; set; }
        public bool SameSessionRangeFinderOffsets { get; set; }
        public bool ShowInformationPages { get; set; }
        public bool Overscan { get; set; }
        public bool SV_8_Bit { get; set; } = true;
        public bool UseSoftwareCMF { get; set; }
        public ColorMatchingFunction SPD_ConversionMode { get; set; }
        public StimulusUnits StimulusUnit { get; set; } = StimulusUnits.percent;
        public LumaUnits LumaUnit { get; set; } = LumaUnits.cdm;
        public double CubeLuminanceHeadRoomLimit { get; set; } = 1.0;
        public bool DisplayWhiteOnStart { get; set; }
        public bool AutoAdvance { get; set; } = true;
        public bool PatternAutoSense { get; set; }
        public bool EnablePatternInsertion { get; set; }
        public bool EnablePatternInsertion_PCount { get; set; }
        public UniformityReadDirections UniformityReadDirection { get; set; }
        public int DataSetSegmentSize { get; set; } = 500;
    }
}
