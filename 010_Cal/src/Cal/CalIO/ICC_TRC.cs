namespace Cal.CalIO
{
    /// <summary>
    /// Per-channel tone curves of an ICC profile (0..65535 output over evenly spaced inputs).
    /// </summary>
    public class ICC_TRC
    {
        public ushort[] RedRamp;
        public ushort[] GreenRamp;
        public ushort[] BlueRamp;
    }
}
