namespace ClientPlatform.Windows
{
    /// <summary>
    /// Monitor colour temperature presets (as the Windows monitor configuration API numbers them).
    /// </summary>
    public enum COLOR_TEMP
    {
        UNKNOWN,
        K4000,
        K5000,
        K6500,
        K7500,
        K8200,
        K9300,
        K10000,
        K11500
    }
}
