/*
 * Defines named white points as shared static instances, each holding chromaticity x, y and
 * normalized tristimulus values with Yn fixed at 1. Most are built from illuminant data through
 * Formulas.Illuminant_To_xy, a few directly from x and y, and both constructors derive Xn and Zn
 * through Formulas.XZ. GetWhitePoint maps an enum value to its instance, and GetWhitePoints lists
 * them for display while setting localized names on those shared instances. Equality comes in
 * three forms: the operators compare by type or chromaticity, IEquatable compares normalized
 * tristimulus values, and Equals(object) keeps reference equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows;
using CalAppPlatform;

namespace Cal.CalIO
{
    public class WhitePoints : IXnYnZn, IEquatable<IXnYnZn>
    {
        /// <summary>
        /// Static fields initialize in declaration order; none of these refers to another, only to
        /// Illuminants and the Create helpers.
        /// </summary>
        public static readonly WhitePoints D50 = new WhitePoints(Illuminants.D50, WhitePointTargets.D50);
        public static readonly WhitePoints D55 = new WhitePoints(Illuminants.D55, WhitePointTargets.D55);
        public static readonly WhitePoints D65 = new WhitePoints(Illuminants.D65, WhitePointTargets.D65);
        public static readonly WhitePoints D75 = new WhitePoints(Illuminants.D75, WhitePointTargets.D75);
        public static readonly WhitePoints D93 = Create_D93();

        public static readonly WhitePoints A = new WhitePoints(Illuminants.A, WhitePointTargets.A);
        public static readonly WhitePoints E = new WhitePoints(Illuminants.E, WhitePointTargets.E);
        public static readonly WhitePoints C = new WhitePoints(Illuminants.C, WhitePointTargets.C);
        public static readonly WhitePoints D_Cinema = Create_DCinema();
        /// <summary>
        /// 2200 K on the Planckian locus (tungsten-like camera white).
        /// </summary>
        public static readonly WhitePoints K2200 = new WhitePoints(0.5018, 0.4152, WhitePointTargets._2200);

        /// <summary>
        /// Native and Custom reuse D65's illuminant data, so they carry D65's x and y and differ
        /// only in type.
        /// </summary>
        public static readonly WhitePoints Native = new WhitePoints(Illuminants.D65, WhitePointTargets.Native);

        public static readonly WhitePoints Custom = new WhitePoints(Illuminants.D65, WhitePointTargets.Custom);

        public static readonly WhitePoints OledJuddVosD65 = Create_OledJuddVosD65();

        /// <summary>
        /// Assigned only in GetWhitePoints, so it stays null until that method has run.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Set when created. 
        /// </summary>
        public WhitePointTargets WhitePointType { get; private set; }

        public double x {get; private set;}
        public double y {get; private set;}

        public double Xn { get; private set; } //lowercase X,Y
                                               // happen to work for Luminance when Scale = 100;
        public double Yn { get { return 1; } }
        public double Zn { get; private set; }

        /// <summary>
        /// This constructor sets x and y and derives Xn and Zn from them, for D93, D_Cinema and
        /// OledJuddVosD65.
        /// </summary>
        private WhitePoints(double x, double y, WhitePointTargets whitePoint)
        {
            this.x = x;
            this.y = y;
            WhitePointType = whitePoint;
            double _Xn;
            double _Zn;
            // Passing Y = 1 makes Xn and Zn the white's tristimulus values at unit luminance.
            Formulas.XZ(x, y, 1, out _Xn, out _Zn);
            Xn = _Xn;
            Zn = _Zn;
        }
        public WhitePoints(Illuminant illuminateData, WhitePointTargets whitePoint)
        {
            double _x;
            double _y;
            // Uses the 2° standard observer; the resulting chromaticity then goes through the same
            // Y = 1 derivation as the private constructor.
            Formulas.Illuminant_To_xy(StandardObserver.TwoDegObserver, illuminateData, out _x, out _y);
            x = _x;
            y = _y;
            WhitePointType = whitePoint;
            //inverse x/y if y isn't 0 to get normalized luminance values
            double _Xn;
            double _Zn;
            Formulas.XZ(x, y, 1, out _Xn, out _Zn);
            Xn = _Xn;
            Zn = _Zn;
        }

        /// <summary>
        /// Returns the shared instance, so a Name set through any caller is seen by every other; an
        /// enum member without a case throws.
        /// </summary>
        public static WhitePoints GetWhitePoint(WhitePointTargets target)
        {
            switch(target)
            {
                case WhitePointTargets.A:
                    return A;
                case WhitePointTargets.D50:
                    return D50;
                case WhitePointTargets.D55:
                    return D55;
                case WhitePointTargets.D65:
                    return D65;
                case WhitePointTargets.D75:
                    return D75;
                case WhitePointTargets.D93:
                    return D93;
                case WhitePointTargets.E:
                    return E;
                case WhitePointTargets.C:
                    return C;
                case WhitePointTargets.D_Cinema:
                    return D_Cinema;
                case WhitePointTargets.Native:
                    return Native;
                case WhitePointTargets.OledJuddVosD65:
                    return OledJuddVosD65;
                case WhitePointTargets.Custom:
                    return Custom;
                case WhitePointTargets._2200:
                    return K2200;
                default:
                    throw new Exception("Unkown White Point Target");
            }
        }
        /// <summary>
        /// Builds a display list with D65 first, then the other enum members in Enum.GetValues
        /// order (ascending underlying value), Native only when withNative is true, and Custom
        /// last. Each Name is set from Localizer on the shared instance, so the localized names
        /// remain after the call.
        /// </summary>
        public static WhitePoints[] GetWhitePoints(bool withNative)
        {
            D65.Name = Localizer.LOC(D65.WhitePointType.ToString());
            List<WhitePoints> returnList = new List<WhitePoints>() { D65 };
            foreach(WhitePointTargets t in(WhitePointTargets[])Enum.GetValues(typeof(WhitePointTargets)))
            {
                switch (t)
                {
                    case WhitePointTargets.D65:
                        // D65 and Custom are skipped because they are placed explicitly at the
                        // front and the end.
                        continue;
                    case WhitePointTargets.Custom:
                        continue;
                }
                if (withNative || t != WhitePointTargets.Native)
                {
                    WhitePoints white = GetWhitePoint(t);
                    white.Name = Localizer.LOC(t.ToString());
                    returnList.Add(white);
                }
            }
            Custom.Name = Localizer.LOC(Custom.WhitePointType.ToString());
            returnList.Add(Custom);
            return returnList.ToArray();
        }

        /// <summary>
        /// Based on the DCI White Point 0.314 x and 0.351 y from the document below
        /// http://www.dcimovies.com/archives/spec_v1_2/DCI_DCinema_System_Spec_v1_2.pdf        
        /// </summary>
        private static WhitePoints Create_DCinema()
        {
            // Sums the three primaries: each tuple gives x, y and a luminance, XZ derives that
            // primary's X and Z, and the luminances add into Y. xyz then turns the summed X, Y, Z
            // back into chromaticity, and only x and y are kept. Decimal is used throughout, with
            // conversion to double only at the end.
            decimal X = 0;
            decimal Y = 0;
            decimal Z = 0;
            Tuple<decimal, decimal, decimal> red = new Tuple<decimal, decimal, decimal>(0.68M, 0.32M, 10.06M);
            Tuple<decimal, decimal, decimal> green = new Tuple<decimal, decimal, decimal>(0.265M, 0.69M, 34.64M);
            Tuple<decimal, decimal, decimal> blue = new Tuple<decimal, decimal, decimal>(0.15M, 0.06M, 3.31M);
            foreach (Tuple<decimal, decimal, decimal> set in new Tuple<decimal, decimal, decimal>[] { red, green, blue })
            {
                decimal _X;
                decimal _Z;
                Cal.CalIO.Formulas.XZ(set.Item1, set.Item2, set.Item3, out _X, out _Z);
                X += _X;
                Y += set.Item3;
                Z += _Z;
            }
            decimal white_x;
            decimal white_y;
            decimal white_z;
            Cal.CalIO.Formulas.xyz(X, Y, Z, out white_x, out white_y, out white_z);
            return new WhitePoints((double)white_x, (double)white_y, WhitePointTargets.D_Cinema);
        }
        /// <summary>
        /// White point according to the 
        /// Judd & Vos 1931 - Corrected Color Matching Functions 1994 
        /// Luxexcel LiconicLED Product NoteAugust 11, 2016
        /// http://www.luxexcel.com/app/uploads/2017/01/Setting-targets-during-calibration.pdf
        /// </summary>
        private static WhitePoints Create_OledJuddVosD65()
        {
            // Built through the private constructor, so Xn and Zn come from this x and y at Y = 1.
            return new WhitePoints(0.3067, 0.3180, WhitePointTargets.OledJuddVosD65);
        }
        /// <summary>
        /// Based on ROHM Semiconductor's LED Optical Characteristics
        /// https://www.rohm.com/support/led-optical-characteristics
        /// transferred from XYZ coordinates provided
        /// </summary>
        private static WhitePoints Create_D93()
        {
            return new WhitePoints(0.283145, 0.297113, WhitePointTargets.D93);
        }

        /// <summary>
        /// Named types print the type and x, y to four decimals in invariant culture, so D93 gives
        /// "D93 0.2831, 0.2971"; Native and Custom print only the type name.
        /// </summary>
        public override string ToString()
        {
            if(WhitePointType != WhitePointTargets.Native && WhitePointType != WhitePointTargets.Custom)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0} {1}, {2}", WhitePointType.ToString(), x.ToString("0.####", CultureInfo.InvariantCulture), y.ToString("0.####", CultureInfo.InvariantCulture));
            }
            return WhitePointType.ToString();
        }
        /// <summary>
        /// Appends spaces until the length reaches totalCount; a string already that long or longer
        /// comes back unchanged.
        /// </summary>
        public static string PadString(string originalString, int totalCount)
        {
            while (originalString.Length < totalCount)
            {
                originalString += " ";
            }
            return originalString;
        }
        /// <summary>
        /// Two instances are equal when they share a type other than Custom, or when x and y match
        /// exactly; null equals only null. Native == D65 is therefore true through the second test,
        /// since both carry D65's x and y, while two Custom instances with different x, y are
        /// unequal.
        /// </summary>
        public static bool operator ==(WhitePoints lhObj, WhitePoints rhObj)
        {
            if (((object)lhObj == null) || ((object)rhObj == null))
            {
                return (((object)lhObj) == ((object)rhObj));
            }
            else
            {
                if (lhObj.WhitePointType == rhObj.WhitePointType && rhObj.WhitePointType != WhitePointTargets.Custom)
                {
                    return true;
                }
                else if(lhObj.x == rhObj.x && lhObj.y == rhObj.y)
                {
                    return true;
                }
                return false;
            }
        }
        public static bool operator !=(WhitePoints lhObj, WhitePoints rhObj)
        {
            return !(lhObj == rhObj);
        }
        /// <summary>
        /// Defers to object's reference equality, unlike the operators.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        public override int GetHashCode()
        {
            // The hash depends only on WhitePointType.
            return WhitePointType.GetHashCode();
        }

        /// <summary>
        /// Compares normalized tristimulus values exactly, so it can equate instances of different
        /// types, such as D65 and Native, or this instance and another IXnYnZn implementation.
        /// </summary>
        public bool Equals(IXnYnZn other)
        {
            if (other == null)
            {
                return false;
            }
            return (Xn == other.Xn && Yn == other.Yn && Zn == other.Zn);
        }
    }
}
