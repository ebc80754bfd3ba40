using System.IO;
using System.Threading;
using CalAppPlatform;

// The tests start the hardware wrappers behind the factories' licence checks, which the stand-in engine refuses.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CalTests")]

namespace Cal.CalIO
{
	/// <summary>
	/// Starts the engine on a platform: the platform's loader, log writer, licensing and hardware
	/// factory, the configuration read through the loader paths, and the UI thread's
	/// synchronisation context. The last one made is Instance.
	/// </summary>
	public partial class Bootstrapper
	{
		public Bootstrapper(PlatformBootstrapper platform, SynchronizationContext uiContext)
		{
			Platform = platform;
			CalUISync.Instance.UISync = uiContext;
			AppLogger.SetLogWriter(platform.LogWriter);
			ConfigManager = new ConfigurationManager(platform.LoaderPaths, platform.QuerySerialPorts);
			BaseOptions.OptionsDataSource = ConfigManager;
			Instance = this;
		}

		public static Bootstrapper Instance { get; private set; }

		public PlatformBootstrapper Platform { get; private set; }
		public ConfigurationManager ConfigManager { get; private set; }
		public ICalLoader Loader { get { return Platform.Loader; } }
		public ICalLicensing LicenseControler { get { return Platform.LicenseControler; } }
		public ICalQuerySerialPorts SerialPorts { get { return Platform.QuerySerialPorts; } }
		internal IHardwareFactorySource FactorySource { get { return Platform.FactorySource; } }

		public ContextManager GetNewContextManager(IUserInteraction userPrompt)
		{
			return new ContextManager(this, userPrompt);
		}

		/// <summary>
		/// A folder the running engine's loader file names; created when missing.
		/// </summary>
		public static string GetSpecialPath(CalMAN_Directories directory)
		{
			string path = "";
			switch (directory)
			{
				case CalMAN_Directories.LoggingDirectory:
					path = Instance.Platform.LoaderPaths.LoggingPath;
					break;
			}
			if (path != "" && !Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			return path;
		}
	}

	/// <summary>
	/// Folders GetSpecialPath gives.
	/// </summary>
	public enum CalMAN_Directories
	{
		LoggingDirectory,
	}
}
