namespace Cal.CalIO
{
    /// <summary>
    /// A gamma formula that linearises the three channels together rather than each one alone.
    /// </summary>
    public interface IRGB_ScalarGamma
    {
        LinearRGB ScaledCompositeEOTF(StimulusRGB stimRGB, CalGamut gamut, double minY, double maxY, bool includesBlackOffset);
    }
}
