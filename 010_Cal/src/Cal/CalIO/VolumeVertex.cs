using LorneBex.ConvexHull;

namespace Cal.CalIO
{
    /// <summary>
    /// A colour volume corner in a 3D colour space (a, b, L or I, Ct, Cp).
    /// </summary>
    public class VolumeVertex : DefaultVertex
    {
        public VolumeVertex(double x, double y, double z)
        {
            Position = new[] { x, y, z };
        }
    }
}
