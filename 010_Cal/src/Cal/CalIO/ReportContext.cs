using System;
using System.ComponentModel;
using System.Drawing;
using CalWinCOM;

namespace Cal.CalIO
{
	/// <summary>
	/// A context that holds data for reports (options and data sets) without hardware. Its
	/// meter, source and display fields are the ones saved with the data it was restored from.
	/// </summary>
	public class ReportContext : IContextInfo, IDisposable
	{
		private string name;
		private Color legendColor;

		public event PropertyChangedEventHandler PropertyChanged;

		internal ReportContext(IOptions options)
		{
			Options = options;
			Data = new CalData(options);
			SetHardwareData(null, null, null);
		}

		public IOptions Options { get; private set; }
		public CalData Data { get; private set; }
		public ICalDataSourceProvider SourceData { get; private set; }
		public ICalDataSourceProvider MeterData { get; private set; }
		public ICalDataSourceProvider DisplayData { get; private set; }

		/// <summary>
		/// A report context has no display to control.
		/// </summary>
		public DisplayControls InteractiveControls { get { return null; } }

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

		public CalColorLibCOM GetColorLibCOM()
		{
			return new CalColorLibCOM();
		}

		public bool RestoreSerializedData(XML_ContextData PersistedData, int pos)
		{
			return RestoreSerializedData(PersistedData, true, pos);
		}

		public bool RestoreSerializedData(XML_ContextData PersistedData, bool RestoreOptions)
		{
			return RestoreSerializedData(PersistedData, RestoreOptions, 0);
		}

		/// <summary>
		/// Takes the saved name, data sets and hardware fields, and the options when RestoreOptions
		/// is set. pos is the place of the context among its siblings; a report context does not use it.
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
			SetHardwareData(PersistedData.MeterDataSource, PersistedData.SourceDataSource, PersistedData.DisplayDataSource);
			return restored;
		}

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

		public void Dispose()
		{
			foreach (CalDataSet set in Data.AllDataSets)
			{
				set.Dispose();
			}
		}

		private void SetHardwareData(XML_HardwareDataSource meter, XML_HardwareDataSource source, XML_HardwareDataSource display)
		{
			MeterData = new ReportHardwareSource(meter ?? new XML_HardwareDataSource(), ReportHardwareType.Meter);
			SourceData = new ReportHardwareSource(source ?? new XML_HardwareDataSource(), ReportHardwareType.Source);
			DisplayData = new ReportHardwareSource(display ?? new XML_HardwareDataSource(), ReportHardwareType.Display);
			OnPropertyChanged("MeterData");
			OnPropertyChanged("SourceData");
			OnPropertyChanged("DisplayData");
		}

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
