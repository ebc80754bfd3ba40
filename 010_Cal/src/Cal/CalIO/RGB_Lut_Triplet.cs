namespace Cal.CalIO
{
    /// <summary>
    /// The three channel values of one LUT entry.
    /// </summary>
    public class RGB_Lut_Triplet
    {
        public RGB_Lut_Triplet()
        {
        }

        public RGB_Lut_Triplet(double red, double green, double blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public double Red { get; private set; }
        public double Green { get; private set; }
        public double Blue { get; private set; }
    }
}
