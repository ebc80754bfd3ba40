namespace Cal.CalIO
{
	/// <summary>
	/// Provided to work with the per-context CollectionViewSources that provide a vrariety of custom filters based upon spatial and data based rules.  Used to extend the datatypes of MeasureCollections beyond the base multi-object MeasureDataPoint to support MeasureCompareDataPoint for full and partial cube LUT data, unique meter data types for PR650 and Atos (BW-Spec).
	/// </summary>
	public interface IFilterableDataset
	{
		/// <summary>
		/// The points that pass the current filter.
		/// </summary>
		MeasureCollection FilteredPoints { get; }
	}
}
