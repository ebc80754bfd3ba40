using System.Collections.Generic;

namespace CalAppPlatform
{
    /// <summary>
    /// The paths the loader file names.
    /// </summary>
    public interface ILoaderPaths
    {
        string LoaderFilePath { get; }
        string CommonDirPath { get; }
        string DataFolderPath { get; }
        string LoggingPath { get; }
        string LanguagesSettingsPath { get; }
        string ResourcesXmlPath { get; }
        Dictionary<string, string> AllXmlNodes { get; }
    }
}
