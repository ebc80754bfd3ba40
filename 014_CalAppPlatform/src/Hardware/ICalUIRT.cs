namespace CalAppPlatform
{
    /// <summary>
    /// The infrared transceiver: learns a remote's code and sends Pronto codes.
    /// </summary>
    public interface ICalUIRT : System.IDisposable
    {
        bool Connected { get; }
        bool Learn();
        int LearnPercent { get; }
        int LearnSignalStrength { get; }
        string LearnPronto { get; }
        void SendPronto(string prontoCode);
    }
}
