/*
 * Declares an empty SaturationSource class with only a parameterless constructor.
 */
namespace Cal.CalIO
{
    public class SaturationSource
    {
        public SaturationSource()
        {
        }
    }
}
