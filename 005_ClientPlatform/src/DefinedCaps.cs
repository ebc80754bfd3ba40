namespace ClientPlatform
{
    /// <summary>
    /// Monitor control (MCCS VCP) codes a profile can store a value for.
    /// </summary>
    public enum DefinedCaps
    {
        Brightness = 0x10,
        Contrast = 0x12,
        Backlight = 0x13,
        RedGain = 0x16,
        GreenGain = 0x18,
        BlueGain = 0x1A
    }
}
