namespace CalAppPlatform
{
    // Types of gamut color spaces.
    public enum GamutPrimaryTypes
    {
        //// Rec709 (sRGB) Color space primaries.
        Rec709_sRGB = 0, 
        //// Rec2020 (UHD + HDR) Color space primaries.
        Rec2020,
        //// DCI-P3 (for Mastering) Color space primaries.
        DCI_P3,
        //// Adobe RGB (1998) Color space primaries.
        Adobe,
        //// SMPTE C color space primaries. 
        SMPTE_C,
        //// EBU (PAL) color space primaries.
        EBU_PAL,
        //// NTSC color space primaries.
        NTSC,
        //// Custom primaries.
        Custom,
        //// Primaries not known (not matched to any of the above).
        Unknown
    }
}
