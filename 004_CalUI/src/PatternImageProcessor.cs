using System.IO;

namespace CalUI
{
    /// <summary>
    /// Where the images of HDR patterns are kept while SaveHDR is on; with it off (the default) the
    /// folder left by an earlier run is removed at start.
    /// </summary>
    public static class PatternImageProcessor
    {
        public static bool SaveHDR { get; set; }

        public static string SaveHDR_Path
        {
            get { return Path.Combine(Path.GetTempPath(), "CalUI_HDR_Patterns"); }
        }
    }
}
