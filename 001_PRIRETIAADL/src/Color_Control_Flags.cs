/*
 * Bit flags naming display color controls; each value is a distinct power of two, so several
 * combine into one value with bitwise OR.
 */
using System;
#pragma warning disable
namespace PRIRETIA.ADL
{
    [Flags]
    public enum Color_Control_Flags
    {
        ADL_DISPLAY_COLOR_BRIGHTNESS = 1,
        ADL_DISPLAY_COLOR_CONTRAST = 2,
        ADL_DISPLAY_COLOR_SATURATION = 4,
        ADL_DISPLAY_COLOR_HUE = 8,
        ADL_DISPLAY_COLOR_TEMPERATURE = 16,
        /// <summary>
        /// Combined values add, e.g. ADL_DISPLAY_COLOR_TEMPERATURE |
        /// ADL_DISPLAY_COLOR_TEMPERATURE_SOURCE_USER gives 16 + 64 = 80.
        /// </summary>
        ADL_DISPLAY_COLOR_TEMPERATURE_SOURCE_EDID = 32,
        ADL_DISPLAY_COLOR_TEMPERATURE_SOURCE_USER = 64
    }
}
