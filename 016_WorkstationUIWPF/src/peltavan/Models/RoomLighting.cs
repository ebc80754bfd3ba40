/*
 * Wraps a room-lighting level and turns it into localized text. Description and ToString both go
 * through ToRoomLightingDescription, so they always agree, and an unhandled level yields an empty
 * string.
 */
using CalAppPlatform;

namespace WorkstationUI_WPF.peltavan.Models
{
    public class RoomLighting : IRoomLighting
    {
        public string Description => ToRoomLightingDescription();

        public RoomLightingType Kind { get; set; }

        public override string ToString()
        {
            return ToRoomLightingDescription();
        }

        private string ToRoomLightingDescription()
        {
            switch( Kind )
            {
            case RoomLightingType.VeryBright:
                return Localizer.LOC( "veryBright" );
            case RoomLightingType.ModeratelyBright:
                return Localizer.LOC( "moderatelyBright" );
            case RoomLightingType.Dim:
                return Localizer.LOC( "dim" );
            case RoomLightingType.Dark:
                return Localizer.LOC( "dark" );
            default:
                return string.Empty;
            }
        }
    }
}
