/*
 * Keeps, for one level, the expected XYZ of each primary and of white, computed from a gamut and a
 * white luminance, next to raw XYZ slots for primaries, secondaries and white. The raw slots start
 * at zero and are filled by callers or all at once with one black reading. The two lookups map a
 * primary, or a pair of primaries, to its raw slot and throw for anything else.
 */
using CalAppPlatform;
using System;
using System.Drawing;
using System.Windows.Forms;
using Cal.CalIO;

namespace Cal.CalIO
{
    /// <summary>Describes levels for specified underlying colors provided.</summary>
    public class MultiMatrixLevel 
    {
        /// <summary>
        /// Each expected color is the unit linear RGB for that channel (white is 1,1,1) converted
        /// to XYZ through the gamut at white_Y; the cast throws if the gamut does not implement
        /// IGamutConversionSpace.
        /// </summary>
        public MultiMatrixLevel (CalGamut gamut, double white_Y)
        {
            var xyz = Formulas.RGBtoXYZ_(new LinearRGB(1, 0, 0), (IGamutConversionSpace)gamut, white_Y);
            Red = new XYZ(xyz, white_Y);
            xyz = Formulas.RGBtoXYZ_(new LinearRGB(0, 1, 0), (IGamutConversionSpace)gamut, white_Y);
            Green = new XYZ(xyz, white_Y);
            xyz = Formulas.RGBtoXYZ_(new LinearRGB(0, 0, 1), (IGamutConversionSpace)gamut, white_Y);
            Blue = new XYZ(xyz, white_Y);
            xyz = Formulas.RGBtoXYZ_(new LinearRGB(1, 1, 1), (IGamutConversionSpace)gamut, white_Y);
            White = new XYZ(xyz, white_Y);

            // Raw readings stay zero until a caller sets them or SetAllForBlack fills them.
            RawRed = new XYZ(0, 0, 0);
            RawGreen = new XYZ(0, 0, 0);
            RawBlue = new XYZ(0, 0, 0);
            RawCyan = new XYZ(0, 0, 0);
            RawMagenta = new XYZ(0, 0, 0);
            RawYellow = new XYZ(0, 0, 0);
            RawWhite = new XYZ(0, 0, 0);
        }
        public MultiMatrixLevel()
        {
            Red = new XYZ(0, 0, 0);
            Green = new XYZ(0, 0, 0);
            Blue = new XYZ(0, 0, 0);
            White = new XYZ(0, 0, 0);

            RawRed = new XYZ(0, 0, 0);
            RawGreen = new XYZ(0, 0, 0);
            RawBlue = new XYZ(0, 0, 0);
            RawCyan = new XYZ(0, 0, 0);
            RawMagenta = new XYZ(0, 0, 0);
            RawYellow = new XYZ(0, 0, 0);
            RawWhite = new XYZ(0, 0, 0);
        }

        /// <summary>
        /// Puts the same black reading into all seven raw slots, leaving the expected Red, Green,
        /// Blue and White values unchanged.
        /// </summary>
        public void SetAllForBlack(XYZ rawBlack)
        {
            RawRed = rawBlack;
            RawGreen = rawBlack;
            RawBlue = rawBlack;
            RawCyan = rawBlack;
            RawMagenta = rawBlack;
            RawYellow = rawBlack;
            RawWhite = rawBlack;
        }
        public XYZ Red { get; private set; }
        public XYZ Green { get; private set; }
        public XYZ Blue { get; private set; }
        public XYZ White { get; private set; }

        /// <summary>
        /// Raw slots have public setters, while the expected values above can only be set by the
        /// constructors.
        /// </summary>
        public XYZ RawRed { get; set; }
        public XYZ RawGreen { get; set; }
        public XYZ RawBlue { get; set; }
        public XYZ RawCyan { get; set; }
        public XYZ RawMagenta { get; set; }
        public XYZ RawYellow { get; set; }
        public XYZ RawWhite { get; set; }

        /// <summary>
        /// The order of the two colors does not matter, so Blue with Green also returns cyan;
        /// passing the same color twice, or any non-primary, throws.
        /// </summary>
        public XYZ GetRawSecondaryColor(GamutColor color1, GamutColor color2)
        {
            if ((color1 == GamutColor.Green && color2 == GamutColor.Blue) || (color1 == GamutColor.Blue && color2 == GamutColor.Green))
            {
                return RawCyan;
            }
            if ((color1 == GamutColor.Red && color2 == GamutColor.Blue) || (color1 == GamutColor.Blue && color2 == GamutColor.Red))
            {
                return RawMagenta;
            }
            if ((color1 == GamutColor.Red && color2 == GamutColor.Green) || (color1 == GamutColor.Green && color2 == GamutColor.Red))
            {
                return RawYellow;
            }
            throw new ArgumentException(string.Format("Color 1 {0} and Color 2 {1} are not both primary colors.", color1.ToString(), color2.ToString()));
        }

        /// <summary>
        /// Only Red, Green and Blue are accepted; any other GamutColor throws ArgumentException.
        /// </summary>
        public XYZ GetRawPrimaryColor(GamutColor color1)
        {
            if (color1 == GamutColor.Red)
            {
                return RawRed;
            }
            if (color1 == GamutColor.Green)
            {
                return RawGreen;
            }
            if (color1 == GamutColor.Blue)
            {
                return RawBlue;
            }
            throw new ArgumentException(string.Format("Color 1 {0} was not a primary colors.", color1.ToString()));
        }
    }
}
