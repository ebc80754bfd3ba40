/*
 * Accepts linear 0–1 channel values, gamma-encodes each to a whole percentage, and passes those to
 * the integer RGB constructor.
 */
using System;

namespace Cal.CalIO
{
    public class ColorDefinition_Linear_RGB : ColorDefinition_RGB
    {
        public ColorDefinition_Linear_RGB(double red, double green, double blue, string name) 
            : base (ConvertLinearToPercent(red), ConvertLinearToPercent(green), ConvertLinearToPercent(blue), name)
        {


        }

        private static int ConvertLinearToPercent(double value)
        {
            // The power 1/2.2 reverses the base class's Encode; e.g. 0.5 gives 72.97, which rounds
            // to 73.
            return (int)Math.Round( Math.Pow(value, 0.45454545454545453) * 100.0, MidpointRounding.ToEven);
        }
    }

}
