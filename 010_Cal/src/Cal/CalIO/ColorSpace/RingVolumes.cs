namespace Cal.CalIO.ColorSpace
{
    /// <summary>
    /// One gamut ring: the lightness it ends at, the volume of its slice and the volume up to it.
    /// </summary>
    public class RingVolumes
    {
        public double L { get; set; }
        public double Volume { get; set; }
        public double CumulativeVolume { get; set; }
    }
}
