namespace Cal.CalIO
{
	/// <summary>
	/// Provides common interface to get and set the exponents used by the fixed exponent types
	/// </summary>
	public interface IGammaExponent
	{
		/// <summary>
		/// Exponent of a fixed exponent gamma, for example 2.4.
		/// </summary>
		double Exponent { get; set; }
	}
}
