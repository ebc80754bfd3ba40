using CalAppPlatform;

namespace ClientPlatform
{
    /// <summary>
    /// A gradient from the start colour to the end colour in the given number of steps, drawn as
    /// Splits bands.
    /// </summary>
    public class GradientPattern : ISourcePattern
    {
        public GradientPattern()
        {
            Is8Bit = true;
            MaxY = 100;
        }

        public int Start_Red { get; set; }
        public int Start_Green { get; set; }
        public int Start_Blue { get; set; }
        public int End_Red { get; set; }
        public int End_Green { get; set; }
        public int End_Blue { get; set; }
        public int Steps { get; set; }
        public int Splits { get; set; }

        public SourcePatternType PatternType { get { return SourcePatternType.StandardCommandV4; } }
        public string MetaCommand { get { return "GRADIENT"; } }
        public string Command { get { return "GRADIENT"; } }
        public string PatternName { get { return "Gradient"; } }
        public bool Is8Bit { get; set; }
        public bool IsVideoLevel { get; set; }
        public int CommandWindowSize { get; set; }
        public bool IsSpecialty { get { return true; } }
        public double MinY { get; set; }
        public double MaxY { get; set; }
    }

    /// <summary>
    /// The AAPM TG18 display test patterns (names as the pattern files spell them, '-' as '_').
    /// </summary>
    public enum DicomPatternID
    {
        QC, BR, CT, MP, AD, AFC, CX, PQC, LPH, LPV, GQ, GQN, GQS,
        UN10, UN80, UNL10, UNL80,
        LN12_01, LN12_02, LN12_03, LN12_04, LN12_05, LN12_06, LN12_07, LN12_08, LN12_09,
        LN12_10, LN12_11, LN12_12, LN12_13, LN12_14, LN12_15, LN12_16, LN12_17, LN12_18
    }
}
