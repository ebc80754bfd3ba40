using System.Xml.Linq;
using Newtonsoft.Json;
using System.Windows.Forms;

namespace Cal.CalIO
{
    /// <summary>
    /// Public entry points that forward unchanged to Formulas and Colorspace, so callers outside
    /// this assembly get the same results as internal code.
    /// </summary>
    public static class PublicFormulas
    {
        public static void LuvXYZ(double L, double u, double v,
                           double Xr, double Yr, double Zr,
                           out double X, out double Y, out double Z)
        {
            Formulas.LuvXYZ(L, u, v, Xr, Yr, Zr, out X, out Y, out Z);
        }

        /// <summary>
        /// Returns only the x,y chromaticity. The third output of Formulas.xyz is computed and then
        /// discarded.
        /// </summary>
        public static void xy(double X, double Y, double Z,
                         out double x, out double y)
        {
            double Y_mass;
            Formulas.xyz(X, Y, Z, out x, out y, out Y_mass);
        }

        public static void XZ(double x, double y, double Y,
                            out double X, out double Z)
        {
            Formulas.XZ(x, y, Y, out X, out Z);
        }

        public static void XYZtoRGB_(double Xn, double Yn, double Zn, IGamutConversionSpace gamut,
                                    out double linearRedStim, out double linearGreenStim, out double linearBlueStim)
        {
            Formulas.XYZtoRGB_(Xn, Yn, Zn, gamut, out linearRedStim, out linearGreenStim, out linearBlueStim);
        }

        /// <summary>
        /// Both index methods go through Colorspace, so an index made here uses the same encoding
        /// that GetProfileOnlyData writes into profile data.
        /// </summary>
        public static ulong EncodeRGB_Index(ushort red, ushort green, ushort blue)
        {
            return Colorspace.EncodeRGB_Index(red, green, blue);
        }

        public static void DecodeIndexRGB(ulong index, out ushort red, out ushort green, out ushort blue)
        {
            Colorspace.DecodeIndexRGB(index, out red, out green, out blue);
        }
    }
}
