/*
 * Pairs a recommendation kind with free text and an untyped value, and derives a localized heading
 * from the kind. Kinds outside the five handled give an empty title, and ToString shows the title.
 */
using CalAppPlatform;

namespace WorkstationUI_WPF.peltavan.Models
{
    public class Recommendation : IRecommendation
    {
        public string Title => ToRecommendationTitle();

        public RecommendationType Kind { get; set; }

        public string RecommendationText { get; set; }

        /// <summary>
        /// The value is untyped, so readers must know which type was stored for each Kind.
        /// </summary>
        public object Value { get; set; }

        public override string ToString()
        {
            return Title;
        }

        private string ToRecommendationTitle()
        {
            switch( Kind )
            {
            case RecommendationType.Gamut:
                return Localizer.LOC( "gamutColon" );
            case RecommendationType.Gamma:
                return Localizer.LOC( "s4GammaHeader" );
            case RecommendationType.WhitePoint:
                return Localizer.LOC( "s4WhitePointHeader" );
            case RecommendationType.Brightness:
                return Localizer.LOC( "s4BrightnessHeader" );
            case RecommendationType.PresetName:
                return Localizer.LOC( "newPresetName" );
            default:
                return string.Empty;
            }
        }
    }
}
