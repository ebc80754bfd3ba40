namespace Cal.CalIO
{
    /// <summary>
    /// Why the calibration of a point ended; StillActive while it runs.
    /// </summary>
    public enum AutoCalPoint_Completion_Reasons
    {
        StillActive,
        Successful,
        LoopLimit,
        NoChange,
        Cancelled,
        Failed
    }
}
