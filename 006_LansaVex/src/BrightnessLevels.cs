namespace LansaVex
{
    /// <summary>
    /// A panel's four brightness targets in nits, brightest first: very bright, moderately
    /// bright, dim and dark room.
    /// </summary>
    public class BrightnessLevels
    {
        public BrightnessLevels(int veryBright, int moderatelyBright, int dim, int darkRoom)
        {
            Values = new[] { veryBright, moderatelyBright, dim, darkRoom };
        }

        public int[] Values { get; private set; }
    }
}
