namespace CalUI
{
    /// <summary>
    /// How level lists are edited: as entered, or converted between percent and 8-bit video or PC
    /// code values.
    /// </summary>
    public enum ViewEditType
    {
        NoChanges,
        _8Bit_Video,
        _8Bit_PC,
    }
}
