namespace ClientPlatform
{
    /// <summary>
    /// Folders the client writes ICC profiles, logs and licence files to.
    /// </summary>
    public class AppPaths
    {
        /// <summary>
        /// When set, the client writes nothing outside these folders (no system colour profile
        /// installs).
        /// </summary>
        public static bool DisableWrites { get; set; }

        public AppPaths(string iccPath, string logPath, string licensePath)
        {
            ICC_Path = iccPath;
            LogPath = logPath;
            LicensePath = licensePath;
        }

        public string ICC_Path { get; private set; }
        public string LogPath { get; private set; }
        public string LicensePath { get; private set; }
    }
}
