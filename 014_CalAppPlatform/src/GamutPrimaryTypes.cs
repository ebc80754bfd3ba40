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
        Unknown,
        // Other spellings callers use for the same primaries.
        NotFound = Unknown,
        Rec709 = Rec709_sRGB,
        BT709 = Rec709_sRGB,
        b709 = Rec709_sRGB,
        Type709 = Rec709_sRGB,
        U2020 = Rec2020,
        BT2020 = Rec2020,
        b2020 = Rec2020,
        Type2020 = Rec2020,
        P3 = DCI_P3,
        P3D65 = DCI_P3,
        dciP3 = DCI_P3,
        TypeP3 = DCI_P3
    }
}
