namespace WUIM.Models
{
    /// <summary>
    /// State of a preset's tray menu entry; 0 (no member) is the settled state.
    /// </summary>
    public enum ProfileMenuItemState
    {
        /// <summary>The preset has been chosen and is being switched to.</summary>
        PresetInfoViewUpdating = 1
    }
}
