using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using CalAppPlatform;

namespace Cal.CalIO
{
	/// <summary>
	/// The loader file: an XML file whose root holds one element per path, named by its key
	/// (METERS, SOURCES, SETTINGS, REPORTS, ...). Relative paths are taken from the loader file's
	/// folder; a relative loader path is taken from the program's folder.
	/// </summary>
	public class LoaderInfo : ILoaderPaths
	{
		public LoaderInfo(string loaderFilePath)
		{
			if (!Path.IsPathRooted(loaderFilePath))
			{
				loaderFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, loaderFilePath);
			}
			LoaderFilePath = Path.GetFullPath(loaderFilePath);
			string baseDir = Path.GetDirectoryName(LoaderFilePath);

			AllXmlNodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (XElement node in XDocument.Load(LoaderFilePath).Root.Elements())
			{
				string value = Environment.ExpandEnvironmentVariables(node.Value.Trim()).Replace('\\', Path.DirectorySeparatorChar);
				AllXmlNodes[node.Name.LocalName.ToUpperInvariant()] = Path.Combine(baseDir, value);
			}
		}

		public string LoaderFilePath { get; private set; }
		public Dictionary<string, string> AllXmlNodes { get; private set; }

		public string CommonDirPath { get { return GetNode("COMMON"); } }
		public string DataFolderPath { get { return GetNode("DATA"); } }
		public string LoggingPath { get { return GetNode("LOGGING"); } }
		public string LanguagesSettingsPath { get { return GetNode("LANGUAGES"); } }
		public string ResourcesXmlPath { get { return GetNode("RESOURCES"); } }
		public string MetersXmlPath { get { return GetNode("METERS"); } }
		public string SourcesXmlPath { get { return GetNode("SOURCES"); } }
		public string DisplaysXmlPath { get { return GetNode("DISPLAYS"); } }
		public string LevelsXmlPath { get { return GetNode("LEVELS"); } }
		public string CubesXmlPath { get { return GetNode("CUBES"); } }
		public string ChartsXmlPath { get { return GetNode("CHARTS"); } }
		public string UsersXmlPath { get { return GetNode("USERS"); } }
		public string DB_ConnString { get { return GetNode("DB"); } }

		private string GetNode(string key)
		{
			string value;
			return AllXmlNodes.TryGetValue(key, out value) ? value : "";
		}
	}
}
