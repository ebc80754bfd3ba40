// Stands in for the engine's UIRT coclass (CALMANV5Lib.UIRT / UIRTClass), the infrared transceiver. No
// infrared device is attached here: Create fails, nothing is learnt and nothing is sent.
namespace CALMANV5Lib
{
    public class UIRT
    {
        public int LearnPercent => 0;
        public int LearnSignal => 0;
        public string LearnPronto => string.Empty;

        public int Create() => 0;
        public int Learn() => 0;
        public void Send(string prontoCode) { }
        public void Destroy() { }
    }

    /// <summary>The coclass name of UIRT.</summary>
    public class UIRTClass : UIRT { }
}
