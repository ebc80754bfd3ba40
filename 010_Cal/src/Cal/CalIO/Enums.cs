namespace Cal.CalIO
{
	/// <summary>
	/// CMS Control Type Describes How The display controls CMS.
	/// W - White
	/// R - Red
	/// G - Green
	/// B - Blue
	/// C - Cyan
	/// M - Magenta
	/// Y - Yellow
	/// </summary>
	public enum CMS_ControlType
	{
		/// <summary>
		/// The letters name which primaries and secondaries the display can adjust. For example,
		/// WRGB gives white plus red, green and blue, with no secondaries.
		/// </summary>
		WRGBCMY,
		WRGB,
		RGBCMY,
		RGB,
		Matrix,
		None
	}

	/// <summary>
	/// Enumeration for CMS control types
	/// </summary>
	public enum CMS_ControlTypes
	{
		/// <summary>
		/// The values are fixed explicitly, so renumbering them changes any stored or compared
		/// integer.
		/// </summary>
		None = 0,
		HS = 1,
		HSL = 2,
		RGB = 3,
		Matrix = 4,
	}

	/// <summary>
	/// Enumeration for Connection types
	/// </summary>
	public enum ConnectionMethod
	{
		/// <summary>
		/// The order of these members fixes their implicit values, with NONE at 0.
		/// </summary>
		NONE,
		IR,
		EXE,
		COMM,
		Addressable,
		Socket
	}

	/// <summary>
	/// Enumeration for the nist serial type
	/// </summary>
	public enum NIST_SerialType
	{
		CalMAN,
		Native,		
	}

	/// <summary>
	/// Enumeration for the color space portion of the lut38 data point sets
	/// </summary>
	public enum NominalRanges
	{
		Video,
		PC,
		Both,
		Bit
	}

	/// <summary>
	/// The display point input data type
	/// </summary>
	public enum SourceInputType
	{
		/// <summary>
		/// Each input type keeps its explicit number, and Bit is 0, which is the default value.
		/// </summary>
		Bit = 0,
		Percent = 1,
		HardwiredPercent = 2,
		HardwiredBit = 3,
		RGB_Spaced = 4
	}
}
