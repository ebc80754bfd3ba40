using System.Collections.Generic;
using System.Reflection;

namespace Cal.CalIO
{
	/// <summary>
	/// A format that datasets can be exported to
	/// </summary>
	public interface ICalDataExportFormat
	{
		DataExportFormat Format { get; }
		string Extension { get; }
		/// <summary>
		/// additivityData is included only when the options request it.
		/// </summary>
		byte[] GetSaveData(CalDataSet[] dataSets, List<CompositeDataCollection> additivityData);
	}

	/// <summary>
	/// Options that control a data export
	/// </summary>
	public interface ICalDataExportOptions
	{
		DataExportFormat Format { get; }
		/// <summary>
		/// Properties are exported in array order.
		/// </summary>
		PropertyInfo[] Properties { get; }
		bool ShowDataHeaders { get; }
		bool IncludeSpectralData { get; }
		bool IncludeAdditivityData { get; }
		DataOrientations DataOrientation { get; }
	}

	/// <summary>
	/// Provides named field values for data reports
	/// </summary>
	public interface ICalDataSourceProvider : System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// Names accepted by GetPropertyValue.
		/// </summary>
		string[] PropertyNames { get; }
		IFieldValue GetPropertyValue(string propertyName);
	}

	/// <summary>
	/// Provides localized property names of a dataset
	/// </summary>
	public interface IDatasetDataSource
	{
		/// <summary>
		/// Pairs of property names and their localized names.
		/// </summary>
		List<KeyValuePair<string, string>> LocalizedPropertyName { get; }
	}
}
