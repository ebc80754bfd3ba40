using System.Windows;
using Cal.CalIO;

namespace CalMAN_Workflow
{
	/// <summary>
	/// ChartWindow Checkbox Types Enumeration: Values observed must start from 100.
	/// For interpretation of global seaches, otherwise values could coincide
	/// </summary>
	public enum CheckBoxTypes
	{
		/// <summary>
		/// SHOWTITLE sets the base at 100, and the rest count up from it, so TEXT_EDITMODE, used by
		/// TextWindow, is 120. An unset field holds 0, which matches no member.
		/// </summary>
		SHOWTITLE = 100,
		AUTO_SCALE,
		SINGLEPOINT,
		AVERAGE,
		BREAKOUT,
		BACKGROUND,
		BLACKBODY_CURVE,
		GAMUT_OUTLINE,
		AUTOZOOM,
		GRIDLINES,
		INTERACTIVE,
		TRANSPARENT,
		EXPANDPATTERN,
		ISFORCALIBRATION,
		SHOWSIGNED_dE,
		USE_LOG_SCALE,
		NORMALIZE_Y,
		SHOW_TARGETS,
		OBSERVER_CURVES,
		SPD_XYZ,
		TEXT_EDITMODE,
        AUTOSTOP_IO,
        DESIGN_MODE,
        SUPRESS_PATTERN,
        HIDE_DEFAULT_BUTTONS,
        SHOWTARGETLINES,
        ShowToCenterError,
        INCLUDE_LUMINANCE_ERROR,
        VERIFICATION,
        MATCH_INCLUDES_GAMUT,
        MAXAMIZE_VISUAL_DIFFERENCE,
        SHOW_RGB_DIFFERENCE,
        DARK_BACKGROUND,
        TRANSPARENT_BACKGROUND
	}
    
}
