namespace CalAppPlatform
{
    /// <summary>
    /// What the engine needs to create and connect a display.
    /// </summary>
    public interface IDisplayInitObject
    {
        int DisplayID { get; }
        IDisplayDeviceInfo DisplayInfo { get; }
        int InstanceNumber { get; }
        bool Socket { get; }
        string IP { get; }
        int SocketPort { get; }
        int GridX { get; }
        int GridY { get; }
        bool COMM { get; }
        int CommPort { get; }
        bool Addressable { get; }
        int CommGroup { get; }
        int CommID { get; }
        bool EXE { get; }
        string Dll { get; }
    }

    /// <summary>
    /// The part of a display's description (Valmenex.LorneBex.DisplayDeviceInfo) the hardware layer reads.
    /// </summary>
    public interface IDisplayDeviceInfo
    {
        IDisplayDeviceSetup Setup { get; }
        DisplayControl_XML[] Controls { get; }
    }

    /// <summary>
    /// The uniformity grid of a display's setup (Valmenex.LorneBex.DisplayDeviceSetup).
    /// </summary>
    public interface IDisplayDeviceSetup
    {
        bool EnableUniformityGrid { get; }
        int GridX { get; }
        int GridY { get; }
    }
}
