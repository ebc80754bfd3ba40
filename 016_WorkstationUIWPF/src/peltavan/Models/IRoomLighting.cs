namespace WorkstationUI_WPF.peltavan.Models
{
    /// <summary>
    /// Ordered from brightest to darkest. VeryBright is zero and so the default.
    /// </summary>
    public enum RoomLightingType
    {
        VeryBright,
        ModeratelyBright,
        Dim,
        Dark
    }

    /// <summary>
    /// Used to specify room lighting conditions.
    /// </summary>
    public interface IRoomLighting
    {
        RoomLightingType Kind { get;  set; }
        string Description { get; }
    } // interface IRoomLighting
}
