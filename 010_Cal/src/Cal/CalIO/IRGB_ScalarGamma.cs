namespace Cal.CalIO
{
    /// <summary>
    /// A gamma whose EOTF needs all three channels at once (HLG's system gamma works on the
    /// luminance of the mix), so a colour is linearized as a whole rather than per channel.
    /// </summary>
    public interface IRGB_ScalarGamma
    {
        LinearRGB ScaledCompositeEOTF(StimulusRGB stimRGB, CalGamut gamut, double minY, double maxY, bool includesBlackOffset);
    }
}
