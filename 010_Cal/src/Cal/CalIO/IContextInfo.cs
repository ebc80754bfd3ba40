using System;
using System.ComponentModel;
using System.Drawing;

namespace Cal.CalIO
{
	/// <summary>
	/// Calibration context. It carries the options, the dataset, the report providers and the
	/// persistence methods.
	/// </summary>
	public interface IContextInfo : INotifyPropertyChanged
	{
		/// <summary>
		/// Backing field for the global options that relate to all pages for a given meter
		/// - via implementation only, ContextInfo does not cast the variable type
		/// </summary>
		IOptions Options { get; }

		/// <summary>
		/// Dataset of measurements used primarily for calibration, see <see cref="CalData"/>
		/// </summary>
		CalData Data { get; }

		/// <summary>
		/// Provides a list of fields that may be easily included in a data report.  This provider is tailored for data sources that are created from Source and Display device information.
		/// </summary>
		ICalDataSourceProvider SourceData { get; }

		/// <summary>
		/// Provides a list of fields that may be easily included in a data report.  This provider is tailored for data sources that are created from Meter device informaiton.
		/// </summary>
		ICalDataSourceProvider MeterData { get; }

		/// <summary>
		/// Provides a list of fields that may be easily included in a data report.  This provider is tailored for data sources that are created from Display device information.
		/// </summary>
		ICalDataSourceProvider DisplayData { get; }

		/// <summary>
		/// The color representing this dataset in a graph or figure
		/// </summary>
		Color LegendColor { get; set; }

		/// <summary>
		/// The displayed Name of the context/figure - generally created in the workflow from the meter, display and calibration type.
		/// When it is auto-generated and there is no existing dataset and the workflow inside the option selected as build if a new dataset needs to be built, then tests to ensure that the naem is unique and appends and increments a sequence number.
		/// </summary>
		String Name { get; set; }

		/// <summary>
		/// Supports a rendering interface that requires constructed display control masks to simplify layout for the axis user control.
		/// </summary>
		DisplayControls InteractiveControls { get; }

		/// <summary>
		/// Restores this context from persisted data.
		/// </summary>
		bool RestoreSerializedData(XML_ContextData PersistedData, int pos);

		/// <summary>
		/// Restores this context from persisted data, optionally including the options.
		/// </summary>
		bool RestoreSerializedData(XML_ContextData PersistedData, bool RestoreOptions, int pos);

		/// <summary>
		/// Provides the persistable state of this context.
		/// </summary>
		XML_ContextData GetSerializedData();

		/// <summary>
		/// Clears the entire state for this context, except Options and Device types.
		/// </summary>
		void ClearData();
	}
}
