using System.ComponentModel;
using System.Drawing;
using CalAppPlatform;
using CalWinCOM;

namespace Cal.CalIO
{
	/// <summary>
	/// One calibration context: options, data, user prompt and the hardware (meter, pattern
	/// source, display) its IO runs on. Made by ContextManager.GetNewContext; it starts on the
	/// manager's current hardware.
	/// </summary>
	public class CalContext : IHardwareConsumer, IContextInfo
	{
		private MeterHardwareResponse meterResponse;
		private SourceHardwareResponse sourceResponse;
		private DisplayHardwareResponse displayResponse;
		private string name;
		private Color legendColor;

		public event PropertyChangedEventHandler PropertyChanged;

		internal CalContext(ContextManager manager, IOptions options, IUserInteraction userPrompt)
		{
			Manager = manager;
			Options = options;
			UserPrompt = userPrompt;
			Data = new CalData(options);
			meterResponse = manager.MeterResponse;
			sourceResponse = manager.SourceResponse;
			displayResponse = manager.DisplayResponse;
		}

		public ContextManager Manager { get; private set; }

		/// <summary>
		/// Takes the manager's current source again, after this context was given another.
		/// </summary>
		public void SyncSource()
		{
			SourceResponse = Manager.SourceResponse;
		}
		public IOptions Options { get; private set; }
		public CalData Data { get; private set; }
		public IUserInteraction UserPrompt { get; private set; }

		public MeterHardwareResponse MeterResponse
		{
			get { return meterResponse; }
			set { meterResponse = value; OnPropertyChanged("MeterResponse"); OnPropertyChanged("Meter"); }
		}

		public SourceHardwareResponse SourceResponse
		{
			get { return sourceResponse; }
			set { sourceResponse = value; OnPropertyChanged("SourceResponse"); OnPropertyChanged("Source"); }
		}

		public DisplayHardwareResponse DisplayResponse
		{
			get { return displayResponse; }
			set { displayResponse = value; OnPropertyChanged("DisplayResponse"); OnPropertyChanged("Display"); }
		}

		public CalMeter Meter { get { return meterResponse?.Meter; } }
		public CalPatternSource Source { get { return sourceResponse?.Source; } }
		public CalDisplay Display { get { return displayResponse?.Display; } }

		public ICalDataSourceProvider MeterData { get { return meterResponse; } }
		public ICalDataSourceProvider SourceData { get { return sourceResponse; } }
		public ICalDataSourceProvider DisplayData { get { return displayResponse; } }
		public DisplayControls InteractiveControls { get { return Display?.Controls; } }

		public Color LegendColor
		{
			get { return legendColor; }
			set { legendColor = value; OnPropertyChanged("LegendColor"); }
		}

		public string Name
		{
			get { return name; }
			set { name = value; OnPropertyChanged("Name"); }
		}

		public bool RestoreSerializedData(XML_ContextData PersistedData, int pos)
		{
			return RestoreSerializedData(PersistedData, true, pos);
		}

		/// <summary>
		/// Takes the saved name and data sets, and the options when RestoreOptions is set; the
		/// hardware stays what it is. pos is the place of the context among its siblings and is
		/// not used here.
		/// </summary>
		public bool RestoreSerializedData(XML_ContextData PersistedData, bool RestoreOptions, int pos)
		{
			if (PersistedData == null)
				return false;
			bool restored = true;
			Name = PersistedData.Name;
			if (RestoreOptions && PersistedData.ContextOptions != null)
				restored &= Options.RestoreSerializedData(PersistedData.ContextOptions);
			if (PersistedData.DataSets != null)
				restored &= Data.RestoreSerializedData(PersistedData.DataSets);
			return restored;
		}

		/// <summary>
		/// The name, options and data sets, with the current fields of the meter, source and
		/// display, which a report context shows in their place.
		/// </summary>
		public XML_ContextData GetSerializedData()
		{
			return new XML_ContextData
			{
				Name = Name,
				ContextOptions = Options.GetSerializedData(),
				DataSets = Data.GetSerializedData(),
				MeterDataSource = XML_HardwareDataSource.FromProvider(MeterData),
				SourceDataSource = XML_HardwareDataSource.FromProvider(SourceData),
				DisplayDataSource = XML_HardwareDataSource.FromProvider(DisplayData)
			};
		}

		public void ClearData()
		{
			Data.ClearData();
		}

		/// <summary>
		/// Set to stop the running command; the IO loops poll it.
		/// </summary>
		public bool IOCancled { get; set; }

		public bool HardwareInIO { get; private set; }

		/// <summary>
		/// A pausable read loop resets Pause and waits on it when PauseRequested is set; setting
		/// Pause resumes it.
		/// </summary>
		public bool PauseRequested { get; set; }
		public System.Threading.ManualResetEvent Pause { get; } = new System.Threading.ManualResetEvent(true);

		/// <summary>
		/// Commits the display's held-back control changes; forceUpdate commits even when none are held.
		/// </summary>
		public bool DoDisplayCommit(bool forceUpdate)
		{
			return Display.DoFullUpdates(forceUpdate);
		}

		/// <summary>
		/// Holds the meter and the source for this thread until UnLock, so no other IO reaches them.
		/// </summary>
		public void Lock()
		{
			System.Threading.Monitor.Enter(Meter.SyncRoot);
			System.Threading.Monitor.Enter(Source.SyncRoot);
		}

		public void UnLock()
		{
			System.Threading.Monitor.Exit(Source.SyncRoot);
			System.Threading.Monitor.Exit(Meter.SyncRoot);
		}

		internal void SetInIO(bool inIO)
		{
			HardwareInIO = inIO;
			OnPropertyChanged("HardwareInIO");
		}

		/// <summary>
		/// A new instance of the engine's colour library.
		/// </summary>
		public CalColorLibCOM GetColorLibCOM()
		{
			return new CalColorLibCOM();
		}

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
