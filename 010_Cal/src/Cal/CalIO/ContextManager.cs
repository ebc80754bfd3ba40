using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CalAppPlatform;

namespace Cal.CalIO
{
	/// <summary>
	/// Connects meters, pattern sources and displays through their factories and hands out
	/// contexts on the current ones. Setting a current response passes it to every context.
	/// </summary>
	public class ContextManager : INotifyPropertyChanged
	{
		private Bootstrapper loader;
		private IUserInteraction userPrompt;
		private List<CalContext> contexts = new List<CalContext>();
		private List<MeterHardwareResponse> meterResponses = new List<MeterHardwareResponse>();
		private List<SourceHardwareResponse> sourceResponses = new List<SourceHardwareResponse>();
		private List<DisplayHardwareResponse> displayResponses = new List<DisplayHardwareResponse>();
		private MeterHardwareResponse meterResponse;
		private SourceHardwareResponse sourceResponse;
		private DisplayHardwareResponse displayResponse;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Starts on the first display and the first source of the supported lists and on the
		/// virtual meter, so a context always has a meter, a display and a source until others are
		/// added.
		/// </summary>
		internal ContextManager(Bootstrapper loader, IUserInteraction userPrompt)
		{
			this.loader = loader;
			this.userPrompt = userPrompt;
			DisplayDeviceInfo display = loader.ConfigManager.SupportedDisplays.Values.FirstOrDefault();
			if (display != null)
			{
				AddDisplay(new DisplayInitObject(display.Key, 0, display));
			}
			SourceDeviceInfo source = loader.ConfigManager.SupportedSources.Values.FirstOrDefault();
			if (source != null)
			{
				AddSource(new SourceInitObject(source.Key, 0, source));
			}
			MeterDeviceInfo meter;
			if (loader.ConfigManager.SupportedMeters.TryGetValue(CalMeter.VirtualMeterTypeID, out meter))
			{
				AddMeter(new MeterInitObject(meter.MeterTypeID, "12345678", meter));
			}
		}

		#region Contexts
		public CalContext GetNewContext(IOptionParent options)
		{
			CalContext context = new CalContext(this, options, userPrompt);
			lock (contexts)
			{
				contexts.Add(context);
			}
			return context;
		}

		/// <summary>
		/// A context without hardware for a report, empty or restored from saved context data.
		/// </summary>
		public ReportContext GetNewReportContext(IOptionParent options)
		{
			return new ReportContext(options);
		}

		public ReportContext GetNewReportContext(IOptionParent options, XML_ContextData contextData)
		{
			ReportContext context = new ReportContext(options);
			if (contextData != null)
			{
				context.RestoreSerializedData(contextData, 0);
			}
			return context;
		}

		/// <summary>
		/// Does not cancel the context's IO: a caller that means to cancel does so first.
		/// </summary>
		public void RemoveContext(CalContext context)
		{
			lock (contexts)
			{
				contexts.Remove(context);
			}
		}
		#endregion

		#region Current hardware
		public MeterHardwareResponse MeterResponse
		{
			get { return meterResponse; }
			set
			{
				meterResponse = value;
				ForEachContext(context => context.MeterResponse = value);
				OnPropertyChanged("MeterResponse");
			}
		}

		public SourceHardwareResponse SourceResponse
		{
			get { return sourceResponse; }
			set
			{
				sourceResponse = value;
				ForEachContext(context => context.SourceResponse = value);
				OnPropertyChanged("SourceResponse");
			}
		}

		public DisplayHardwareResponse DisplayResponse
		{
			get { return displayResponse; }
			set
			{
				displayResponse = value;
				ForEachContext(context => context.DisplayResponse = value);
				OnPropertyChanged("DisplayResponse");
			}
		}

		public MeterHardwareResponse[] ConnectedMeterResponses { get { lock (meterResponses) return meterResponses.ToArray(); } }
		public SourceHardwareResponse[] ConnectedSourceResponses { get { lock (sourceResponses) return sourceResponses.ToArray(); } }
		public DisplayHardwareResponse[] ConnectedDisplayResponses { get { lock (displayResponses) return displayResponses.ToArray(); } }
		#endregion

		#region Meters
		/// <summary>
		/// Connects the meter (or finds it connected already) and lists it among the connected
		/// meters; the first meter added becomes the current one.
		/// </summary>
		public MeterHardwareResponse AddMeter(MeterInitObject meterInit)
		{
			CalMeter meter = CalMeterFactory.GetMeter(meterInit);
			MeterHardwareResponse response;
			lock (meterResponses)
			{
				response = meterResponses.FirstOrDefault(item => item.Meter == meter);
				if (response == null)
				{
					response = new MeterHardwareResponse(meter);
					meterResponses.Add(response);
				}
			}
			if (meterResponse == null)
			{
				MeterResponse = response;
			}
			OnPropertyChanged("ConnectedMeterResponses");
			return response;
		}

		public void RemoveMeter(MeterHardwareResponse response)
		{
			lock (meterResponses)
			{
				meterResponses.Remove(response);
			}
			if (meterResponse == response)
			{
				MeterResponse = meterResponses.FirstOrDefault();
			}
			CalMeterFactory.RemoveMeter(response.Meter);
			OnPropertyChanged("ConnectedMeterResponses");
		}

		/// <summary>
		/// Adds the meters found on USB. The inventory lists one meter a line (or separated by
		/// ';') as "meter type ID,serial".
		/// </summary>
		public MeterHardwareResponse[] GetMetersUSB()
		{
			return AddInventory(loader.FactorySource.InventoryMetersUSB());
		}

		/// <summary>
		/// Adds the maker's meters, the built-in sensor among them, which are found on USB.
		/// </summary>
		public MeterHardwareResponse[] GetMetersHP()
		{
			return GetMetersUSB();
		}

		public MeterHardwareResponse[] GetMetersSerial(int manufacturerMask, int portNumber)
		{
			return AddInventory(loader.FactorySource.InventoryMeterSerial(manufacturerMask, portNumber));
		}

		/// <summary>
		/// Stops a meter search that is running.
		/// </summary>
		public void CancelMeterConnect()
		{
			loader.FactorySource.CancelMeterConnect();
		}

		private MeterHardwareResponse[] AddInventory(string inventory)
		{
			List<MeterHardwareResponse> found = new List<MeterHardwareResponse>();
			foreach (string entry in (inventory ?? "").Split(new[] { ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] parts = entry.Split(',');
				int meterTypeID;
				MeterDeviceInfo info;
				if (parts.Length < 2 || !int.TryParse(parts[0].Trim(), out meterTypeID) || !loader.ConfigManager.SupportedMeters.TryGetValue(meterTypeID, out info))
				{
					AppLogger.LogMessage(LoggingCategory.Error, "Unknown meter in inventory: " + entry);
					continue;
				}
				found.Add(AddMeter(new MeterInitObject(meterTypeID, parts[1].Trim(), info)));
			}
			return found.ToArray();
		}
		#endregion

		#region Sources
		/// <summary>
		/// Connects the source; null when it did not connect. The first source added becomes the
		/// current one.
		/// </summary>
		public SourceHardwareResponse AddSource(SourceInitObject sourceInit)
		{
			CalPatternSource source = CalPatternSourceFactory.FindOrAddSource(sourceInit);
			if (source == null)
			{
				return null;
			}
			SourceHardwareResponse response;
			lock (sourceResponses)
			{
				response = sourceResponses.FirstOrDefault(item => item.Source == source);
				if (response == null)
				{
					response = new SourceHardwareResponse(source);
					sourceResponses.Add(response);
				}
			}
			if (sourceResponse == null)
			{
				SourceResponse = response;
			}
			return response;
		}

		public void RemoveSource(SourceHardwareResponse response)
		{
			lock (sourceResponses)
			{
				sourceResponses.Remove(response);
			}
			if (sourceResponse == response)
			{
				SourceResponse = sourceResponses.FirstOrDefault();
			}
			CalPatternSourceFactory.RemoveSource(response.Source);
		}
		#endregion

		#region Displays
		/// <summary>
		/// Connects the display; null when it could not be made. The first display added becomes
		/// the current one.
		/// </summary>
		public DisplayHardwareResponse AddDisplay(DisplayInitObject displayInit)
		{
			CalDisplay display = CalDisplayFactory.AddOrFindDisplay(displayInit, false);
			if (display == null)
			{
				return null;
			}
			DisplayHardwareResponse response;
			lock (displayResponses)
			{
				response = displayResponses.FirstOrDefault(item => item.Display == display);
				if (response == null)
				{
					response = new DisplayHardwareResponse(display);
					displayResponses.Add(response);
				}
			}
			if (displayResponse == null)
			{
				DisplayResponse = response;
			}
			return response;
		}

		public void RemoveDisplay(DisplayHardwareResponse response)
		{
			lock (displayResponses)
			{
				displayResponses.Remove(response);
			}
			if (displayResponse == response)
			{
				DisplayResponse = displayResponses.FirstOrDefault();
			}
			CalDisplayFactory.RemoveDisplay(response.Display);
		}
		#endregion

		private void ForEachContext(Action<CalContext> action)
		{
			CalContext[] current;
			lock (contexts)
			{
				current = contexts.ToArray();
			}
			foreach (CalContext context in current)
			{
				action(context);
			}
		}

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
