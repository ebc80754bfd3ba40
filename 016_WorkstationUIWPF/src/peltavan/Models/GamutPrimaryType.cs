/*
 * Lists selectable gamut primary sets, including Custom and Native; Rec709_sRGB is the default
 * zero value.
 */
namespace WorkstationUI_WPF.peltavan.Models
{
    public enum GamutPrimaryType
    {
        Rec709_sRGB,
        Rec2020,
        DCI_P3,
        Adobe,
        SMPTE_C,
        EBU_PAL,
        NTSC,
        Custom,
        sRGB,
        Native
    }
}
