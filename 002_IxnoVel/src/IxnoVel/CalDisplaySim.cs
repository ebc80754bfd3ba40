using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using CalAppPlatform;

namespace IxnoVel
{
    /// <summary>
    /// The program's simulated display: keeps every adjustment it is sent (1D grayscale points,
    /// 3D LUT points, CMS values, controls) and hands the stored values back. Values never set
    /// read as 0 (no correction).
    /// </summary>
    public class CalDisplaySim : ICalDisplay
    {
        private readonly IDisplayInitObject displayInit;
        private readonly Dictionary<int, double[]> grayscale = new Dictionary<int, double[]>();
        private readonly Dictionary<int, double> gamma = new Dictionary<int, double>();
        private readonly Dictionary<Tuple<ushort, ushort, ushort>, double[]> cube = new Dictionary<Tuple<ushort, ushort, ushort>, double[]>();
        private readonly Dictionary<string, double> values = new Dictionary<string, double>();
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        private int channels = 256;

        public CalDisplaySim(IDisplayInitObject displayInit)
        {
            this.displayInit = displayInit;
            GrayscaleBitmask = new string('1', 256);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsConnected { get { return true; } }
        public bool IsLicensed { get { return true; } }
        public bool RequiresActivation { get { return false; } }
        public string Name { get { return "Simulated Display"; } }
        public bool IsVideoRange { get; set; }
        public bool IsCalibrationModeDevice { get { return false; } }
        public bool CalibrationMode { get; set; }
        public bool IsFastUpdate { get { return true; } }
        public int MemoryID { get; set; }
        public string GetActiveMemories { get { return MemoryID.ToString(CultureInfo.InvariantCulture); } }
        public string Status1 { get { return string.Empty; } }
        public int LastError { get { return 0; } }
        public Grayscale_ControlType RGB { get { return Grayscale_ControlType.RGB; } }
        public CMS_ControlPoints Gamut { get { return CMS_ControlPoints.Six; } }
        public string Luminance { get { return string.Empty; } }
        public string SerialNumber { get { return "SIM" + displayInit.InstanceNumber; } }
        public string GrayscaleBitmask { get; set; }
        public string[] ActiveDataPoints { get { return ActivePoints(GrayscaleBitmask); } }
        public string[] ActiveCubeDataPoints { get { return ActivePoints(cubeMask); } }

        public bool LicenseClient() { return true; }
        public bool CVT_File(string path) { return false; }
        public bool CGT_Post(string path) { return false; }
        public bool CGT_Lut(string path) { return false; }
        public bool CGT_PreMatrixPost(string path) { return false; }
        public bool CGT_ICC(string path) { return false; }
        public bool ResetPre1D() { return true; }
        public bool WriteGammaToPQ(uint sdrGamma, double exponent, double maxY, double minY) { return false; }
        public bool WriteGammaToHDR(uint sdrGamma, double exponent, double maxY, double minY, uint hdrGammaType, double hlgGamma) { return false; }
        public bool GetFirmware(out string fmVersion) { fmVersion = ""; return false; }

        public bool ResetAll()
        {
            return Reset1DLUT() && Reset3DLUT() && ResetCMS() && ResetDDC();
        }

        public bool Reset1DLUT()
        {
            grayscale.Clear();
            gamma.Clear();
            return true;
        }

        public bool SetColorSpaceAdjustmentPointControl(int adjustmentPoint) { return true; }

        public bool Reset3DLUT()
        {
            cube.Clear();
            return true;
        }

        public bool ResetCMS()
        {
            values.Clear();
            return true;
        }

        public bool ResetDDC()
        {
            strings.Clear();
            return true;
        }

        public bool ResetICC()
        {
            IccBuffer = null;
            return true;
        }

        public bool ResetWall() { return true; }
        public bool CommitUpdates() { return true; }
        public bool WriteToPersistentStorage() { return true; }

        #region 1D
        public void SetChannels(int pointCount) { channels = pointCount; }
        public double GetRed(int bitLevel) { return Point(bitLevel)[0]; }
        public double GetGreen(int bitLevel) { return Point(bitLevel)[1]; }
        public double GetBlue(int bitLevel) { return Point(bitLevel)[2]; }
        public double GetGamma(int bitLevel) { double v; return gamma.TryGetValue(bitLevel, out v) ? v : 0; }
        public void SetRed(int bitLevel, double value, bool doNow) { Point(bitLevel)[0] = value; }
        public void SetGreen(int bitLevel, double value, bool doNow) { Point(bitLevel)[1] = value; }
        public void SetBlue(int bitLevel, double value, bool doNow) { Point(bitLevel)[2] = value; }
        public void SetGamma(int bitLevel, double value, bool doNow) { gamma[bitLevel] = value; }

        public void SetRGB(int bitLevel, double redValue, double greenValue, double blueValue, bool doNow)
        {
            var p = Point(bitLevel);
            p[0] = redValue;
            p[1] = greenValue;
            p[2] = blueValue;
        }

        private double[] Point(int bitLevel)
        {
            double[] p;
            if (!grayscale.TryGetValue(bitLevel, out p))
                grayscale[bitLevel] = p = new double[3];
            return p;
        }
        #endregion

        #region 3D
        private string cubeMask = string.Empty;
        private int cubeBitDepth = 8;

        public void SetLUTThreeD(int cubeIndex) { }
        public void SetThreeDPoints(string datapointMask) { cubeMask = datapointMask ?? string.Empty; }
        public void SetThreeDBitDepth(int bitDepth) { cubeBitDepth = bitDepth; }
        public double GetThreeDLutPointRed(ushort redIndex, ushort greenIndex, ushort blueIndex) { return CubePoint(redIndex, greenIndex, blueIndex)[0]; }
        public double GetThreeDLutPointGreen(ushort redIndex, ushort greenIndex, ushort blueIndex) { return CubePoint(redIndex, greenIndex, blueIndex)[1]; }
        public double GetThreeDLutPointBlue(ushort redIndex, ushort greenIndex, ushort blueIndex) { return CubePoint(redIndex, greenIndex, blueIndex)[2]; }

        /// <summary>Unset cube points are the identity: the index itself as percent of full scale.</summary>
        private double[] CubePoint(ushort r, ushort g, ushort b)
        {
            double[] p;
            if (cube.TryGetValue(Tuple.Create(r, g, b), out p))
                return p;
            double max = (1 << cubeBitDepth) - 1;
            return new[] { r / max * 100, g / max * 100, b / max * 100 };
        }

        public bool SetThreeDLutPoint(ushort redIndex, ushort greenIndex, ushort blueIndex, double redValue, double greenValue, double blueValue)
        {
            cube[Tuple.Create(redIndex, greenIndex, blueIndex)] = new[] { redValue, greenValue, blueValue };
            return true;
        }

        public bool WriteThreeDLut() { return true; }
        public bool SaveThreeDLut(string path, string fileName, int format) { return false; }
        public bool LoadThreeDLut(string directoryName, string fileName, int format) { return false; }
        #endregion

        public bool UnityGrayscale(int gamma_formula, double gamma, double Rx, double Ry, double Gx, double Gy, double Bx, double By, double Wx, double Wy, double WY)
        {
            return Reset1DLUT();
        }

        #region Controls
        public string Capability() { return string.Empty; }
        public double GetNativeMinimum(string key) { return 0; }
        public double GetNativeMaximum(string key) { return 100; }
        public double GetNativeIncrement(string key) { return 1; }
        public double GetNativeDefault(string key) { return 50; }
        public double GetControlValue(string key) { return Get("Control." + key); }
        public string GetControlList(string key) { return string.Empty; }
        public string GetControlString(string key) { string v; return strings.TryGetValue(key, out v) ? v : string.Empty; }
        public bool SetControl(string key, double value, bool update) { return Set("Control." + key, value); }

        public bool SetControlString(string key, string value, bool update)
        {
            strings[key] = value;
            return true;
        }
        #endregion

        public byte[] IccBuffer { get; private set; }
        public void SetICCBuffer(byte[] iccBytes, int ver) { IccBuffer = iccBytes; }
        public void SetGrayscaleMeasurements(string data) { }
        public void SetGamutMeasurements(string data) { }
        public string GetArrayDimensions() { return "1,1"; }
        public double[] GetArrayOrder() { return new double[] { 0 }; }

        #region CMS
        public bool SetRedLuminance(double value, bool updateNow) { return Set("RedLuminance", value); }
        public bool SetGreenLuminance(double value, bool updateNow) { return Set("GreenLuminance", value); }
        public bool SetBlueLuminance(double value, bool updateNow) { return Set("BlueLuminance", value); }
        public bool SetCyanLuminance(double value, bool updateNow) { return Set("CyanLuminance", value); }
        public bool SetMagentaLuminance(double value, bool updateNow) { return Set("MagentaLuminance", value); }
        public bool SetYellowLuminance(double value, bool updateNow) { return Set("YellowLuminance", value); }
        public bool SetWhiteLuminance(double value, bool updateNow) { return Set("WhiteLuminance", value); }
        public double RedLuminance { get { return Get("RedLuminance"); } }
        public double GreenLuminance { get { return Get("GreenLuminance"); } }
        public double BlueLuminance { get { return Get("BlueLuminance"); } }
        public double CyanLuminance { get { return Get("CyanLuminance"); } }
        public double MagentaLuminance { get { return Get("MagentaLuminance"); } }
        public double YellowLuminance { get { return Get("YellowLuminance"); } }
        public double WhiteLuminance { get { return Get("WhiteLuminance"); } }
        public bool SetRedHue(double value, bool updateNow) { return Set("RedHue", value); }
        public bool SetGreenHue(double value, bool updateNow) { return Set("GreenHue", value); }
        public bool SetBlueHue(double value, bool updateNow) { return Set("BlueHue", value); }
        public bool SetCyanHue(double value, bool updateNow) { return Set("CyanHue", value); }
        public bool SetMagentaHue(double value, bool updateNow) { return Set("MagentaHue", value); }
        public bool SetYellowHue(double value, bool updateNow) { return Set("YellowHue", value); }
        public bool SetWhiteHue(double value, bool updateNow) { return Set("WhiteHue", value); }
        public double RedHue { get { return Get("RedHue"); } }
        public double GreenHue { get { return Get("GreenHue"); } }
        public double BlueHue { get { return Get("BlueHue"); } }
        public double CyanHue { get { return Get("CyanHue"); } }
        public double MagentaHue { get { return Get("MagentaHue"); } }
        public double YellowHue { get { return Get("YellowHue"); } }
        public double WhiteHue { get { return Get("WhiteHue"); } }
        public bool SetRedSaturation(double value, bool updateNow) { return Set("RedSaturation", value); }
        public bool SetGreenSaturation(double value, bool updateNow) { return Set("GreenSaturation", value); }
        public bool SetBlueSaturation(double value, bool updateNow) { return Set("BlueSaturation", value); }
        public bool SetCyanSaturation(double value, bool updateNow) { return Set("CyanSaturation", value); }
        public bool SetMagentaSaturation(double value, bool updateNow) { return Set("MagentaSaturation", value); }
        public bool SetYellowSaturation(double value, bool updateNow) { return Set("YellowSaturation", value); }
        public bool SetWhiteSaturation(double value, bool updateNow) { return Set("WhiteSaturation", value); }
        public double RedSaturation { get { return Get("RedSaturation"); } }
        public double GreenSaturation { get { return Get("GreenSaturation"); } }
        public double BlueSaturation { get { return Get("BlueSaturation"); } }
        public double CyanSaturation { get { return Get("CyanSaturation"); } }
        public double MagentaSaturation { get { return Get("MagentaSaturation"); } }
        public double YellowSaturation { get { return Get("YellowSaturation"); } }
        public double WhiteSaturation { get { return Get("WhiteSaturation"); } }
        public double RedRed { get { return Get("RedRed"); } }
        public double RedGreen { get { return Get("RedGreen"); } }
        public double RedBlue { get { return Get("RedBlue"); } }
        public double GreenRed { get { return Get("GreenRed"); } }
        public double GreenGreen { get { return Get("GreenGreen"); } }
        public double GreenBlue { get { return Get("GreenBlue"); } }
        public double BlueRed { get { return Get("BlueRed"); } }
        public double BlueGreen { get { return Get("BlueGreen"); } }
        public double BlueBlue { get { return Get("BlueBlue"); } }
        public double CyanRed { get { return Get("CyanRed"); } }
        public double CyanGreen { get { return Get("CyanGreen"); } }
        public double CyanBlue { get { return Get("CyanBlue"); } }
        public double MagentaRed { get { return Get("MagentaRed"); } }
        public double MagentaGreen { get { return Get("MagentaGreen"); } }
        public double MagentaBlue { get { return Get("MagentaBlue"); } }
        public double YellowRed { get { return Get("YellowRed"); } }
        public double YellowGreen { get { return Get("YellowGreen"); } }
        public double YellowBlue { get { return Get("YellowBlue"); } }
        public double WhiteRed { get { return Get("WhiteRed"); } }
        public double WhiteGreen { get { return Get("WhiteGreen"); } }
        public double WhiteBlue { get { return Get("WhiteBlue"); } }
        public bool SetRedRGB(double red, double green, double blue, bool updateNow) { return Set("RedRed", red) && Set("RedGreen", green) && Set("RedBlue", blue); }
        public bool SetGreenRGB(double red, double green, double blue, bool updateNow) { return Set("GreenRed", red) && Set("GreenGreen", green) && Set("GreenBlue", blue); }
        public bool SetBlueRGB(double red, double green, double blue, bool updateNow) { return Set("BlueRed", red) && Set("BlueGreen", green) && Set("BlueBlue", blue); }
        public bool SetCyanRGB(double red, double green, double blue, bool updateNow) { return Set("CyanRed", red) && Set("CyanGreen", green) && Set("CyanBlue", blue); }
        public bool SetMagentaRGB(double red, double green, double blue, bool updateNow) { return Set("MagentaRed", red) && Set("MagentaGreen", green) && Set("MagentaBlue", blue); }
        public bool SetYellowRGB(double red, double green, double blue, bool updateNow) { return Set("YellowRed", red) && Set("YellowGreen", green) && Set("YellowBlue", blue); }
        public bool SetWhiteRGB(double red, double green, double blue, bool updateNow) { return Set("WhiteRed", red) && Set("WhiteGreen", green) && Set("WhiteBlue", blue); }
        #endregion

        private double Get(string name)
        {
            double v;
            return values.TryGetValue(name, out v) ? v : 0;
        }

        private bool Set(string name, double value)
        {
            values[name] = value;
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
            return true;
        }

        private static string[] ActivePoints(string mask)
        {
            return Enumerable.Range(0, (mask ?? string.Empty).Length).Where(i => mask[i] == '1').Select(i => i.ToString(CultureInfo.InvariantCulture)).ToArray();
        }

        public void Dispose() { }
    }
}
