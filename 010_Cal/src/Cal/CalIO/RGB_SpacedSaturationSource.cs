/*
 * Builds saturation test patches for a source whose input type is RGB_Spaced. Each colour is held
 * at the gamut code on its own channels, while the other channels step down from the gamut code
 * towards the black level by a fixed step. GetTriplets returns the RGB codes for each patch with a
 * saturation label. GetAvailablePercentages repeats the same loop to return just the labels, so
 * the two must stay in step. Grayscale and Measure2 get a single neutral patch instead.
 */
namespace Cal.CalIO
{

    using System;
    using System.Collections.Generic;

    using CalAppPlatform;

    internal class RGB_SpacedSaturationSource : BaseSaturationSource
    {
        private readonly ushort RequestedStepSize;

        public RGB_SpacedSaturationSource(SourceSaturationDescription description) : base(description)
        {
            // The step is checked before it is narrowed to ushort; a zero step would never advance
            // the loops below.
            if (description.StepSize <= 0)
                throw new ArgumentOutOfRangeException("Step size must be greater than zero");

            RequestedStepSize = (ushort)description.StepSize;

            if (HardwareDescription.InputType != SourceInputType.RGB_Spaced)
                throw new ArgumentOutOfRangeException(
                    "HardwareDescription.InputType",
                    "RGB_Spaced Based Saturation Source requires and input type of RGB_Spaced.");
        }

        public override bool SupportsLevels => true;

        internal override List<SourceSaturationBitPoint> GetTriplets(GamutColor saturationColor, IOptions options)
        {
            if (saturationColor == GamutColor.Grayscale || saturationColor == GamutColor.Measure2)
            {
                // Neutral colours have no saturation ramp, so a single patch at the gamut code on
                // all three channels is returned, labelled 0.
                ushort u = (ushort) options.GamutBit;

                return new List<SourceSaturationBitPoint>
                {
                    new SourceSaturationBitPoint
                    {
                        SaturationPercentLabel = 0,
                        Red = u,
                        Green = u,
                        Blue = u
                    }
                };
            }
            return GetForGamutColor(saturationColor, options);
        }

        private List<SourceSaturationBitPoint> GetForGamutColor(GamutColor saturationColor, IOptions options)
        {
            ushort blackLevel = (ushort) options.BlackLevel;
            ushort gamutBit = (ushort) options.GamutBit;

            ushort requestedStepSize = RequestedStepSize;
            if (!options.Is8Bit)
            {
                // The step is given in 8-bit codes, so for other depths it is multiplied by 4
                // (shifted left two bits) to cover the same share of the range.
                requestedStepSize <<= 2;
            }

            ushort bitRange = (ushort)(gamutBit - blackLevel);

            List<SourceSaturationBitPoint> triplets = new List<SourceSaturationBitPoint>();
            // Walks from one step below gamutBit down to just above blackLevel; the label is how
            // far the other channels have moved from gamut towards black. E.g. black 16, gamut 235
            // and step 50 in 8-bit give codes 185, 135, 85 and 35, with labels of about 0.23,
            // 0.46, 0.68 and 0.91.
            for (int i = (ushort)(gamutBit - requestedStepSize); i > blackLevel; i -= requestedStepSize)
            {
                double satLevel = 1.0 - ((double)i - (double)blackLevel) / bitRange;
                triplets.Add(GetTriplet(saturationColor, gamutBit, (ushort) i, satLevel));
            }

            // The fully saturated patch sits exactly at the black level and is added separately,
            // so it is present even when the step does not land on blackLevel, e.g. 16 after 35
            // above.
            triplets.Add(GetTriplet(saturationColor, gamutBit, blackLevel, 1.0));
            return triplets;
        }

        /// <summary>
        /// colorIndex goes to the channels that make up the colour, one for a primary and two for a
        /// secondary, and saturationIndex goes to the rest; a colour with no channel mapping
        /// throws.
        /// </summary>
        private SourceSaturationBitPoint GetTriplet(GamutColor color, ushort colorIndex, ushort saturationIndex, double satLevel)
        {
            ushort r, g, b;

            switch (color)
            {
                case GamutColor.Red:
                    r = colorIndex;
                    g = saturationIndex;
                    b = saturationIndex;
                    break;
                case GamutColor.Green:
                    r = saturationIndex;
                    g = colorIndex;
                    b = saturationIndex;
                    break;
                case GamutColor.Blue:
                    r = saturationIndex;
                    g = saturationIndex;
                    b = colorIndex;
                    break;
                case GamutColor.Cyan:
                    r = saturationIndex;
                    g = colorIndex;
                    b = colorIndex;
                    break;
                case GamutColor.Magenta:
                    r = colorIndex;
                    g = saturationIndex;
                    b = colorIndex;
                    break;
                case GamutColor.Yellow:
                    r = colorIndex;
                    g = colorIndex;
                    b = saturationIndex;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("color",
                        "Cannot calculate saturation percentages for GamutColor " + color.ToString());
            }

            return new SourceSaturationBitPoint
            {
                SaturationPercentLabel = satLevel,
                Red = r,
                Green = g,
                Blue = b,
            };
        }

        /// <summary>
        /// Produces the same labels as GetForGamutColor for these arguments, in the same ascending
        /// order ending with 1, without building any RGB codes.
        /// </summary>
        public override List<double> GetAvailablePercentages(ushort blackLevel, ushort gamutBit, bool is8Bit)
        {
            var result = new List<double>();
            ushort requestedStepSize = RequestedStepSize;
            if (!is8Bit)
            {
                requestedStepSize <<= 2;
            }
            var bitRange = (ushort)(gamutBit - blackLevel);
            for (int i = (ushort)(gamutBit - requestedStepSize); i > blackLevel; i -= requestedStepSize)
            {
                var satLevel = 1.0 - ((double)i - blackLevel) / bitRange;
                result.Add(satLevel);
            }
            result.Add(1);
            return result;
        }
    }
}
