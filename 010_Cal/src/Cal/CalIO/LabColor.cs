/*
 * Holds colour coordinates in L*a*b* and L*u*v* with their derived chroma and hue, and computes
 * difference metrics between a measured and a target colour. DeltaEs keeps both colours normalised
 * to the white, plus an absolute luminance scale. Its instance GetDE converts them through
 * Formulas into Lab, Luv, u′v′ or ICtCp on each call and measures the gap. The static GetDE
 * overloads either guard a null DeltaEs or read a value already stored on a MeasureDataPoint.
 * Nothing is cached, so each property read recomputes.
 */
using System;

namespace Cal.CalIO
{
    /// <summary>
    /// A colour in L*a*b* whose chroma and hue are worked out once in the constructor; the setters
    /// are private, so a value does not change after construction.
    /// </summary>
    public struct Lab_CH : IL_XY_CH
    {
        // L*a*b*
        public double L
        {
            get; private set;
        }

        public double a
        {
            get; private set;
        }

        public double b
        {
            get; private set;
        }

        // L*C*h°
        public double C
        {
            get; private set;
        }

        public double H
        {
            get; private set;
        }


        /// <summary>
        /// Calling this() first zeroes every backing field, which a struct constructor needs before
        /// it can assign through its auto-property setters.
        /// </summary>
        public Lab_CH(double L, double a, double b) : this()
        {
            this.L = L;
            this.a = a;
            this.b = b;

            // Chroma is the distance from the neutral axis, e.g. a = 3 and b = 4 give C = 5; a NaN
            // input yields 0 instead of spreading NaN.
            C = Math.Sqrt(Math.Pow(a, 2) + Math.Pow(b, 2));
            C = double.IsNaN(C) ? 0 : C;

            // Atan2 gives an angle in (-180, 180], so the wrap below moves negative angles into
            // [0, 360): a = 0 and b = -1 give -90, stored as 270. Atan2(0, 0) is 0, so a neutral
            // colour has hue 0.
            H = Math.Atan2(b, a) * (180 / Math.PI);
            H = double.IsNaN(H) ? 0 : H;
            if (H >= 360)
                H -= 360;
            if (H < 0)
                H += 360;
        }

        /// <summary>
        /// The interface sees a and b as its X and Y axes, so code written against IL_XY_CH can
        /// handle Lab and Luv alike.
        /// </summary>
        double IL_XY_CH.X => a;
        double IL_XY_CH.Y => b;
    }

    /// <summary>
    /// The L*u*v* counterpart of Lab_CH: chroma and hue come from U and V in the same way, with the
    /// same NaN handling and [0, 360) hue range.
    /// </summary>
    public struct LUV_CH : IL_XY_CH
    {
        // L*u*v*
        public double L
        {
            get; private set;
        }

        public double U
        {
            get; private set;
        }

        public double V
        {
            get; private set;
        }

        // L*C*h°
        public double C
        {
            get; private set;
        }

        public double H
        {
            get; private set;
        }


        public LUV_CH(double L, double U, double V) : this()
        {
            this.L = L;
            this.U = U;
            this.V = V;

            C = Math.Sqrt(Math.Pow(U, 2) + Math.Pow(V, 2));
            C = double.IsNaN(C) ? 0 : C;

            H = Math.Atan2(V, U) * (180 / Math.PI);
            H = double.IsNaN(H) ? 0 : H;
            if (H >= 360)
                H -= 360;
            if (H < 0)
                H += 360;
        }

        /// <summary>
        /// U and V fill the interface's X and Y axes, as a and b do for Lab_CH.
        /// </summary>
        double IL_XY_CH.X => U;
        double IL_XY_CH.Y => V;
    }

    /// <summary>
    /// The colour differences between a measured and a target colour, both normalised to the
    /// white (Y = 1); maxY gives the absolute scale for the luminance based formulas (JND, ICtCp).
    /// Signed differences are measured minus target.
    /// </summary>
    public class DeltaEs
    {
        /// <summary>
        /// Both colours and the white are relative values (white Y = 1); maxY is used only to turn
        /// them into absolute luminance.
        /// </summary>
        private readonly IXnYnZn measured;
        private readonly IXnYnZn target;
        private readonly IXnYnZn white;
        private readonly double maxY;

        /// <summary>
        /// No colours: every difference is 0.
        /// </summary>
        public DeltaEs()
        {
        }

        public DeltaEs(IXnYnZn measured, IXnYnZn target, IXnYnZn white, double maxY)
        {
            this.measured = measured;
            this.target = target;
            this.white = white;
            this.maxY = maxY;
        }

        public double dE2000
        {
            get { return GetDE(DeltaEFormulas.dE2000); }
        }

        public double dE76_Lab
        {
            get { return GetDE(DeltaEFormulas.dE76_Lab); }
        }

        /// <summary>
        /// 0 when there is no difference set (no neighbour).
        /// </summary>
        public static double GetDE(DeltaEs deltaEs, DeltaEFormulas formula)
        {
            return deltaEs == null ? 0.0 : deltaEs.GetDE(formula);
        }

        /// <summary>
        /// A measured point's own difference from its target under a formula.
        /// </summary>
        public static double GetDE(MeasureDataPoint point, DeltaEFormulas formula)
        {
            // Reads the difference already stored on the point instead of recomputing it.
            // Delta_E_JNCD has no stored field and is derived from dE_uv_TG18 the same way the
            // instance method derives it, e.g. 0.006 gives 1.5. An unknown formula throws.
            switch (formula)
            {
                case DeltaEFormulas.dE2000: return point.dE2000;
                case DeltaEFormulas.dE94: return point.dE94;
                case DeltaEFormulas.dE94_L: return point.dE94_L;
                case DeltaEFormulas.dE94_C: return point.dE94_C;
                case DeltaEFormulas.dE94_H: return point.dE94_H;
                case DeltaEFormulas.Signed_dE94_L: return point.Signed_dE94_L;
                case DeltaEFormulas.Signed_dE94_C: return point.Signed_dE94_C;
                case DeltaEFormulas.Signed_dE94_H: return point.Signed_dE94_H;
                case DeltaEFormulas.dE76_Lab: return point.dE76_Lab;
                case DeltaEFormulas.dE76_LUV: return point.dE76_LUV;
                case DeltaEFormulas.dE_ICtCp_240: return point.dE_ICtCp_240;
                case DeltaEFormulas.de_ITP: return point.dEITP;
                case DeltaEFormulas.dE_JND: return point.dE_JND;
                case DeltaEFormulas.Signed_dE_JND: return point.Signed_dE_JND;
                case DeltaEFormulas.dEuv: return point.dEuv;
                case DeltaEFormulas.dEuvDiff: return point.dEuvDiff;
                case DeltaEFormulas.dE_uv_TG18: return point.dE_uv_TG18;
                case DeltaEFormulas.Delta_E_JNCD: return point.dE_uv_TG18 / 0.004;
                case DeltaEFormulas.dE_Max: return point.dEMax;
                default: throw new ArgumentOutOfRangeException(nameof(formula));
            }
        }

        public double GetDE(DeltaEFormulas formula)
        {
            // A missing colour, as after the parameterless constructor, makes every formula return
            // 0; white is not checked here.
            if (measured == null || target == null)
                return 0.0;
            switch (formula)
            {
                case DeltaEFormulas.dE2000:
                    // The target is passed first, as the reference colour of the pair.
                    return Formulas.DeltaE2000(Formulas.LabCH(target, white), Formulas.LabCH(measured, white));
                case DeltaEFormulas.dE76_Lab:
                    {
                        Lab_CH t = Formulas.LabCH(target, white);
                        Lab_CH m = Formulas.LabCH(measured, white);
                        return Distance(m.L - t.L, m.a - t.a, m.b - t.b);
                    }
                case DeltaEFormulas.dE76_LUV:
                    {
                        LUV_CH t = Formulas.LuvCH(target, white);
                        LUV_CH m = Formulas.LuvCH(measured, white);
                        return Distance(m.L - t.L, m.U - t.U, m.V - t.V);
                    }
                case DeltaEFormulas.dE94:
                    {
                        // The combined CIE94 value is the Euclidean length of the three weighted
                        // terms.
                        GetDE94(out double l, out double c, out double h);
                        return Distance(l, c, h);
                    }
                case DeltaEFormulas.dE94_L:
                case DeltaEFormulas.Signed_dE94_L:
                    {
                        GetDE94(out double l, out _, out _);
                        // Each unsigned variant takes the absolute value of the same signed term,
                        // so the two always agree in size.
                        return formula == DeltaEFormulas.dE94_L ? Math.Abs(l) : l;
                    }
                case DeltaEFormulas.dE94_C:
                case DeltaEFormulas.Signed_dE94_C:
                    {
                        GetDE94(out _, out double c, out _);
                        return formula == DeltaEFormulas.dE94_C ? Math.Abs(c) : c;
                    }
                case DeltaEFormulas.dE94_H:
                case DeltaEFormulas.Signed_dE94_H:
                    {
                        GetDE94(out _, out _, out double h);
                        return formula == DeltaEFormulas.dE94_H ? Math.Abs(h) : h;
                    }
                case DeltaEFormulas.dE_ICtCp_240:
                    // ICtCp needs absolute XYZ, so both colours are scaled by maxY first; the 240
                    // and 720 variants differ only in which Formulas conversion is used.
                    return ICtCpDistance(Formulas.XYZtoICtCp_PQ_Scaled_240(Absolute(measured)), Formulas.XYZtoICtCp_PQ_Scaled_240(Absolute(target)));
                case DeltaEFormulas.de_ITP:
                    return ICtCpDistance(Formulas.XYZtoICtCp_PQ_Scaled_720(Absolute(measured)), Formulas.XYZtoICtCp_PQ_Scaled_720(Absolute(target)));
                case DeltaEFormulas.dE_JND:
                    // JND works on absolute luminance, e.g. Yn 0.5 with maxY 200 gives 100 for the
                    // measured side; only Y is used, so chromaticity is ignored.
                    return Math.Abs(Formulas.Y_To_JND(measured.Yn * maxY) - Formulas.Y_To_JND(target.Yn * maxY));
                case DeltaEFormulas.Signed_dE_JND:
                    return Formulas.Y_To_JND(measured.Yn * maxY) - Formulas.Y_To_JND(target.Yn * maxY);
                case DeltaEFormulas.dEuv:
                    {
                        // Distance in the CIE 1960 uv plane; the third axis is passed as 0, so
                        // Distance acts in two dimensions.
                        uv1960(measured, out double um, out double vm);
                        uv1960(target, out double ut, out double vt);
                        return Distance(um - ut, vm - vt, 0);
                    }
                case DeltaEFormulas.dEuvDiff:
                    {
                        uv1960(measured, out double um, out double vm);
                        uv1960(target, out double ut, out double vt);
                        uv1960(white, out double uw, out double vw);
                        double d = Distance(um - ut, vm - vt, 0);
                        // The sign shows whether the measured point sits farther from the white's
                        // chromaticity than the target (positive) or nearer (negative); equal
                        // distances count as positive.
                        return Distance(um - uw, vm - vw, 0) >= Distance(ut - uw, vt - vw, 0) ? d : -d;
                    }
                case DeltaEFormulas.dE_uv_TG18:
                    return uvPrimeDistance();
                case DeltaEFormulas.Delta_E_JNCD:
                    // Expresses the u′v′ distance in steps of 0.004, e.g. 0.002 becomes 0.5.
                    return uvPrimeDistance() / 0.004;
                case DeltaEFormulas.dE_Max:
                    // Takes the largest of dE76, dE94 and dE2000, each recomputed from the
                    // colours.
                    return Math.Max(GetDE(DeltaEFormulas.dE76_Lab), Math.Max(GetDE(DeltaEFormulas.dE94), GetDE(DeltaEFormulas.dE2000)));
                default:
                    throw new ArgumentOutOfRangeException(nameof(formula));
            }
        }

        /// <summary>
        /// CIE94 (graphic arts) lightness, chroma and hue terms, weighted by the target's chroma.
        /// </summary>
        private void GetDE94(out double dL, out double dC, out double dH)
        {
            Lab_CH t = Formulas.LabCH(target, white);
            Lab_CH m = Formulas.LabCH(measured, white);
            double chroma = m.C - t.C;
            // The hue term comes from ΔH² = Δa² + Δb² − ΔC²; rounding can push this slightly below
            // zero, so it is clamped before the square root.
            double hue2 = (m.a - t.a) * (m.a - t.a) + (m.b - t.b) * (m.b - t.b) - chroma * chroma;
            double hue = Math.Sqrt(Math.Max(0.0, hue2));
            // The hue angle difference is wrapped into [-180, 180] only to give the hue term a
            // sign, e.g. measured 350 and target 10 give -340, then 20, so dH is positive.
            double hueAngle = m.H - t.H;
            if (hueAngle > 180)
                hueAngle -= 360;
            if (hueAngle < -180)
                hueAngle += 360;
            dL = m.L - t.L;
            // Chroma and hue are divided by weights built from the target's chroma, so the same
            // raw gap counts for less on a saturated target; lightness is not weighted.
            dC = chroma / (1 + 0.045 * t.C);
            dH = (hueAngle < 0 ? -hue : hue) / (1 + 0.015 * t.C);
        }

        private XYZ Absolute(IXnYnZn xyz)
        {
            // Turns normalised values into absolute ones, e.g. Yn 0.5 with maxY 100 becomes Y 50.
            return new XYZ(xyz.Xn * maxY, xyz.Yn * maxY, xyz.Zn * maxY);
        }

        private double uvPrimeDistance()
        {
            // Uses the u′ and v′ outputs of Formulas.Luv and discards L, so lightness plays no
            // part.
            Formulas.Luv(measured.Xn, measured.Yn, measured.Zn, out _, out double um, out double vm);
            Formulas.Luv(target.Xn, target.Yn, target.Zn, out _, out double ut, out double vt);
            return Distance(um - ut, vm - vt, 0);
        }

        private static void uv1960(IXnYnZn xyz, out double u, out double v)
        {
            Formulas.Luv(xyz.Xn, xyz.Yn, xyz.Zn, out _, out u, out double vPrime);
            // CIE 1960 v is two thirds of v′, while u equals u′ and is kept as it is.
            v = vPrime * 2.0 / 3.0;
        }

        private static double ICtCpDistance(ICtCp first, ICtCp second)
        {
            return Distance(first.I - second.I, first.Ct - second.Ct, first.Cp - second.Cp);
        }

        private static double Distance(double d1, double d2, double d3)
        {
            return Math.Sqrt(d1 * d1 + d2 * d2 + d3 * d3);
        }
    }
}
