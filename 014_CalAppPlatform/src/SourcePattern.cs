namespace CalAppPlatform
{
    public enum SourcePatternType
    {
        StandardCommandV4,
        CommandRGB,
        ANSI_Command
    }

    /// <summary>
    /// Describes a pattern to send to a signal source together with the luminance range it is
    /// expected to produce.
    /// </summary>
    public interface ISourcePattern
    {
        /// <summary>
        /// Gets the type of the pattern command this ISourcePattern describes
        /// </summary>
        SourcePatternType PatternType { get; }

        /// <summary>
        /// Gets the meta command part of the pattern command
        /// </summary>
        string MetaCommand { get; }
        /// <summary>
        /// Gets the global command which will be executed 
        /// </summary>
        string Command { get; }

        string PatternName { get; }

        bool Is8Bit { get; set; }
        bool IsVideoLevel { get; set; }
        /// <summary>
        /// Is8Bit, IsVideoLevel and CommandWindowSize can be changed after creation, so build the
        /// command string only after they are set.
        /// </summary>
        int CommandWindowSize { get; set; }

        bool IsSpecialty { get; }
        double MinY { get; set; }
        double MaxY { get; set; }
    }

    /// <summary>
    /// Pattern command with a single gray level and per-channel levels.
    /// </summary>
    public interface ISourcePatternCommandV4 : ISourcePattern
    {
        int Level { get; }

        int RedLevel { get; }
        int GreenLevel { get; }
        int BlueLevel { get; }
    }

    public class SourcePattern : ISourcePatternCommandV4, ISourcePattern
    {
        public SourcePatternType PatternType
        {
            get { return SourcePatternType.StandardCommandV4; }
        }
        public string MetaCommand { get; set; }
        public string Command { get; set; }
        private GamutColor _Color;
        public GamutColor Color
        {
            // Each setter below reruns UpdateRGB, so the channel levels always follow the latest
            // Color, Level, Is8Bit and IsVideoLevel, whatever order they are set in.
            get { return _Color; }
            set
            {
                _Color = value;
                UpdateRGB();
            }
        }

        private int _Level;
        public int Level
        {
            get { return _Level; }
            set
            {
                _Level = value;
                UpdateRGB();
            }
        }

        private bool _Is8Bit;
        public bool Is8Bit
        {
            get { return _Is8Bit; }
            set
            {
                _Is8Bit = value;
                UpdateRGB();
            }
        }
        /// <summary>
        /// Defaults to video levels, so the zero channels use the video-level code until this is
        /// set to false.
        /// </summary>
        private bool _IsVideoLevel = true;
        public bool IsVideoLevel
        {
            get { return _IsVideoLevel; }
            set
            {
                _IsVideoLevel = value;
                UpdateRGB();
            }
        }
        public string PatternName { get; set; }
        public int RedLevel { get; private set; }
        public int GreenLevel { get; private set; }
        public int BlueLevel { get; private set; }

        /// <summary>
        /// Sets each channel to either Level or the code for 0%, whose value depends on Is8Bit and
        /// IsVideoLevel. Any colour not listed leaves the three levels unchanged.
        /// </summary>
        private void UpdateRGB()
        {
            // Because this zero depends on both flags, changing Is8Bit or IsVideoLevel after Level
            // recomputes the off channels too.
            int zero = AppUtility.GetBitFromPercent(0, Is8Bit ? 8 : 10, IsVideoLevel);
            switch (Color)
            {
                case GamutColor.Red:
                    RedLevel = Level;
                    GreenLevel = zero;
                    BlueLevel = zero;
                    break;
                case GamutColor.Green:
                    RedLevel = zero;
                    GreenLevel = Level;
                    BlueLevel = zero;
                    break;
                case GamutColor.Blue:
                    RedLevel = zero;
                    GreenLevel = zero;
                    BlueLevel = Level;
                    break;
                case GamutColor.Cyan:
                    RedLevel = zero;
                    GreenLevel = Level;
                    BlueLevel = Level;
                    break;
                case GamutColor.Magenta:
                    RedLevel = Level;
                    GreenLevel = zero;
                    BlueLevel = Level;
                    break;
                case GamutColor.Yellow:
                    RedLevel = Level;
                    GreenLevel = Level;
                    BlueLevel = zero;
                    break;
                // White and Gray give the same three channel levels; they differ only in the Color
                // value kept.
                case GamutColor.White:
                case GamutColor.Gray:
                    RedLevel = Level;
                    GreenLevel = Level;
                    BlueLevel = Level;
                    break;
                default:
                    break;
            }
        }
        public bool IsSpecialty { get; set; }
        public int CommandWindowSize { get; set; }
        public double MinY { get; set; }
        public double MaxY { get; set; }

        public SourcePattern()
        {

        }
    }

    public class RGB_SourcePattern : ISourcePattern
    {
        /// <summary>
        /// A window size of 0 and MaxY 100 are the defaults. Callers set the channel levels
        /// directly, since no colour logic runs here.
        /// </summary>
        public RGB_SourcePattern()
        {
            CommandWindowSize = 0;
            MaxY = 100;
        }

        public SourcePatternType PatternType
        {
            get { return SourcePatternType.CommandRGB; }
        }

        public bool IsSpecialty
        {
            get { return false; }
        }

        public string MetaCommand{ get; set; }
        public string Command
        {
            get { return "CommandRGB"; }
        }
        public string PatternName { get; set; }

        public int RedLevel { get; set; }
        public int GreenLevel { get; set; }
        public int BlueLevel { get; set; }
        public bool Is8Bit { get; set; }
        public bool IsVideoLevel { get; set; }
        public int CommandWindowSize { get; set; }
        public double ActualWindowSize { get; set; }
        public double Apl { get; set; }
        public bool Interpolated { get; set; }
        public bool IsUniformity { get; set; }
        public int Rows { get; set; }
        public int Cols { get; set; }
        public double MinY { get; set; }
        public double MaxY { get; set; }
    }
}
