namespace CalAppPlatform
{
	/// <summary>
	/// Grayscale control type defines what if anything CalMAN should control
	/// when asked to adjust RGB
	/// </summary>
	public enum Grayscale_ControlType
	{
		None,
		RGB,
		RGB_B,
		RGB_G,
		RB,
		GB,
		RG,
		Luma,
		Luminance = Luma,
		Red,
		Green,
		Blue,
		White,
		Overall,
		WhitePreGamma,
		Manual_Red,
		Manual_Green,
		Manual_Blue,
		one_d,
		LUT_8bit,
		Gamma,
		BlueRatio,
		Separated_RGB,
		RGB_AndSeparatedLuma
	}

	/// <summary>
	/// The explicit values 0 to 3 keep the numbering stable.
	/// </summary>
	public enum GrayscalePriorityInterpolationMethod
	{
		None = 0,
		Percentage = 1,
		Box = 2,
		BoxPercentage = 3,
		// Other spellings of the same four methods: Percentage smooths by spline, Box by equal
		// grayscale area, BoxPercentage both; Performance skips the pass.
		Off = None,
		Performance = None,
		CheckGrayscalePreference = Percentage,
		Log = Percentage,
		EqualGrayscaleArea = Box,
		Both = BoxPercentage
	}

	/// <summary>
	/// The possible color space wraps. used when dealing with calmans color selection style
	/// White through Blue are the ID's of the color space vertices
	/// Cyan through Yellow are the ID's of the projected vertices at 50%
	/// </summary>
	public enum GamutColor
	{
		/// <summary>
		/// White through Blue are the space vertices. Cyan, Magenta and Yellow are the 50%
		/// projections, and the declaration order sets each implicit value.
		/// </summary>
		White,
		Red,
		Green,
		Blue,
		Cyan,
		Magenta,
		Yellow,
		ReferenceWhite,
		// Members added after ReferenceWhite keep the values above unchanged.
		Black,
		Gray,
		Luminance,
		OtherColor,
		WhiteBox,
		Measure2,
		BackgroundOffTarget,
		RefWhite = ReferenceWhite,
		Grayscale = Gray,
		X = OtherColor,
		ALL = Luminance,
		RED = Red,
		GREEN = Green,
		BLUE = Blue,
		PrimaryRed = Red,
		PrimaryGreen = Green,
		PrimaryBlue = Blue
	}

	/// <summary>
	/// How many colour points a display's gamut (CMS) controls adjust.
	/// </summary>
	public enum CMS_ControlPoints
	{
		None,
		none = None,
		Native,
		One,
		Three,
		Six,
		Nine,
		P3
	}

	/// <summary>
	/// The available types of reset on the display
	/// </summary>
	public enum ResetTypes
	{
		/// <summary>
		/// The explicit numbers keep each reset kind at a stable integer, with None at 0.
		/// </summary>
		None = 0,
		All = 1,
		LUT = 2,
		LUT_POINTS = 3,
		GAMUT = 4,
		BOTH = 5,
	}
}
