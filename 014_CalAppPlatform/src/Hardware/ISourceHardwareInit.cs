namespace CalAppPlatform
{
    /// <summary>
    /// What the engine needs to create and connect a pattern source.
    /// </summary>
    public interface ISourceHardwareInit
    {
        int HadwareID { get; }
        string Dll { get; }
        string Path { get; }
        string IP { get; }
        bool EXE { get; }
        bool Socket { get; }
        bool COMM { get; }
        int CommPort { get; }
        bool Addressable { get; }
        int CommGroup { get; }
        int CommID { get; }
    }
}
