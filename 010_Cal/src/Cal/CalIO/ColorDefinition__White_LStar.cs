using System;
namespace Cal.CalIO
{
    /// <summary>
    /// A neutral patch defined only by lightness, with a* and b* fixed at 0.
    /// </summary>
    public class ColorDefinition__White_LStar : ColorDefinition_Lab
    {
        public ColorDefinition__White_LStar(string name, double LStar)
            : base(name, LStar, 0.0d, 0.0d)
        {
        }

        /// <summary>
        /// Always reports gray because a* and b* are always zero.
        /// </summary>
        public override bool IsGray { get { return true; } }
    }

    /// <summary>
    /// A colour given as CIE L*a*b* against the gamut's white; its levels are the gamut's linear
    /// RGB of that colour (clipped to 0..1), encoded with a 2.2 power or with the given formula.
    /// </summary>
    public class ColorDefinition_Lab : IColorDefinition
    {
        public ColorDefinition_Lab(string name, double L, double a, double b)
        {
            Name = name;
            Lab = new Lab_CH(L, a, b);
            double fy = (L + 16.0) / 116.0;
            Yn = L > 8.0 ? fy * fy * fy : L / (24389.0 / 27.0);
        }

        public Lab_CH Lab { get; private set; }

        public double Yn { get; private set; }

        public string Name { get; private set; }

        public virtual bool IsGray { get { return Lab.a == 0 && Lab.b == 0; } }

        private LinearRGB GetLinear(CalGamut gamutCoordinates)
        {
            LinearRGB rgb = Formulas.XYZtoRGB_(Formulas.Lab_To_XnYnZn(Lab, gamutCoordinates.White), gamutCoordinates);
            return new LinearRGB(Clip(rgb.LinearRed), Clip(rgb.LinearGreen), Clip(rgb.LinearBlue));
        }

        private static double Clip(double value)
        {
            return Math.Max(0.0, Math.Min(1.0, value));
        }

        public void GetRGB_Vals(CalGamut gamutCoordinates, bool is8Bit, bool IsVideo, bool roundPercents, bool isHDR, out ushort redLevel, out ushort greenLevel, out ushort blueLevel)
        {
            LinearRGB rgb = GetLinear(gamutCoordinates);
            redLevel = (ushort)Utility.GetBitFromPercent(Math.Pow(rgb.LinearRed, 1 / 2.2) * 100.0, is8Bit, IsVideo, roundPercents);
            greenLevel = (ushort)Utility.GetBitFromPercent(Math.Pow(rgb.LinearGreen, 1 / 2.2) * 100.0, is8Bit, IsVideo, roundPercents);
            blueLevel = (ushort)Utility.GetBitFromPercent(Math.Pow(rgb.LinearBlue, 1 / 2.2) * 100.0, is8Bit, IsVideo, roundPercents);
        }

        public void GetRGB_Vals(CalGamut gamutCoordinates, IGammaFormula gamma, double minY, double maxY, bool is8Bit, bool IsVideo, bool roundPercents, out ushort redLevel, out ushort greenLevel, out ushort blueLevel)
        {
            LinearRGB rgb = GetLinear(gamutCoordinates);
            redLevel = (ushort)Utility.GetBitFromPercent(gamma.OETF(rgb.LinearRed, minY, maxY) * 100.0, is8Bit, IsVideo, roundPercents);
            greenLevel = (ushort)Utility.GetBitFromPercent(gamma.OETF(rgb.LinearGreen, minY, maxY) * 100.0, is8Bit, IsVideo, roundPercents);
            blueLevel = (ushort)Utility.GetBitFromPercent(gamma.OETF(rgb.LinearBlue, minY, maxY) * 100.0, is8Bit, IsVideo, roundPercents);
        }
    }
}
