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
		Linear_Luminance = 5,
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
		RGB_Spaced = 4,
		HardwareColorSet = 5,
		HardwareAllInOne = 6,
		AwaitPanelStatus = 7,
		TV = 8
	}

	/// <summary>
	/// Gamma / EOTF formulas a gamma controller can implement.
	/// </summary>
	public enum GammaFormulas
	{
		PowerFunction,
		StudioRGB,
		ITU_BT1886,
		ITU_EBU,
		L_STAR,
		DICOM,
		EPD,
		EPD3,
		ST_2084_HDR,
		ST_2084_HDR_EETF,
		ITU_BT2390_EETF,
		HLG,
		HLG_Manual,
		SlidingPower,
		CustomGamma,
		Uniformity_EE,
		Linear
	}

	/// <summary>
	/// Colour difference formulas; de_ITP is ICtCp scaled by 720 (ITU-R BT.2124).
	/// </summary>
	public enum DeltaEFormulas
	{
		dE2000,
		dE94,
		dE94_L,
		dE94_C,
		dE94_H,
		Signed_dE94_L,
		Signed_dE94_C,
		Signed_dE94_H,
		dE76_Lab,
		dE76_LUV,
		dE_ICtCp_240,
		de_ITP,
		dE_JND,
		Signed_dE_JND,
		dEuv,
		dEuvDiff,
		dE_uv_TG18,
		Delta_E_JNCD,
		dE_Max
	}

	/// <summary>
	/// Colour spaces a colour-space LUT can be looked up in or hold values in.
	/// </summary>
	public enum ColorspaceLUT_LookUpSpace
	{
		XYZ,
		XnYnZn,
		LinearRGB,
		SignalRGB,
		SignalRGB_LutPerc,
		SignalRGB_Lut12Bit,
		PQ_RGB,
		PQ_XYZ,
		Gamma_XYZ,
		JND_XYZ,
		Lab,
		LUV,
		xyY,
		uvY,
		xy_GammaY,
		xy_PQY,
		uv_GammaY,
		uv_PQY,
		ICtCp,
		deICtCp_240,
		deICtCp_720
	}

	/// <summary>
	/// How a colour volume is read: its outer shell, ramps up from black, or a fixed point set.
	/// </summary>
	public enum ColorVolReadType
	{
		Shell,
		RampUp,
		FixedSet
	}

	/// <summary>
	/// The colour a calibrated CMS control belongs to (named as the gamut colours).
	/// </summary>
	public enum CCDCMSColors
	{
		White,
		Red,
		Green,
		Blue,
		Cyan,
		Magenta,
		Yellow
	}
}
