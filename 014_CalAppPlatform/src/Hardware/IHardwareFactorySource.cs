namespace CalAppPlatform
{
    /// <summary>
    /// Creates the platform's meters, sources, displays and IR device, and lists the meters attached.
    /// </summary>
    public interface IHardwareFactorySource
    {
        ICalMeter GetMeter(int meterSerial, IMeterDeviceInfo deviceInfo);
        ICalMeter GetMeter(int metemanufacter, string ipAddress, out string meterInfo);
        ICalSource GetSource(ISourceHardwareInit sourceInit);
        ICalDisplay GetDisplay(IDisplayInitObject displayInit);
        ICalUIRT GetUIRT();
        void CancelMeterConnect();
        void CancelSourceConnect();
        void CancelDisplayConnect();
        string InventoryMetersUSB();
        string InventoryMeterSerial(int manufacturerMask, int portNumber);
    }
}
