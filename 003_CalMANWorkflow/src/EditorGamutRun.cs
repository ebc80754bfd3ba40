namespace CalMAN_Workflow
{
    /// <summary>
    /// EditorRunTypes. For future use.
    /// </summary>
    public enum EditorGamutRun
    {
        /// <summary>
        /// Basic_WRGB is 0 and the default. The single colours start at White, which is 2.
        /// </summary>
        Basic_WRGB = 0,
        Full_WRGBCMY,
        White,
        Red,
        Green,
        Blue,
        Cyan,
        Magenta,
        Yellow,
    }
}
