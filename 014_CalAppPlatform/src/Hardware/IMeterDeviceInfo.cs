namespace CalAppPlatform
{
    /// <summary>
    /// What the engine needs to create a meter: its type number and its driver.
    /// </summary>
    public interface IMeterDeviceInfo
    {
        int MeterTypeID { get; }
        string Dll { get; }
    }
}
