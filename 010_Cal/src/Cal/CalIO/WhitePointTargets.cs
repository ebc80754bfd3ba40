namespace Cal.CalIO
{
    /// <summary>
    /// Native uses the display's own white point; Custom needs coordinates supplied elsewhere.
    /// </summary>
    public enum WhitePointTargets
    {
        D50,
        D55,
        D65,
        D75,
        D93,
        A,
        E,
        C,
        D_Cinema,
        OledJuddVosD65,
        Native,
        Custom,
        _2200
    }
}
