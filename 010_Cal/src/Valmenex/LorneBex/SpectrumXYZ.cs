
/*
 * An immutable point of a colour matching curve: a wavelength nm and its X, Y and Z weights, set
 * once by a constructor that takes nm first.
 */
namespace Valmenex.LorneBex
{
    public class SpectrumXYZ
    {
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
        public double nm { get; private set; }

        public SpectrumXYZ(double nm, double X, double Y, double Z)
        {
            this.X = X;
            this.Y = Y;
            this.Z = Z;
            this.nm = nm;
        }
    }
}
