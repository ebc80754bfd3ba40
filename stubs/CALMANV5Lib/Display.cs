// Stands in for the engine's Display coclass (CALMANV5Lib.Display): a display that keeps what is written to
// it (controls, grayscale points, 3D LUT points, per-colour CMS values) and reads it back. Its grayscale points
// and its red, green and blue CMS values (as a colour matrix) drive the VirtualPanel, as do its 3D LUT nodes; it loads or writes no LUT or configuration file, and runs no CGT/CVT transform.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace CALMANV5Lib
{
    public class Display
    {
        const int ErrorNotSupported = 4, ErrorLicense = 5;
        readonly Dictionary<string, double> values = new Dictionary<string, double>();
        readonly Dictionary<string, double> controls = new Dictionary<string, double>();
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        readonly Dictionary<int, double[]> grayscale = new Dictionary<int, double[]>();
        readonly Dictionary<int, double[]> cube = new Dictionary<int, double[]>();
        bool started;

        public int LastError { get; private set; }
        public string LastErrorString => LastError == 0 ? string.Empty : "Not supported by this display.";
        public string Name => "Virtual Display";
        public string Version => typeof(Display).Assembly.GetName().Version.ToString();
        public string serialNumber => string.Empty;
        public string RGB => "RGB";
        public string Gamut => "none";
        public string Luminance => string.Empty;
        public string Heads => string.Empty;
        public string dataPoints => string.Empty;
        public string CubeDatapoints => string.Empty;
        public string ArrayDimension => string.Empty;
        public string ArrayOrder => null;
        public string Bitmask { get; private set; } = string.Empty;
        public int CGT { get; private set; }
        public int Range { get; private set; }
        public int IsCalibrationMode => 0;
        public int CalibrationMode { get; private set; }
        public int IsUpdate => 1;
        public int LUT { get; private set; }
        public int StartupPreset { get; private set; }

        public int Create(int displayId) => 1;
        public int Load(string device) => 1;
        public int Startup(int port)
        {
            started = true;
            DrivePanel();
            return 1;
        }

        /// <summary>The display last started, written or reset is the one in front of the meter.</summary>
        void DrivePanel()
        {
            VirtualPanel.SetGrayscaleLut(grayscale);
            VirtualPanel.SetCubeLut(cube);
            string[] primaries = { "Red", "Green", "Blue" };
            VirtualPanel.SetColorMatrix((color, channel) => values.TryGetValue(primaries[color] + primaries[channel], out double v) ? v : 0);
        }

        /// <summary>The stand-in holds no licence: a device licence is always refused.</summary>
        public int License(string code) => 0;

        /// <summary>Client licences are held by the loader, which holds none: refused.</summary>
        public int LicenseClient(string license) { LastError = ErrorLicense; return 0; }

        public void CancelConnect() { }
        public void Shutdown() { started = false; }
        public void Unload() { }
        public void Destroy() { }

        public void SetCGT(short value) { CGT = value; }
        public void SetRange(short value) { Range = value; }
        public void SetCalibrationMode(short value) { CalibrationMode = value; }
        public void SetLUT(int memory) { LUT = memory; }
        public void SetStartupPreset(int memory) { StartupPreset = memory; }
        public int SetBitmask(string mask) { Bitmask = mask; return 1; }
        public int SetChannels(int pointCount) => 1;
        public void SetLogo(short value) { }
        /// <summary>A display that commits its updates is the one in front of the meter: its grayscale points drive the VirtualPanel.</summary>
        public int update()
        {
            if (started) DrivePanel();
            return started ? 1 : 0;
        }
        public int WritePersistent() => started ? 1 : 0;

        public int CVT_File(string path) => NotSupported();
        public int CGT_Lut(string path) => NotSupported();
        public int CGT_Post(string path) => NotSupported();
        public int CGT_Matrix(string path) => NotSupported();
        public int CGT_DV(string path) => NotSupported();
        public int CGT_PreMatrixPost(string path) => NotSupported();
        public int CGT_ICC(string path) => NotSupported();
        public int WriteGammaToPQ(uint sdrGamma, double exponent, double maxY, double minY) => NotSupported();
        public int WriteGammaToHDR(uint sdrGamma, double exponent, double maxY, double minY, uint hdrGammaType, double hlgGamma) => NotSupported();
        public int UnityGrayscale(int gammaFormula, double gamma, double Rx, double Ry, double Gx, double Gy, double Bx, double By, double Wx, double Wy, double WY) => NotSupported();
        public int SaveThreeDLut(string path, string fileName, int format) => NotSupported();
        public int SaveOneDLut(string path, string fileName, int format) => NotSupported();
        public int LoadThreeDLut(string path, string fileName, int format) => NotSupported();
        public int LoadOneDLut(string path, string fileName, int format) => NotSupported();
        public int LoadDolbyVision(string path) => NotSupported();
        public int SaveConfig(string path) => NotSupported();
        public int RestoreConfig(string path) => NotSupported();

        public int GetFirmwareVersion(out string version) { version = Version; return 1; }
        public int SetColorSpaceAdjustmentPointControl(int adjustmentPoint) { values["AdjustmentPoint"] = adjustmentPoint; return 1; }
        public void SetEnableIdentityGrayscale3DL(int enable) { }

        public int ResetALL() { values.Clear(); controls.Clear(); strings.Clear(); grayscale.Clear(); cube.Clear(); return 1; }
        public int Reset1DLUT() { grayscale.Clear(); DrivePanel(); return 1; }
        public int ResetPre1D() => 1;
        public int Reset3DLUT() { cube.Clear(); return 1; }
        public int ResetCMS() { values.Clear(); DrivePanel(); return 1; }
        public int ResetDDC() { controls.Clear(); strings.Clear(); return 1; }
        public int ResetICC() => 1;
        public int ResetWall() => 1;

        // Grayscale points per bit level: red, green, blue gains and the gamma.
        public double get_red(int bitLevel) => grayscale.TryGetValue(bitLevel, out double[] point) ? point[0] : VirtualPanel.LevelPercent(bitLevel);
        public double get_green(int bitLevel) => grayscale.TryGetValue(bitLevel, out double[] point) ? point[1] : VirtualPanel.LevelPercent(bitLevel);
        public double get_blue(int bitLevel) => grayscale.TryGetValue(bitLevel, out double[] point) ? point[2] : VirtualPanel.LevelPercent(bitLevel);
        public double get_Gamma(int bitLevel) => grayscale.TryGetValue(bitLevel, out double[] point) ? point[3] : VirtualPanel.LevelPercent(bitLevel);
        public int SetRedUpdate(int bitLevel, double value, short doNow) { Point(bitLevel)[0] = value; return 1; }
        public int SetGreenUpdate(int bitLevel, double value, short doNow) { Point(bitLevel)[1] = value; return 1; }
        public int SetBlueUpdate(int bitLevel, double value, short doNow) { Point(bitLevel)[2] = value; return 1; }
        public int SetGammaUpdate(int bitLevel, double value, short doNow) { Point(bitLevel)[3] = value; return 1; }
        public int SetRGBUpdate(int bitLevel, double red, double green, double blue, short doNow)
        {
            double[] point = Point(bitLevel);
            point[0] = red; point[1] = green; point[2] = blue;
            return 1;
        }

        // 3D LUT nodes keyed by their three indexes.
        public int SetLUTThreeD(int cubeIndex) => 1;
        public int SetThreeDPoints(string datapointMask) => 1;
        public int SetThreeDBitDepth(int bitDepth) => 1;
        public int WriteThreeDLut() => update();
        public double get_ThreeDLutPointRed(ushort r, ushort g, ushort b) => Stored(r, g, b)[0];
        public double get_ThreeDLutPointGreen(ushort r, ushort g, ushort b) => Stored(r, g, b)[1];
        public double get_ThreeDLutPointBlue(ushort r, ushort g, ushort b) => Stored(r, g, b)[2];
        public int SetThreeDLutPoint(ushort r, ushort g, ushort b, double red, double green, double blue)
        {
            double[] node = Node(r, g, b);
            node[0] = red; node[1] = green; node[2] = blue;
            return 1;
        }

        // Controls (DDC and the like) keyed by name.
        public string Capability(string key) => string.Empty;
        public double get_NativeMinimum(string key) => 0;
        public double get_NativeMaximum(string key) => 100;
        public double get_NativeIncrement(string key) => 1;
        public double get_NativeDefault(string key) => 50;
        public double get_Control(string key) => controls.TryGetValue(key, out double v) ? v : get_NativeDefault(key);
        public string get_ControlList(string key) => string.Empty;
        public string get_String(string key) => strings.TryGetValue(key, out string v) ? v : string.Empty;
        public int SetControl(string key, double value, short update) { controls[key] = value; return 1; }
        public int SetString(string key, string value, short update) { strings[key] = value; return 1; }
        public void SetICCBuffer(string iccBytes, int version) { }
        public void SetGrayscale(string data, int flag) { }
        public void SetGamut(string data, int flag) { }

        // Per-colour CMS values; these setters report success as 0, as the engine's do.
        public double RedLuminance => Get();
        public double RedHue => Get();
        public double RedSaturation => Get();
        public double RedRed => Get();
        public double RedGreen => Get();
        public double RedBlue => Get();
        public int SetRedLuminanceUpdate(double value, short updateNow) => SetChannel("RedLuminance", value);
        public int SetRedHue(double value, short updateNow) => SetChannel("RedHue", value);
        public int SetRedSaturation(double value, short updateNow) => SetChannel("RedSaturation", value);
        public int SetRedRGB(double red, double green, double blue, short updateNow) => SetChannel("RedRed", red) + SetChannel("RedGreen", green) + SetChannel("RedBlue", blue);

        public double GreenLuminance => Get();
        public double GreenHue => Get();
        public double GreenSaturation => Get();
        public double GreenRed => Get();
        public double GreenGreen => Get();
        public double GreenBlue => Get();
        public int SetGreenLuminanceUpdate(double value, short updateNow) => SetChannel("GreenLuminance", value);
        public int SetGreenHue(double value, short updateNow) => SetChannel("GreenHue", value);
        public int SetGreenSaturation(double value, short updateNow) => SetChannel("GreenSaturation", value);
        public int SetGreenRGB(double red, double green, double blue, short updateNow) => SetChannel("GreenRed", red) + SetChannel("GreenGreen", green) + SetChannel("GreenBlue", blue);

        public double BlueLuminance => Get();
        public double BlueHue => Get();
        public double BlueSaturation => Get();
        public double BlueRed => Get();
        public double BlueGreen => Get();
        public double BlueBlue => Get();
        public int SetBlueLuminanceUpdate(double value, short updateNow) => SetChannel("BlueLuminance", value);
        public int SetBlueHue(double value, short updateNow) => SetChannel("BlueHue", value);
        public int SetBlueSaturation(double value, short updateNow) => SetChannel("BlueSaturation", value);
        public int SetBlueRGB(double red, double green, double blue, short updateNow) => SetChannel("BlueRed", red) + SetChannel("BlueGreen", green) + SetChannel("BlueBlue", blue);

        public double CyanLuminance => Get();
        public double CyanHue => Get();
        public double CyanSaturation => Get();
        public double CyanRed => Get();
        public double CyanGreen => Get();
        public double CyanBlue => Get();
        public int SetCyanLuminanceUpdate(double value, short updateNow) => SetChannel("CyanLuminance", value);
        public int SetCyanHue(double value, short updateNow) => SetChannel("CyanHue", value);
        public int SetCyanSaturation(double value, short updateNow) => SetChannel("CyanSaturation", value);
        public int SetCyanRGB(double red, double green, double blue, short updateNow) => SetChannel("CyanRed", red) + SetChannel("CyanGreen", green) + SetChannel("CyanBlue", blue);

        public double MagentaLuminance => Get();
        public double MagentaHue => Get();
        public double MagentaSaturation => Get();
        public double MagentaRed => Get();
        public double MagentaGreen => Get();
        public double MagentaBlue => Get();
        public int SetMagentaLuminanceUpdate(double value, short updateNow) => SetChannel("MagentaLuminance", value);
        public int SetMagentaHue(double value, short updateNow) => SetChannel("MagentaHue", value);
        public int SetMagentaSaturation(double value, short updateNow) => SetChannel("MagentaSaturation", value);
        public int SetMagentaRGB(double red, double green, double blue, short updateNow) => SetChannel("MagentaRed", red) + SetChannel("MagentaGreen", green) + SetChannel("MagentaBlue", blue);

        public double YellowLuminance => Get();
        public double YellowHue => Get();
        public double YellowSaturation => Get();
        public double YellowRed => Get();
        public double YellowGreen => Get();
        public double YellowBlue => Get();
        public int SetYellowLuminanceUpdate(double value, short updateNow) => SetChannel("YellowLuminance", value);
        public int SetYellowHue(double value, short updateNow) => SetChannel("YellowHue", value);
        public int SetYellowSaturation(double value, short updateNow) => SetChannel("YellowSaturation", value);
        public int SetYellowRGB(double red, double green, double blue, short updateNow) => SetChannel("YellowRed", red) + SetChannel("YellowGreen", green) + SetChannel("YellowBlue", blue);

        public double WhiteLuminance => Get();
        public double WhiteHue => Get();
        public double WhiteSaturation => Get();
        public double WhiteRed => Get();
        public double WhiteGreen => Get();
        public double WhiteBlue => Get();
        public int SetWhiteLuminanceUpdate(double value, short updateNow) => SetChannel("WhiteLuminance", value);
        public int SetWhiteHue(double value, short updateNow) => SetChannel("WhiteHue", value);
        public int SetWhiteSaturation(double value, short updateNow) => SetChannel("WhiteSaturation", value);
        public int SetWhiteRGB(double red, double green, double blue, short updateNow) => SetChannel("WhiteRed", red) + SetChannel("WhiteGreen", green) + SetChannel("WhiteBlue", blue);

        double Get([CallerMemberName] string name = null) => values.TryGetValue(name, out double v) ? v : 0;

        int SetChannel(string name, double value)
        {
            values[name] = value;
            DrivePanel();
            return 0;
        }

        /// <summary>A point not yet written passes the signal through: its drive is the level's own percent.</summary>
        double[] Point(int bitLevel)
        {
            DrivePanel();
            if (!grayscale.TryGetValue(bitLevel, out double[] point))
            {
                double percent = VirtualPanel.LevelPercent(bitLevel);
                grayscale[bitLevel] = point = new[] { percent, percent, percent, percent };
            }
            return point;
        }

        /// <summary>A node not yet written passes its own code through.</summary>
        double[] Stored(ushort r, ushort g, ushort b) => cube.TryGetValue(VirtualPanel.CubeKey(r, g, b), out double[] node) ? node : VirtualPanel.IdentityNode(r, g, b);

        double[] Node(ushort r, ushort g, ushort b)
        {
            int key = VirtualPanel.CubeKey(r, g, b);
            if (!cube.TryGetValue(key, out double[] node))
                cube[key] = node = VirtualPanel.IdentityNode(r, g, b);
            return node;
        }

        int NotSupported()
        {
            LastError = ErrorNotSupported;
            return 0;
        }
    }
}
