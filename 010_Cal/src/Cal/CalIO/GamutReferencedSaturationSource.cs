/*
 * Builds the RGB levels for a saturation sweep of one color, measured against a fixed set of
 * primaries named in the description rather than the user's own gamut. The constructor resolves
 * those primaries and rejects an Unknown type. GetTriplets makes a temporary gamut from those
 * primaries and the current white point type, processes it once, then turns each level in
 * SaturationLevelsEX into a triplet through the inherited GetRGB_Vals, labelled with its percent.
 */
using System;
using System.Collections.Generic;
using CalAppPlatform;

namespace Cal.CalIO {
    class GamutReferencedSaturationSource : PercentBaseSaturationSource {
        protected GamutPrimarySet PrimarySet;

        public GamutReferencedSaturationSource(SourceSaturationDescription description) : base(description) {
            if (description.GamutPrimaries != GamutPrimaryTypes.Unknown) {
                PrimarySet = GamutPrimarySet.GetGamutPrimaries(description.GamutPrimaries);
            }
            else {
                // An Unknown primaries type has no set to resolve, so construction fails here
                // instead of leaving PrimarySet null.
                throw new ArgumentNullException("description.GamutPrimaries");
            }
        }

        internal override List<SourceSaturationBitPoint> GetTriplets(GamutColor saturationColor, IOptions options) {
            // TV input and constant luminance are passed on to GetRGB_Vals, which may use them
            // when it computes the levels.
            bool isTVInput = HardwareDescription.InputType == SourceInputType.TV;
            bool constantLuminance = options.UseConstantSautrationLuminance;
            // Converts the configured gamut bit level into the percent of full drive it stands for
            // under the current bit depth and level range; the sweep uses this as its top.
            double actualGamutMaximumPercent = Utility.GetPercentActualFromBit(options.GamutBit, options.Is8Bit, options.IsVideoLevels);
            List<SourceSaturationBitPoint> levels = new List<SourceSaturationBitPoint>();

            CalGamut saturationGamut = new CalGamut("temp", true);
            saturationGamut.Primaries = PrimarySet;
            // Only the white point type comes from the user's gamut; the primaries stay those of
            // the fixed set.
            saturationGamut.White.WhitePointType = options.GamutCoordinates.White.WhitePointType;
            saturationGamut.ProcessGamutUpdate();// only need to do it once, not everytime we get a point.
            IGammaFormula gamma = options.GammaController;
            bool options_Is8Bit = options.Is8Bit;
            bool options_IsVideoLevels = options.IsVideoLevels;
            foreach (double percentSaturation in SaturationLevelsEX) {
                ushort redLevel, greenLevel, blueLevel;
                GetRGB_Vals (percentSaturation, actualGamutMaximumPercent, gamma, saturationGamut, options.GamutCoordinates, saturationColor,
                                options_Is8Bit, options_IsVideoLevels, out redLevel, out greenLevel, out blueLevel, isTVInput, constantLuminance);
                levels.Add(new SourceSaturationBitPoint() {SaturationPercentLabel = percentSaturation, Red = redLevel, Green = greenLevel, Blue = blueLevel});
            }
            return levels;
        }

    }
}
