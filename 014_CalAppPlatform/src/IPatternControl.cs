namespace CalAppPlatform
{
    /// <summary>
    /// A control that edits or shows the pattern handed to it.
    /// </summary>
    public interface IPatternControl
    {
        ISourcePattern CurrentPattern { get; set; }
    }
}
