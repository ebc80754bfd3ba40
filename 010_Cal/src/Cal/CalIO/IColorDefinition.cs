namespace Cal.CalIO
{
	/// <summary>
	/// Definition of a color that can be converted to RGB levels
	/// </summary>
	public interface IColorDefinition
	{
		/// <summary>
		/// Yn is the normalised luminance; IsGray marks a neutral colour.
		/// </summary>
		double Yn { get; }
		string Name { get; }
		bool IsGray { get; }

		/// <summary>
		/// Computes RGB levels from the gamut and the bit depth, video and HDR options.
		/// </summary>
		void GetRGB_Vals(CalGamut gamutCoordinates, bool is8Bit, bool IsVideo, bool roundPercents, bool isHDR, out ushort redLevel, out ushort greenLevel, out ushort blueLevel);

		/// <summary>
		/// Overload with an explicit gamma formula and a Y range.
		/// </summary>
		void GetRGB_Vals(CalGamut gamutCoordinates, IGammaFormula gamma, double minY, double maxY, bool is8Bit, bool IsVideo, bool roundPercents, out ushort redLevel, out ushort greenLevel, out ushort blueLevel);
	}

	/// <summary>
	/// Provides the PC (8 bit) color components
	/// </summary>
	public interface IDefineMyColor
	{
		/// <summary>
		/// 8-bit PC components, each 0 to 255.
		/// </summary>
		byte PC_Red { get; }
		byte PC_Green { get; }
		byte PC_Blue { get; }
	}
}
