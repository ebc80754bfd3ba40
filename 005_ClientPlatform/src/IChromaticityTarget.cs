namespace ClientPlatform
{
    /// <summary>
    /// A target chromaticity (CIE 1931 x, y).
    /// </summary>
    public interface IChromaticityTarget
    {
        double x { get; set; }
        double y { get; set; }
    }
}
