namespace CalAppPlatform
{
    /// <summary>
    /// The serial ports the engine finds on this machine.
    /// </summary>
    public interface ICalQuerySerialPorts
    {
        int SerialPorts { get; }
        string SerialPortsEx { get; }
    }
}
