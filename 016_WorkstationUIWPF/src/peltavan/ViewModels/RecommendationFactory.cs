/*
 * Turns a user's intended use and room lighting into suggested calibration settings through
 * extension methods. Gamut, gamma and white point each have a pair of methods: one returns the
 * enum value and one returns a fixed English label. The two switches in each pair list the same
 * intentions in the same order and must be edited together. A null or unlisted intention takes the
 * default case, which gives sRGB gamut, sRGB gamma and D65. Brightness comes from a
 * caller-supplied table with built-in fallbacks and is formatted into localized brightness text
 * and preset names.
 */
using System;
using System.Collections.Generic;
using CalAppPlatform;
using WorkstationUI_WPF.peltavan.Models;

namespace WorkstationUI_WPF.peltavan.ViewModels
{
    public static class RecommendationFactory
    {
        /// <summary>
        /// intention?.Kind makes the switch value a nullable kind. A null intention therefore
        /// matches no case and takes the default branch instead of throwing.
        /// </summary>
        public static GamutType ToGamut( this IIntention intention )
        {
            switch( intention?.Kind )
            {
            case IntentionType.GeneralOfficeUse:
                return GamutType.sRGB;
            case IntentionType.PhotoEditing:
                return GamutType.Adobe;
            case IntentionType.VideoEditing:
                return GamutType.Rec709_sRGB;
            case IntentionType.DciPostProduction:
                return GamutType.DCI_P3;
            case IntentionType.WatchingMovies:
                return GamutType.Rec709_sRGB;
            // PlayingGames gets the same gamut, gamma and white point as GeneralOfficeUse in all
            // three mappings, while PrePressProduction shares only the gamut.
            case IntentionType.PrePressProduction:
                return GamutType.sRGB;
            case IntentionType.PlayingGames:
                return GamutType.sRGB;
            default:
                return GamutType.sRGB;
            }
        }

        /// <summary>
        /// These labels are plain strings, not localized, and they do not always match Gamut.Name.
        /// For PhotoEditing this gives AdobeRGB, whereas the Adobe gamut is named Adobe RGB.
        /// </summary>
        public static string ToGamutRecommendation( this IIntention intention )
        {
            switch( intention?.Kind )
            {
            case IntentionType.GeneralOfficeUse:
                return "sRGB";
            case IntentionType.PhotoEditing:
                return "AdobeRGB";
            case IntentionType.VideoEditing:
                return "BT.709";
            case IntentionType.DciPostProduction:
                return "DCI P3";
            case IntentionType.WatchingMovies:
                return "BT.709";
            case IntentionType.PrePressProduction:
                return "sRGB";
            case IntentionType.PlayingGames:
                return "sRGB";
            default:
                return "sRGB";
            }
        }

        public static GammaType ToGamma( this IIntention intention )
        {
            switch( intention?.Kind )
            {
            case IntentionType.GeneralOfficeUse:
                return GammaType.sRGB;
            case IntentionType.PhotoEditing:
                return GammaType.Standard_2_2;
            case IntentionType.VideoEditing:
                return GammaType.Video_BT_1886;
            case IntentionType.DciPostProduction:
                return GammaType.DigitalCinema_2_6;
            case IntentionType.WatchingMovies:
                return GammaType.Video_BT_1886;
            case IntentionType.PrePressProduction:
                return GammaType.Standard_2_2;
            case IntentionType.PlayingGames:
                return GammaType.sRGB;
            default:
                return GammaType.sRGB;
            }
        }

        /// <summary>
        /// These labels drop the parentheses used by Gamma.Description, giving Standard 2.2 instead
        /// of Standard (2.2).
        /// </summary>
        public static string ToGammaRecommendation( this IIntention intention )
        {
            switch( intention?.Kind )
            {
            case IntentionType.GeneralOfficeUse:
                return "sRGB";
            case IntentionType.PhotoEditing:
                return "Standard 2.2";
            case IntentionType.VideoEditing:
                return "Video BT 1886";
            case IntentionType.DciPostProduction:
                return "Digital Cinema 2.6";
            case IntentionType.WatchingMovies:
                return "Video BT 1886";
            case IntentionType.PrePressProduction:
                return "Standard 2.2";
            case IntentionType.PlayingGames:
                return "sRGB";
            default:
                return "sRGB";
            }
        }

        /// <summary>
        /// Only DciPostProduction and PrePressProduction move away from D65, taking DCI_P3 and D50.
        /// </summary>
        public static WhitePointType ToWhitePoint( this IIntention intention )
        {
            switch( intention?.Kind )
            {
            case IntentionType.GeneralOfficeUse:
                return WhitePointType.D65;
            case IntentionType.PhotoEditing:
                return WhitePointType.D65;
            case IntentionType.VideoEditing:
                return WhitePointType.D65;
            case IntentionType.DciPostProduction:
                return WhitePointType.DCI_P3;
            case IntentionType.WatchingMovies:
                return WhitePointType.D65;
            case IntentionType.PrePressProduction:
                return WhitePointType.D50;
            case IntentionType.PlayingGames:
                return WhitePointType.D65;
            default:
                return WhitePointType.D65;
            }
        }

        public static string ToWhitePointRecommendation( this IIntention intention )
        {
            switch( intention?.Kind )
            {
            case IntentionType.GeneralOfficeUse:
                return "D65";
            case IntentionType.PhotoEditing:
                return "D65";
            case IntentionType.VideoEditing:
                return "D65";
            case IntentionType.DciPostProduction:
                return "DCI P3";
            case IntentionType.WatchingMovies:
                return "D65";
            case IntentionType.PrePressProduction:
                return "D50";
            case IntentionType.PlayingGames:
                return "D65";
            default:
                return "D65";
            }
        }

        /// <summary>
        /// Reads roomLighting.Kind directly, so roomLighting must not be null. The value itself
        /// comes from GetSafeValue.
        /// </summary>
        public static double ToBrightness( this IRoomLighting roomLighting, IDictionary<RoomLightingType, double> values )
        {
            return GetSafeValue( roomLighting.Kind, values );
        }

        /// <summary>
        /// An entry in values wins over the built-in level, and a null table or missing key falls
        /// back to the switch. With values holding only Dim = 120, Dim gives 120 while Dark gives
        /// 50. A kind outside the four listed gives 100.
        /// </summary>
        private static double GetSafeValue( RoomLightingType type, IDictionary<RoomLightingType, double> values )
        {
            if( null != values && values.ContainsKey( type ) )
                return values[ type ];

            switch( type )
            {
            case RoomLightingType.VeryBright:
                return 400;
            case RoomLightingType.ModeratelyBright:
                return 260;
            case RoomLightingType.Dim:
                return 100;
            case RoomLightingType.Dark:
                return 50;
            default:
                return 100;
            }
        }

        public static string ToBrightnessText( this IRoomLighting roomLighting, IDictionary<RoomLightingType, double> values )
        {           
            // The "#" format rounds to a whole number with no separators, so 259.6 becomes "260".
            // A brightness of 0 would format as an empty string.
            var target = ToBrightness( roomLighting, values ).ToString( "#" );

            // ModeratelyBright and Dim share one format key, and each format receives the rounded
            // target as its single argument. An unhandled level returns String.Empty.
            switch( roomLighting?.Kind )
            {
            case RoomLightingType.VeryBright:
                return String.Format( Localizer.LOC( "VeryBrightTargets4Desc" ), target );
            case RoomLightingType.ModeratelyBright:
                return String.Format( Localizer.LOC( "brightnessFormatcdm2" ), target );
            case RoomLightingType.Dim:
                return String.Format( Localizer.LOC( "brightnessFormatcdm2" ), target );
            case RoomLightingType.Dark:
                return String.Format( Localizer.LOC( "candleFormatcdm2" ), target );
            default:
                return String.Empty;
            }
        }

        /// <summary>
        /// The brightness target is computed before the intention is checked, so roomLighting is
        /// needed even when work is null. Unlike the other methods, a null or unknown intention
        /// returns null rather than a default, so callers must handle a missing name.
        /// </summary>
        public static string ToPresetName( this IIntention work, IRoomLighting roomLighting, IDictionary<RoomLightingType, double> values )
        {
            var target = ToBrightness( roomLighting, values ).ToString( "#" );

            switch( work?.Kind )
            {
            case IntentionType.GeneralOfficeUse:
                return String.Format( Localizer.LOC( "OfficeUses4Desc" ), target );
            case IntentionType.PhotoEditing:
                return String.Format( Localizer.LOC( "PhotoEditings4Desc" ), target );
            case IntentionType.VideoEditing:
                return String.Format( Localizer.LOC( "VideoEditings4Desc" ), target );
            case IntentionType.DciPostProduction:
                return String.Format( Localizer.LOC( "postProdFormat" ), target );
            case IntentionType.WatchingMovies:
                return String.Format( Localizer.LOC( "Moviess4Desc" ), target );
            case IntentionType.PrePressProduction:
                return String.Format( Localizer.LOC( "PrePresss4Desc" ), target );
            case IntentionType.PlayingGames:
                return String.Format( Localizer.LOC( "Gamess4Desc" ), target );
            default:
                return null;
            }
        }
    }
}
