namespace Cal.CalIO
{
	/// <summary>
	/// Preview - abstracts the SMTP 2035 PQ descaling function that converts between a real world luminance consistent with Gamut space to a normalized 0,1 signal per SMTPE 2084.  Originally written to convert between the two scales and display a  stimulus in static Rec2020 PQ space.
	/// </summary>
	public interface IFixedLuminanceEOTF
	{
		/// <summary>
		/// Converts between luminance in nits and a normalised signal; the two methods are
		/// inverses.
		/// </summary>
		double NitsToSignalPerc(double nits);

		double SignalPercToNits(double signal);
	}
}
