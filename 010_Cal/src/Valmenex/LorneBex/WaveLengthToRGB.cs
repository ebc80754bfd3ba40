/*
 * Computes the code values that display a single narrow spectral line. It builds a three-point
 * spectrum around nm and integrates it with the two-degree observer into XYZ. It then converts the
 * result to RGB in the D65 gamut, applies the sRGB transfer curve, and scales each channel to the
 * requested bit depth and range.
 */
using System;


namespace Valmenex.LorneBex
{
    public static class WaveLengthToRGB
    {
        public static void GetRGB(int nm, int nm_width, bool isVideo, bool is8Bit, out int r, out int g, out int b)
        {
            Gamma_sRGB gm = new Gamma_sRGB();
            double xyzConversion = 67958.5;
            // The peak height scales inversely with the width, so width 10 gives 10 and width 5
            // gives 20; a width of 0 gives infinity.
            double ProrataIntensity = 100.0 / nm_width;

            StandardColorMatchingFunction observer = StandardObserver.TwoDegObserver;

            // The spectrum is zero at nm - nm_width and nm + nm_width, with the full peak height
            // only at nm.
            int[] nmints = new[] { nm - nm_width, nm, nm + nm_width };
            double[] ints = new[] { 0.0, ProrataIntensity, 0.0 };

            var SpectrumData = WaveLengthToRGB.ConvertToSpectrumReadData(nmints, ints);

            double X, Y, Z;
            ColorMatching.CalculateXYZ(observer, SpectrumData, out X, out Y, out Z);

            var xd = X / xyzConversion;
            var yd = Y / xyzConversion;
            var zd = Z / xyzConversion;

            double Ro, Go, Bo;
            Formulas.XYZtoRGB_(xd, yd, zd, CalGamut.GetD65(), out Ro, out Go, out Bo);

            double r1 = gm.OETF(Ro, 0, 100) * 100.0;
            double g1 = gm.OETF(Go, 0, 100) * 100.0;
            double b1 = gm.OETF(Bo, 0, 100) * 100.0;

            r = Utility.GetBitFromPercent(r1, is8Bit, isVideo);
            g = Utility.GetBitFromPercent(g1, is8Bit, isVideo);
            b = Utility.GetBitFromPercent(b1, is8Bit, isVideo);
        }

        private static SpectrumReadData ConvertToSpectrumReadData(int[] nmIncrements, double[] incIntensity)
        {
            SpectrumReadResult SR = new SpectrumReadResult(Illuminants.E, DateTime.Now);
            // If the array lengths differ, the spectrum is left empty.
            if (nmIncrements.Length == incIntensity.Length)
            {
                for (int i = 0; i < nmIncrements.Length; i++)
                {
                    // Ints holds the wavelength and nm holds the intensity, which matches
                    // WaveLengthData's argument order of wavelength first, then intensity.
                    double Ints = nmIncrements[i];
                    double nm = incIntensity[i];

                    SR.SpectrumData.Add(new WaveLengthData(Ints, nm));
                }
            }

            // The read-data constructor takes its width from the first two points, so ReadWidth
            // equals nm_width here.
            return new SpectrumReadData(SR as ISpectrumDataSource);
        }
    }
}
