/*
 * Converts colour triplets between many lookup spaces and one normalized XnYnZn form, and stores a
 * LUT node's signal side and value side in that form. The static ToXYZ and FromXYZ methods are
 * inverse switches over ColorspaceLUT_LookUpSpace, and both take the gamut, gamma formula,
 * luminance range and video flag as parameters. The protected overloads fill those in from the
 * node's own settings. SetValues writes one side of the node and GetLookUpCoords reads the other,
 * with the index direction choosing which side is which, while GetValues returns the side that
 * SetValues writes. Derived classes supply the computed R, G, B signals and indices.
 */
using System;
using System.Linq;

namespace Cal.CalIO
{
    /// <summary>
    /// Base class for INN_Node functions
    /// </summary>
    public abstract class BaseINN_Node : INN_Node
    {
        /// <summary>
        /// Gets the calculated red value
        /// </summary>
        public short SignalR { get; protected set; }
        /// <summary>
        /// Gets the calculated green value
        /// </summary>
        public short SignalG { get; protected set; }
        /// <summary>
        /// Gets the calculated blue value
        /// </summary>
        public short SignalB { get; protected set; }
        /// <summary>
        /// Gets or sets the index associated with the current red, green and blue value
        /// </summary>
        public ulong SignalIndex { get; protected set; }
        /// <summary>
        /// Gets the red value that the <see cref="ValueIndex"/> is set to
        /// </summary>
        public short ValueR { get; protected set; }
        /// <summary>
        /// Gets the green value that the <see cref="ValueIndex"/> is set to
        /// </summary>
        public short ValueG { get; protected set; }
        /// <summary>
        /// Gets the blue value that the <see cref="ValueIndex"/> is set to
        /// </summary>
        public short ValueB { get; protected set; }
        /// <summary>
        /// Gets the current value index
        /// </summary>
        public ulong ValueIndex { get; protected set; }

        /// <summary>
        /// Both sides of the node in normalized XnYnZn. Absolute spaces reach it by dividing by
        /// MaxY. SetValues assigns only the side that GetValues returns, so a derived class must
        /// assign the side that GetLookUpCoords reads, or it keeps the default struct value.
        /// </summary>
        protected XnYnZn signalXYZ, valueXYZ;


        /// <summary>
        /// Gets the gamut being calculated against
        /// </summary>
        protected CalGamut Gamut { get; private set; }
        /// <summary>
        /// Gets the gamma formula being used
        /// </summary>
        protected IGammaFormula Gamma { get; private set; }
        /// <summary>
        /// Gets whether or not the output video format is compressed or full range
        /// </summary>
        protected bool IsVideo { get; private set; }
        /// <summary>
        /// Luminance range passed to every gamma EOTF/OETF call. MaxY also scales between absolute
        /// and normalized XYZ: with MaxY 100, an absolute Y of 50 is stored as Yn 0.5.
        /// </summary>
        protected double MinY { get; private set; }
        protected double MaxY { get; private set; }

        /// <summary>
        /// Creates an empty node
        /// </summary>
        public BaseINN_Node(CalGamut gamut, IGammaFormula gamma, bool isVideo, double minY, double maxY)
        {
            // The gamut, gamma formula and range are captured once here and used by every later
            // conversion until SetGamutGamma replaces the gamut and gamma.
            Gamut = gamut;
            Gamma = gamma;
            IsVideo = isVideo;
            MinY = minY;
            MaxY = maxY;
            // Set value and signal index to -1 as an indication that they have not been calculated yet
            ValueIndex = ulong.MaxValue;
            SignalIndex = ulong.MaxValue;
        }


        /// <summary>
        /// Gets the XnYnZn of node being looked up to find a match
        /// </summary>
        /// <param name="lookupSpace">Colorimetric color space that node is being searched for in</param>
        /// <param name="lookupDirection">Direction in Lut that node is inserted.</param>
        /// <returns></returns>
        public Tuple<double, double, double> GetLookUpCoords(ColorspaceLUT_LookUpSpace lookupSpace, ColorspaceLUT_IndexDirection lookupDirection)
        {
            // With ViaSignal the signal side is the search key, and with any other direction the
            // value side is. GetValues below is its mirror and returns the opposite side.
            if (lookupDirection == ColorspaceLUT_IndexDirection.ViaSignal)
                return FromXYZ(signalXYZ, lookupSpace);
            else
                return FromXYZ(valueXYZ, lookupSpace);
        }

        /// <summary>
        /// Returns the side that is not used as the lookup key, converted into the requested space,
        /// so a found node yields its payload in the caller's space.
        /// </summary>
        public Tuple<double, double, double> GetValues(ColorspaceLUT_LookUpSpace lookupSpace, ColorspaceLUT_IndexDirection lookupDirection)
        {
            if (lookupDirection == ColorspaceLUT_IndexDirection.ViaSignal)
                return FromXYZ(valueXYZ, lookupSpace);
            else
                return FromXYZ(signalXYZ, lookupSpace);
        }

        /// <summary>
        /// Sets the xyzn values for the node
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <param name="value3"></param>
        /// <param name="lookupSpace">Colorimetric color space that node is being created in</param>
        /// <param name="lookupDirection">Direction that values being set are inserted into Lut</param>
        public void SetValues(double value1, double value2, double value3, ColorspaceLUT_LookUpSpace lookupSpace, ColorspaceLUT_IndexDirection lookupDirection)
        {
            // The triplet is stored on the payload side, which GetValues returns for the same
            // direction. The key side stays untouched.
            if (lookupDirection == ColorspaceLUT_IndexDirection.ViaSignal)
                valueXYZ = ToXYZ(value1, value2, value3, lookupSpace);
            else
                signalXYZ = ToXYZ(value1, value2, value3, lookupSpace);

        }

        /// <summary>
        /// Instance overload that supplies this node's range, gamut, gamma and video flag, so
        /// conversions match the node's settings.
        /// </summary>
        protected XnYnZn ToXYZ(double value1, double value2, double value3, ColorspaceLUT_LookUpSpace sourceColorspace)
        {
            return ToXYZ(value1, value2, value3, sourceColorspace, MinY,  MaxY,  Gamut,  Gamma,  IsVideo);
        }
        /// <summary>
        /// Each case turns the three inputs from the source space into XnYnZn. RGB-style spaces
        /// first become linear RGB and then go through the gamut matrix. Absolute luminance results
        /// are divided by maxY. Enum values without a case throw.
        /// </summary>
        public static XnYnZn ToXYZ(double value1, double value2, double value3, ColorspaceLUT_LookUpSpace sourceColorspace, double minY , double maxY , CalGamut gamut , IGammaFormula gamma , bool isVideo)
        {
            double x, y, z;
            switch (sourceColorspace)
            {
                case ColorspaceLUT_LookUpSpace.XYZ:
                    {
                        
                        // Absolute XYZ is normalized by the peak: with maxY 100, the input (95,
                        // 100, 108) becomes (0.95, 1.0, 1.08).
                        x = value1 / maxY;
                        y = value2 / maxY;
                        z = value3 / maxY;
                        return new XnYnZn(x, y, z);
                    }
                case ColorspaceLUT_LookUpSpace.XnYnZn:
                    // Values are already normalized, so they pass through unchanged.
                    return new XnYnZn(value1, value2, value3);

                case ColorspaceLUT_LookUpSpace.Lab:
                    // Lab is decoded relative to the gamut's white point, so changing the gamut
                    // changes the result for the same Lab input.
                    return Formulas.Lab_To_XnYnZn(new Lab_CH(value1, value2, value3), gamut.White);

                case ColorspaceLUT_LookUpSpace.LinearRGB:
                    // Linear RGB goes straight through the gamut's RGB-to-XYZ conversion. maxY is
                    // passed along with it.
                    return Formulas.RGBtoXYZ_(new LinearRGB(value1, value2, value3), gamut, maxY);

                case ColorspaceLUT_LookUpSpace.SignalRGB:
                    {
                        // Signal RGB is linearized channel by channel with the gamma formula's
                        // EOTF over minY..maxY before the gamut conversion.
                        double r = gamma.EOTF(value1, minY, maxY);
                        double g = gamma.EOTF(value2, minY, maxY);
                        double b = gamma.EOTF(value3, minY, maxY);
                        return Formulas.RGBtoXYZ_(new LinearRGB(r, g, b), gamut, maxY);
                    }

                case ColorspaceLUT_LookUpSpace.SignalRGB_LutPerc:
                    {
                        double r = value1;
                        double g = value2;
                        double b = value3;
                        // These two constants are the exact inverse of the ones applied in
                        // FromXYZ's SignalRGB_LutPerc case, so a value written there and read back
                        // here returns the same signal.
                        const double devider = 85.63049853372434, pedistal = 6.256109481915933;
                        if (isVideo)
                        {
                            r = (r - pedistal) / devider;
                            g = (g - pedistal) / devider;
                            b = (b - pedistal) / devider;
                        }
                        else
                        {
                            // Full range treats the inputs as percentages: 50 becomes 0.5 before
                            // the EOTF is applied.
                            r /= 100;
                            g /= 100;
                            b /= 100;
                        }

                        r = gamma.EOTF(r, minY, maxY);
                        g = gamma.EOTF(g, minY, maxY);
                        b = gamma.EOTF(b, minY, maxY);

                        return Formulas.RGBtoXYZ_(new LinearRGB(r, g, b), gamut, maxY);
                    }

                case ColorspaceLUT_LookUpSpace.SignalRGB_Lut12Bit:
                    {
                        double r = value1;
                        double g = value2;
                        double b = value3;
                        double dividor = 4096d; // 12 bit can represent 4096 values starting from index 0
                        double pedistal = 0;
                        if (isVideo)
                        {
                            // Video range: code 256 maps to 0 and code 3760 maps to 1, the same
                            // scale that FromXYZ uses for the inverse.
                            dividor = 3504d;
                            pedistal = 256;
                        }
                        // Maps code values to a 0..1 signal. In full range 2048 becomes 2048/4096
                        // = 0.5. In video range 2008 becomes (2008 - 256)/3504 = 0.5.
                        r = (r - pedistal) / dividor;
                        g = (g - pedistal) / dividor;
                        b = (b - pedistal) / dividor;

                        r = gamma.EOTF(r, minY, maxY);
                        g = gamma.EOTF(g, minY, maxY);
                        b = gamma.EOTF(b, minY, maxY);

                        return Formulas.RGBtoXYZ_(new LinearRGB(r, g, b), gamut, maxY);
                    }

                case ColorspaceLUT_LookUpSpace.PQ_RGB:
                    {
                        // PQ percentages are decoded to absolute nits and then divided by maxY to
                        // reach the normalized scale the gamut conversion expects.
                        double r = Gamma_ST2084.PQPercToNits(value1) / maxY;
                        double g = Gamma_ST2084.PQPercToNits(value2) / maxY;
                        double b = Gamma_ST2084.PQPercToNits(value3) / maxY;
                        return Formulas.RGBtoXYZ_(new LinearRGB(r, g, b), gamut, maxY);
                    }

                case ColorspaceLUT_LookUpSpace.LUV:
                    {
                        // Luv is decoded against the gamut white's Xn, Yn and Zn, and the outputs
                        // are used unchanged as normalized values.
                        Formulas.LuvXYZ(value1,
                                       value2,
                                       value3,
                                       gamut.White.Xn,
                                       gamut.White.Yn,
                                       gamut.White.Zn, out x, out y, out z);
                        return new XnYnZn(x, y, z);
                    }

                case ColorspaceLUT_LookUpSpace.xyY:
                    // The third input is taken as normalized Y. Formulas.XZ rebuilds X and Z from
                    // the x, y chromaticity and that Y.
                    y = value3;
                    Formulas.XZ(value1, value2, value3, out x, out z);
                    return new XnYnZn(x, y, z);

                case ColorspaceLUT_LookUpSpace.uvY:
                    {
                        y = value3;
                        Formulas.Yn_To_L(y);
                        // The u, v chromaticity is converted to x, y, and the point is then built
                        // from x, y and the normalized Y.
                        Formulas.uv_to_xy(value1, value2, out double xX, out double yY);
                        return XnYnZn.From_xyYn(xX, yY, y);
                    }

                case ColorspaceLUT_LookUpSpace.xy_GammaY:
                    {
                        // The third input is gamma-encoded luminance. Only Y is decoded by the
                        // EOTF, while x and y stay chromaticity coordinates.
                        y = gamma.EOTF(value3, minY, maxY);
                        Formulas.XZ(value1, value2, y, out x, out z);
                        return new XnYnZn(x, y, z);
                    }

                case ColorspaceLUT_LookUpSpace.xy_PQY:
                    {
                        // Luminance comes as a PQ percentage, is decoded to nits and normalized by
                        // maxY. X and Z are then rebuilt from x, y.
                        y = Gamma_ST2084.PQPercToNits(value3) / maxY;
                        Formulas.XZ(value1, value2, y, out x, out z);
                        return new XnYnZn(x, y, z);
                    }

                case ColorspaceLUT_LookUpSpace.uv_GammaY:
                    {
                        // Same chromaticity path as uvY, except that Y is first gamma-decoded from
                        // the third input.
                        y = gamma.EOTF(value3, minY, maxY);
                        Formulas.Yn_To_L(y);
                        Formulas.uv_to_xy(value1, value2, out double xX, out double yY);
                        return XnYnZn.From_xyYn(xX, yY, y);
                    }

                case ColorspaceLUT_LookUpSpace.uv_PQY:
                    {
                        // Same chromaticity path as uvY, except that Y is first decoded from PQ to
                        // nits and divided by maxY.
                        y = Gamma_ST2084.PQPercToNits(value3) / maxY;
                        Formulas.Yn_To_L(y);
                        Formulas.uv_to_xy(value1, value2, out double xX, out double yY);
                        return XnYnZn.From_xyYn(xX, yY, y);
                    }

                case ColorspaceLUT_LookUpSpace.Gamma_XYZ:
                    {
                        // Each of X, Y and Z is gamma-decoded on its own, with no gamut matrix
                        // involved.
                        x = gamma.EOTF(value1, minY, maxY);
                        y = gamma.EOTF(value2, minY, maxY);
                        z = gamma.EOTF(value3, minY, maxY);
                        return new XnYnZn(x, y, z);
                    }

                case ColorspaceLUT_LookUpSpace.PQ_XYZ:
                    {
                        // Each component is decoded from PQ to nits independently and normalized
                        // by maxY.
                        x = Gamma_ST2084.PQPercToNits(value1) / maxY;
                        y = Gamma_ST2084.PQPercToNits(value2) / maxY;
                        z = Gamma_ST2084.PQPercToNits(value3) / maxY;
                        return new XnYnZn(x, y, z);
                    }

                case ColorspaceLUT_LookUpSpace.JND_XYZ:
                    {
                        // Each component is converted from its JND scale to luminance and then
                        // normalized by maxY.
                        x = Formulas.JND_To_Y(value1) / maxY;
                        y = Formulas.JND_To_Y(value2) / maxY;
                        z = Formulas.JND_To_Y(value3) / maxY;
                        return new XnYnZn(x, y, z);
                    }

                case ColorspaceLUT_LookUpSpace.ICtCp:
                    {
                        // The ICtCp decode yields absolute XYZ, so each component is divided by
                        // maxY to normalize it.
                        var output = Formulas.ICtCp_PQtoXYZ(new ICtCp(value1, value2, value3));
                        return new XnYnZn(output.X / maxY, output.Y / maxY, output.Z / maxY);
                    }


                case ColorspaceLUT_LookUpSpace.deICtCp_240:
                    {
                        // Same as ICtCp, but the inputs are first unscaled with FromScaled240. The
                        // 720 case below uses FromScaled720.
                        var output = Formulas.ICtCp_PQtoXYZ(ICtCp.FromScaled240(value1, value2, value3));
                        return new XnYnZn(output.X / maxY, output.Y / maxY, output.Z / maxY);
                    }

                case ColorspaceLUT_LookUpSpace.deICtCp_720:
                    {
                        var output = Formulas.ICtCp_PQtoXYZ(ICtCp.FromScaled720(value1, value2, value3));
                        return new XnYnZn(output.X / maxY, output.Y / maxY, output.Z / maxY);
                    }
                default:
                    // Reached for any lookup space this switch does not handle, so adding an enum
                    // member requires a case here.
                    throw new ArgumentOutOfRangeException("sourceColorspace", sourceColorspace + " conversion not deffined");
            }

        }

        /// <summary>
        /// Instance overload that supplies this node's range, gamut, gamma and video flag.
        /// </summary>
        protected Tuple<double, double, double> FromXYZ(XnYnZn normalizedXYZ, ColorspaceLUT_LookUpSpace lookupSpace)
        {
            return FromXYZ(normalizedXYZ, lookupSpace, MinY, MaxY, Gamut, Gamma, IsVideo);
        }
        public static Tuple<double, double, double> FromXYZ(XnYnZn normalizedXYZ, ColorspaceLUT_LookUpSpace lookupSpace, double minY, double maxY, CalGamut gamut, IGammaFormula gamma, bool isVideo)
        {
            // Absolute XYZ is computed up front for the cases that need nits (XYZ, the PQ cases,
            // JND and ICtCp). For example, Yn 0.5 with maxY 100 gives y = 50.
            double x = normalizedXYZ.Xn * maxY;
            double y = normalizedXYZ.Yn * maxY;
            double z = normalizedXYZ.Zn * maxY;
            switch (lookupSpace)
            {
                case ColorspaceLUT_LookUpSpace.XYZ:
                    return new Tuple<double, double, double>(x, y, z);

                case ColorspaceLUT_LookUpSpace.XnYnZn:
                    // Returns the stored normalized components without scaling.
                    return new Tuple<double, double, double>(normalizedXYZ.Xn, normalizedXYZ.Yn, normalizedXYZ.Zn);

                case ColorspaceLUT_LookUpSpace.Lab:
                    // Lab is computed relative to the gamut white, mirroring the Lab decode in
                    // ToXYZ.
                    Lab_CH lab = Formulas.LabCH(normalizedXYZ, gamut.White);
                    return new Tuple<double, double, double>(lab.L, lab.a, lab.b);

                case ColorspaceLUT_LookUpSpace.LinearRGB:
                    // The gamut's XYZ-to-RGB conversion takes the normalized values directly, so
                    // the linear RGB is on the normalized scale with no maxY factor.
                    LinearRGB rgb = Formulas.XYZtoRGB_(normalizedXYZ, gamut);
                    return new Tuple<double, double, double>(rgb.LinearRed, rgb.LinearGreen, rgb.LinearBlue); ;

                case ColorspaceLUT_LookUpSpace.SignalRGB:
                    {
                        rgb = Formulas.XYZtoRGB_(normalizedXYZ, gamut);
                        // Linear RGB is encoded per channel with the gamma OETF over minY..maxY,
                        // which is the inverse of the EOTF step in ToXYZ.
                        double r = gamma.OETF(rgb.LinearRed, minY, maxY);
                        double g = gamma.OETF(rgb.LinearGreen, minY, maxY);
                        double b = gamma.OETF(rgb.LinearBlue, minY, maxY);
                        return new Tuple<double, double, double>(r, g, b);
                    }

                case ColorspaceLUT_LookUpSpace.SignalRGB_LutPerc:
                    {
                        rgb = Formulas.XYZtoRGB_(normalizedXYZ, gamut);
                        double r = gamma.OETF(rgb.LinearRed, minY, maxY);
                        double g = gamma.OETF(rgb.LinearGreen, minY, maxY);
                        double b = gamma.OETF(rgb.LinearBlue, minY, maxY);
                        // These are the same constants that ToXYZ subtracts and divides by, so
                        // multiplying and then adding the pedestal here inverts that step exactly.
                        const double dividor = 85.63049853372434, pedistal = 6.256109481915933;
                        if (isVideo)
                        {
                            r = r * dividor + pedistal;
                            g = g * dividor + pedistal;
                            b = b * dividor + pedistal;
                        }
                        else
                        {
                            // Full range reports percentages: a signal of 0.5 becomes 50.
                            r *= 100;
                            g *= 100;
                            b *= 100;
                        }

                        return new Tuple<double, double, double>(r, g, b);
                    }

                case ColorspaceLUT_LookUpSpace.SignalRGB_Lut12Bit:
                    {
                        rgb = Formulas.XYZtoRGB_(normalizedXYZ, gamut);
                        double r = gamma.OETF(rgb.LinearRed, minY, maxY);
                        double g = gamma.OETF(rgb.LinearGreen, minY, maxY);
                        double b = gamma.OETF(rgb.LinearBlue, minY, maxY);
                        double dividor = 4096d; // 12 bit can represent 4096 values starting from index 0
                        double pedistal = 0;
                        if (isVideo)
                        {
                            dividor = 3504;
                            pedistal = 256;
                        }
                        // Results are rounded to whole code values, so a round trip through ToXYZ
                        // only returns the original where it was an integer. A signal of 0.5 gives
                        // 2048 in full range and 0.5 × 3504 + 256 = 2008 in video range.
                        r = Math.Round(r * dividor + pedistal);
                        g = Math.Round(g * dividor + pedistal);
                        b = Math.Round(b * dividor + pedistal);

                        return new Tuple<double, double, double>(r, g, b);
                    }

                case ColorspaceLUT_LookUpSpace.PQ_RGB:
                    {
                        rgb = Formulas.XYZtoRGB_(normalizedXYZ, gamut);
                        // Normalized linear RGB is multiplied by maxY to get nits before PQ
                        // encoding, which undoes the divide by maxY in ToXYZ's PQ_RGB case.
                        double r = Gamma_ST2084.NitsToPQPerc(rgb.LinearRed * maxY);
                        double g = Gamma_ST2084.NitsToPQPerc(rgb.LinearGreen * maxY);
                        double b = Gamma_ST2084.NitsToPQPerc(rgb.LinearBlue * maxY);
                        return new Tuple<double, double, double>(r, g, b);
                    }

                case ColorspaceLUT_LookUpSpace.LUV:
                    // Luv is computed against the gamut white, the same white that ToXYZ's LUV
                    // case uses.
                    LUV_CH luv = Formulas.LuvCH(normalizedXYZ, gamut.White);
                    return new Tuple<double, double, double>(luv.L, luv.U, luv.V);

                case ColorspaceLUT_LookUpSpace.xyY:
                    // Only the x and y chromaticity is kept from Formulas.xyz, and normalized Y is
                    // returned as the third value.
                    Formulas.xyz(normalizedXYZ.Xn, normalizedXYZ.Yn, normalizedXYZ.Zn, out double xX, out double yY, out double zZ);
                    return new Tuple<double, double, double>(xX, yY, normalizedXYZ.Yn);

                case ColorspaceLUT_LookUpSpace.uvY:
                    // Returns the second and third outputs of Formulas.Luv together with
                    // normalized Y.
                    Formulas.Luv(normalizedXYZ.Xn, normalizedXYZ.Yn, normalizedXYZ.Zn, out double tU, out double vV, out double wW);
                    return new Tuple<double, double, double>(vV, wW, normalizedXYZ.Yn);

                case ColorspaceLUT_LookUpSpace.xy_GammaY:
                    {
                        Formulas.xyz(normalizedXYZ.Xn, normalizedXYZ.Yn, normalizedXYZ.Zn, out xX, out yY, out zZ);
                        // The chromaticity stays linear, and only normalized Y is OETF-encoded,
                        // mirroring the xy_GammaY decode.
                        double Y = gamma.OETF(normalizedXYZ.Yn, minY, maxY);
                        return new Tuple<double, double, double>(xX, yY, Y);
                    }

                case ColorspaceLUT_LookUpSpace.xy_PQY:
                    {
                        Formulas.xyz(normalizedXYZ.Xn, normalizedXYZ.Yn, normalizedXYZ.Zn, out xX, out yY, out zZ);
                        // PQ encoding uses the absolute y in nits computed at the top of the
                        // method, not normalized Yn.
                        double Yn = Gamma_ST2084.NitsToPQPerc(y);
                        return new Tuple<double, double, double>(xX, yY, Yn);
                    }

                case ColorspaceLUT_LookUpSpace.uv_GammaY:
                    {
                        Formulas.Luv(normalizedXYZ.Xn, normalizedXYZ.Yn, normalizedXYZ.Zn, out tU, out vV, out wW);
                        // Luminance is encoded with the gamma OETF on normalized Yn, mirroring the
                        // uv_GammaY decode.
                        double Y = gamma.OETF(normalizedXYZ.Yn, minY, maxY);
                        return new Tuple<double, double, double>(vV, wW, Y);
                    }

                case ColorspaceLUT_LookUpSpace.uv_PQY:
                    {
                        Formulas.Luv(normalizedXYZ.Xn, normalizedXYZ.Yn, normalizedXYZ.Zn, out tU, out vV, out wW);
                        // As in xy_PQY, luminance is PQ-encoded from absolute nits.
                        double Yn = Gamma_ST2084.NitsToPQPerc(y);
                        return new Tuple<double, double, double>(vV, wW, Yn);
                    }

                case ColorspaceLUT_LookUpSpace.Gamma_XYZ:
                    {
                        // Each normalized component is OETF-encoded on its own, the inverse of the
                        // Gamma_XYZ decode.
                        double X = gamma.OETF(normalizedXYZ.Xn, minY, maxY);
                        double Y = gamma.OETF(normalizedXYZ.Yn, minY, maxY);
                        double Z = gamma.OETF(normalizedXYZ.Zn, minY, maxY);
                        return new Tuple<double, double, double>(X, Y, Z);
                    }

                case ColorspaceLUT_LookUpSpace.PQ_XYZ:
                    {
                        // Each absolute component in nits is PQ-encoded on its own.
                        double X = Gamma_ST2084.NitsToPQPerc(x);
                        double Y = Gamma_ST2084.NitsToPQPerc(y);
                        double Z = Gamma_ST2084.NitsToPQPerc(z);
                        return new Tuple<double, double, double>(X, Y, Z);
                    }

                case ColorspaceLUT_LookUpSpace.JND_XYZ:
                    {
                        // Each absolute component is converted to the JND scale, the inverse of
                        // JND_To_Y in ToXYZ.
                        double X = Formulas.Y_To_JND(x);
                        double Y = Formulas.Y_To_JND(y);
                        double Z = Formulas.Y_To_JND(z);
                        return new Tuple<double, double, double>(X, Y, Z);
                    }

                case ColorspaceLUT_LookUpSpace.ICtCp:
                    {
                        // ICtCp is computed from absolute XYZ in nits, not from normalized values.
                        var output = Formulas.XYZtoICtCp_PQ(new XYZ(x, y, z));
                        return new Tuple<double, double, double>(output.I, output.Ct, output.Cp);
                    }

                case ColorspaceLUT_LookUpSpace.deICtCp_240:
                    {
                        // Scaled variants use the matching scaled ICtCp conversion, which pairs
                        // with FromScaled240 and FromScaled720 in ToXYZ.
                        var output = Formulas.XYZtoICtCp_PQ_Scaled_240(new XYZ(x, y, z));
                        return new Tuple<double, double, double>(output.I, output.Ct, output.Cp);
                    }

                case ColorspaceLUT_LookUpSpace.deICtCp_720:
                    {
                        var output = Formulas.XYZtoICtCp_PQ_Scaled_720(new XYZ(x, y, z));
                        return new Tuple<double, double, double>(output.I, output.Ct, output.Cp);
                    }
                default:
                    // Reached for any lookup space this switch does not handle.
                    throw new ArgumentOutOfRangeException("LookUpSpace", lookupSpace + " not deffined");
            }

        }

        /// <summary>
        /// Replaces the gamut and gamma used by later conversions. IsVideo, MinY and MaxY keep
        /// their constructor values. Stored XnYnZn sides are not recomputed, so values set before
        /// the call are read back through the new gamut and gamma. Derived classes may override it.
        /// </summary>
        public virtual void SetGamutGamma(CalGamut gamut, IGammaFormula gammaFormula, bool is8Bit)
        {
            Gamut = gamut;
            Gamma = gammaFormula;
        }
    }
}
