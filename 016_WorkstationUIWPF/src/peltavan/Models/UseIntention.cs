/*
 * Wraps an IntentionType as an IIntention whose Description and ToString both return the localized
 * text for Kind, looked up again on every access.
 */
using System;
using CalAppPlatform;

namespace WorkstationUI_WPF.peltavan.Models
{
    public class UseIntention : IIntention
    {
        public string Description => ToUseIntentionDescription();

        /// <summary>
        /// Unset, Kind is the enum's default (zero) value.
        /// </summary>
        public IntentionType Kind { get; set; }

        public override string ToString() => ToUseIntentionDescription();
        
        private string ToUseIntentionDescription()
        {
            switch (Kind)
            {
                case IntentionType.GeneralOfficeUse:
                    return Localizer.LOC("generalOfficeUse");
                case IntentionType.PhotoEditing:
                    return Localizer.LOC("photoEdit");
                case IntentionType.VideoEditing:
                    return Localizer.LOC("videoEdit");
                case IntentionType.DciPostProduction:
                    return Localizer.LOC("dciPostProd");
                case IntentionType.WatchingMovies:
                    return Localizer.LOC("watchMovies");
                case IntentionType.PrePressProduction:
                    return Localizer.LOC("prePressProd");
                case IntentionType.PlayingGames:
                    return Localizer.LOC("playGames");
            }
            // Kinds without a case map to an empty string instead of a localization key.
            return String.Empty;
        }
    }
}
