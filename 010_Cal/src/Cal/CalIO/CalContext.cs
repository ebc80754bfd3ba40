using System.ComponentModel;
using CalAppPlatform;
using CalWinCOM;

namespace Cal.CalIO
{
	/// <summary>
	/// One calibration context: options, data, user prompt and the hardware (meter, pattern
	/// source, display) its IO runs on. Made by ContextManager.GetNewContext; it starts on the
	/// manager's current hardware.
	/// </summary>
	public class CalContext : IHardwareConsumer
	{
		private MeterHardwareResponse meterResponse;
		private SourceHardwareResponse sourceResponse;
		private DisplayHardwareResponse displayResponse;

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
