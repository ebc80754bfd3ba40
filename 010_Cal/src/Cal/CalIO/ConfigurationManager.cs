using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using CalAppPlatform;
using Valmenex.LorneBex;

namespace Cal.CalIO
{
	/// <summary>
	/// Per-user folders and files named by the loader file (SETTINGS, REPORTS, CDFXS, WORKFLOWS).
	/// The folders are created when missing.
	/// </summary>
	public class UsersInfo
	{
		internal UsersInfo(LoaderInfo loaderInfo)
		{
			AllXmlNodes = loaderInfo.AllXmlNodes;
			foreach (string dir in new[] { ReportsDirPath, CDFX_DirPath, WorkflowDirPath })
			{
				if (dir != "" && !Directory.Exists(dir))
				{
					Directory.CreateDirectory(dir);
				}
			}
		}

		public Dictionary<string, string> AllXmlNodes { get; private set; }
		public string SettingsFilePath { get { return GetNode("SETTINGS"); } }
		public string ReportsDirPath { get { return GetNode("REPORTS"); } }
		public string CDFX_DirPath { get { return GetNode("CDFXS"); } }
		public string WorkflowDirPath { get { return GetNode("WORKFLOWS"); } }

		private string GetNode(string key)
		{
			string value;
			return AllXmlNodes.TryGetValue(key, out value) ? value : "";
		}
	}

	/// <summary>
	/// The supported hardware lists and the user paths, read from the files the loader file names.
	/// </summary>
	public class ConfigurationManager : IOptionsDataSource
	{
		private ICalQuerySerialPorts serialPorts;

		internal ConfigurationManager(ILoaderPaths loaderPaths, ICalQuerySerialPorts serialPorts)
		{
			this.serialPorts = serialPorts;
			LoaderFileInfo = loaderPaths as LoaderInfo ?? new LoaderInfo(loaderPaths.LoaderFilePath);
			UsersFileInfo = new UsersInfo(LoaderFileInfo);

			SupportedMeters = new Dictionary<int, MeterDeviceInfo>();
			MetersRoot meters = Read<MetersRoot>(LoaderFileInfo.MetersXmlPath);
			if (meters != null && meters.Device != null)
			{
				foreach (MeterDeviceInfo meter in meters.Device)
				{
					SupportedMeters[meter.MeterTypeID] = meter;
				}
			}

			SupportedSources = new Dictionary<string, SourceDeviceInfo>();
			SourcesRoot sources = Read<SourcesRoot>(LoaderFileInfo.SourcesXmlPath);
			if (sources != null && sources.Device != null)
			{
				foreach (SourceDeviceInfo source in sources.Device)
				{
					SupportedSources[source.Key] = source;
				}
				SourceSaturations.AddRange(sources.Saturations);
			}

			CalLevelsFamily[] levels = Read<CalLevelsFamily[]>(LoaderFileInfo.LevelsXmlPath, "Levels");
			LevelFamilies.AddRange(levels ?? new CalLevelsFamily[0]);
			cubeDescriptions.AddRange(Read<CubeDescription_XML[]>(LoaderFileInfo.CubesXmlPath, "CubeDescriptions") ?? new CubeDescription_XML[0]);

			SupportedDisplays = new Dictionary<string, DisplayDeviceInfo>();
			foreach (string patchSet in CGTPatchSets.Keys)
			{
				colorSets.Add(new CustomColorDefinitionSet(Path.Combine(Path.GetDirectoryName(LoaderFileInfo.DisplaysXmlPath), patchSet + ".csv"), false));
			}
			DisplaysRoot displays = Read<DisplaysRoot>(LoaderFileInfo.DisplaysXmlPath);
			if (displays != null && displays.Device != null)
			{
				foreach (DisplayDeviceInfo display in displays.Device)
				{
					display.ActiveDatapoints = display.DatapointsOriginal;
					display.ActiveCubeDatapoints = display.CubeDatapoints;
					SupportedDisplays[display.Key] = display;
				}
			}
		}

		public LoaderInfo LoaderFileInfo { get; private set; }
		public UsersInfo UsersFileInfo { get; private set; }

		/// <summary>
		/// Meters by their type ID.
		/// </summary>
		public Dictionary<int, MeterDeviceInfo> SupportedMeters { get; private set; }
		/// <summary>
		/// Sources and displays by their key.
		/// </summary>
		public Dictionary<string, SourceDeviceInfo> SupportedSources { get; private set; }
		public Dictionary<string, DisplayDeviceInfo> SupportedDisplays { get; private set; }
		/// <summary>
		/// The named saturation tables the sources file lists.
		/// </summary>
		public List<SourceSaturationDescription> SourceSaturations { get; } = new List<SourceSaturationDescription>();

		/// <summary>
		/// The CGT patch sets: the .csv files beside the displays file, by their name.
		/// </summary>
		public Dictionary<string, string> CGTPatchSets
		{
			get
			{
				return Directory.GetFiles(Path.GetDirectoryName(LoaderFileInfo.DisplaysXmlPath), "*.csv")
					.Select(Path.GetFileNameWithoutExtension).ToDictionary(name => name, name => name, StringComparer.OrdinalIgnoreCase);
			}
		}

		/// <summary>
		/// Level families made while running (automatic calibration levels).
		/// </summary>
		public List<CalLevelsFamily> LevelFamilies { get; } = new List<CalLevelsFamily>();

		public void AddLevelFamily(CalLevelsFamily levelFamily)
		{
			LevelFamilies.Add(levelFamily);
			SupportedLevelsUpdated?.Invoke(this, EventArgs.Empty);
		}

		#region IOptionsDataSource: the catalogue options pick their levels, gamuts, gammas and colour sets from
		private List<CalGamut> gamuts = new List<CalGamut>();
		private List<CustomGammaSpline> gammas = new List<CustomGammaSpline>();
		private List<CustomColorDefinitionSet> colorSets = new List<CustomColorDefinitionSet>();
		private List<CubeDescription_XML> cubeDescriptions = new List<CubeDescription_XML>();

		public event EventHandler SupportedLevelsUpdated;
		public event EventHandler SupportedGamutsUpdated;

		public System.Collections.ObjectModel.ReadOnlyCollection<CalGamut> SupportedGamuts { get { return gamuts.AsReadOnly(); } }
		public System.Collections.ObjectModel.ReadOnlyCollection<CalGamut> SupportedDolbyVisionGamuts { get { return new List<CalGamut>().AsReadOnly(); } }
		public System.Collections.ObjectModel.ReadOnlyCollection<CalLevelsFamily> SupportedLevelOptions { get { return LevelFamilies.AsReadOnly(); } }
		public System.Collections.ObjectModel.ReadOnlyCollection<CubeDescription_XML> SupportedCubeDescriptions { get { return cubeDescriptions.AsReadOnly(); } }
		public System.Collections.ObjectModel.ReadOnlyCollection<CustomGammaSpline> SupportedGammas { get { return gammas.AsReadOnly(); } }
		public System.Collections.ObjectModel.ReadOnlyCollection<CustomColorDefinitionSet> CustomColorSets { get { return colorSets.AsReadOnly(); } }

		public bool AddGamma(CustomGammaSpline newGamma) { gammas.Add(newGamma); return true; }
		public bool AddColorSet(CustomColorDefinitionSet newColorSet) { colorSets.Add(newColorSet); return true; }
		public bool AddColorGamut(CalGamut newGamut)
		{
			gamuts.Add(newGamut);
			SupportedGamutsUpdated?.Invoke(this, EventArgs.Empty);
			return true;
		}
		bool IOptionsDataSource.AddLevelFamily(CalLevelsFamily newLevelFamily)
		{
			AddLevelFamily(newLevelFamily);
			return true;
		}
		#endregion

		/// <summary>
		/// The serial ports of the machine by name ("COM1" is bit 0 of the platform's port mask);
		/// with includeAuto, first an automatic entry with port number 0.
		/// </summary>
		public Dictionary<string, int> SerialPorts(bool includeAuto)
		{
			Dictionary<string, int> ports = new Dictionary<string, int>();
			if (includeAuto)
			{
				ports.Add(Localizer.LOC("AUTO"), 0);
			}
			int mask = serialPorts.SerialPorts;
			for (int bit = 0; bit < 31; bit++)
			{
				if ((mask & (1 << bit)) != 0)
				{
					ports.Add("COM" + (bit + 1), bit + 1);
				}
			}
			return ports;
		}

		/// <summary>
		/// Takes a targets file into the options: its gamut (with gamma) when it has coordinates,
		/// and its white (MaxY) and black (MinY) luminance targets where it gives them.
		/// </summary>
		public static void ImportTarget(FullColorspaceTargets_XML targets, OptionsMaster options)
		{
			FullColorspaceTargets imported = new FullColorspaceTargets(targets);
			if (imported.Gamut != null)
			{
				options.GamutCoordinates = imported.Gamut;
			}
			if (imported.MaxY.HasValue)
			{
				options.WhiteLevelTarget = imported.MaxY.Value;
			}
			if (imported.MinY.HasValue)
			{
				options.BlackLevelTarget = imported.MinY.Value;
			}
		}

		/// <summary>
		/// The options' gamut, gamma formula (name and exponent, which ImportTarget puts on a gamut
		/// that has none) and white and black luminance targets, as a targets file holds them.
		/// </summary>
		public static FullColorspaceTargets_XML ExportTargets(OptionsMaster options)
		{
			XML_GammaFormula gammaFormula = new XML_GammaFormula() { GammaFormulaName = options.GammaFormula.ToString() };
			gammaFormula.GammaFormulaData.Add(new XML_GammaFormula_Data(XML_GammaFormula_Data.ExponentKey, options.Gamma.ToString(System.Globalization.CultureInfo.InvariantCulture)));
			return new FullColorspaceTargets_XML()
			{
				Gamut = options.GamutCoordinates.GetXMLData(),
				GammaFormula = gammaFormula,
				MaxY = options.WhiteLevelTarget,
				MinY = options.BlackLevelTarget
			};
		}

		/// <summary>
		/// A missing list file gives an empty list.
		/// </summary>
		private static T Read<T>(string path, string root = null) where T : class
		{
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				AppLogger.LogMessage(LoggingCategory.Error, "Hardware list not found: " + path);
				return null;
			}
			using (FileStream stream = File.OpenRead(path))
			{
				return (T)(root == null ? new XmlSerializer(typeof(T)) : new XmlSerializer(typeof(T), new XmlRootAttribute(root))).Deserialize(stream);
			}
		}
	}
}
