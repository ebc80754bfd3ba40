// Stands in for the engine's Source coclass (CALMANV5Lib.Source / SourceClass): a pattern window whose RGB
// patterns set the VirtualPanel that the stand-in Meter reads. It has no named (V4) or ANSI patterns.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CALMANV5Lib
{
    /// <summary>The type library's Source interface; `new Source()` creates a SourceClass.</summary>
    [ComImport, Guid("5E5C1A2B-7D3F-4B8E-9C21-0A6B3D4E5F71"), CoClass(typeof(SourceClass))]
    public interface Source
    {
        int Source { get; }
        int Error { get; }
        string Name { get; }
        string Version { get; }
        string Message { get; }
        string Patterns { get; }
        int Bits { get; }
        int IsRGB { get; }
        int IsPercent { get; }
        int IsIR { get; }
        int IsDVD { get; }
        int IsConnected { get; }
        int IsAutomated { get; }
        int IsEXE { get; }
        int IsSerial { get; }
        int IsSocket { get; }
        int IsMessage { get; }
        int Create(int hardwareId);
        int Load(string connectString);
        int Startup(int commCode);
        int License(string code);
        void CancelConnect();
        void Shutdown();
        void Unload();
        void Destroy();
        int CommandRGB(int red, int green, int blue, short isTenBit, int windowSize);
        int CommandV4(string command, int level, short isTenBit);
        int CommandANSI(string command, short rows, short cols, int isInverse);
        void SetRange(short isVideo);
        void SetDelay(double delay);
        int EnableFullScreen(short mode);
        int ReSync();
        int DVD(int playerId);
        int SetColorspace(string bytesAsString, string name);
        int SetControl(string key, double value);
        int SetString(string key, string value);
        double get_Control(string key);
        string get_String(string key);
        string get_ControlList(string key);
        string GetCapabilities();
        string GetEdid();
    }

    public class SourceClass : Source
    {
        const int ErrorNotSupported = 4;
        readonly Dictionary<string, double> controls = new Dictionary<string, double>();
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        bool started;

        public int Source { get; private set; }
        public int Error { get; private set; }
        public string Name => "Virtual Pattern Source";
        public string Version => typeof(SourceClass).Assembly.GetName().Version.ToString();
        public string Message => string.Empty;
        public string Patterns => string.Empty;
        public int Bits => 8;
        public int IsRGB => 1;
        public int IsPercent => 0;
        public int IsIR => 0;
        public int IsDVD => 0;
        public int IsConnected => started ? 1 : 0;
        public int IsAutomated => started ? 1 : 0;
        public int IsEXE => 0;
        public int IsSerial => 0;
        public int IsSocket => 0;
        public int IsMessage => 0;

        public int Create(int hardwareId) { Source = hardwareId; return 1; }
        public int Load(string connectString) => 1;
        public int Startup(int commCode) { started = true; return 1; }

        /// <summary>The stand-in holds no licence: a device licence is always refused.</summary>
        public int License(string code) => 0;

        public void CancelConnect() { }
        public void Shutdown() { started = false; }
        public void Unload() { }
        public void Destroy() { }

        public int CommandRGB(int red, int green, int blue, short isTenBit, int windowSize)
        {
            if (!started) return 0;
            VirtualPanel.ShowRGB(red, green, blue, isTenBit == 1);
            return 1;
        }

        public int CommandV4(string command, int level, short isTenBit) => NotSupported();
        public int CommandANSI(string command, short rows, short cols, int isInverse) => NotSupported();

        public void SetRange(short isVideo) { VirtualPanel.SetVideoRange(isVideo == 1); }
        public void SetDelay(double delay) { }
        public int EnableFullScreen(short mode) => 1;
        public int ReSync() => started ? 1 : 0;
        public int DVD(int playerId) => NotSupported();
        public int SetColorspace(string bytesAsString, string name) => NotSupported();

        public int SetControl(string key, double value) { controls[key] = value; return 1; }
        public int SetString(string key, string value) { strings[key] = value; return 1; }
        public double get_Control(string key) => controls.TryGetValue(key, out double v) ? v : 0;
        public string get_String(string key) => strings.TryGetValue(key, out string v) ? v : string.Empty;
        public string get_ControlList(string key) => string.Empty;
        public string GetCapabilities() => string.Empty;
        public string GetEdid() => string.Empty;

        int NotSupported()
        {
            Error = ErrorNotSupported;
            return 0;
        }
    }

}
