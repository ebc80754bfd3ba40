using System;
using System.ComponentModel;

namespace CalAppPlatform
{
    /// <summary>
    /// A display under calibration: its grayscale, CMS, 3D LUT and control interface as the engine drives it.
    /// </summary>
    public interface ICalDisplay : IDisposable, INotifyPropertyChanged
    {
        bool IsConnected { get; }
        bool IsLicensed { get; }
        bool RequiresActivation { get; }
        string Name { get; }
        bool IsVideoRange { get; set; }
        bool IsCalibrationModeDevice { get; }
        bool CalibrationMode { get; set; }
        bool IsFastUpdate { get; }
        int MemoryID { get; set; }
        string GetActiveMemories { get; }
        string Status1 { get; }
        int LastError { get; }
        Grayscale_ControlType RGB { get; }
        CMS_ControlPoints Gamut { get; }
        string Luminance { get; }
        string SerialNumber { get; }
        bool LicenseClient();
        bool CVT_File(string path);
        bool CGT_Post(string path);
        bool CGT_Lut(string path);
        bool ResetAll();
        bool Reset1DLUT();
        bool SetColorSpaceAdjustmentPointControl(int adjustmentPoint);
        bool Reset3DLUT();
        bool ResetCMS();
        bool ResetDDC();
        bool ResetICC();
        bool ResetWall();
        bool CommitUpdates();
        bool WriteToPersistentStorage();
        string GrayscaleBitmask { get; set; }
        string[] ActiveDataPoints { get; }
        void SetChannels(int pointCount);
        double GetRed(int bitLevel);
        double GetGreen(int bitLevel);
        double GetBlue(int bitLevel);
        double GetGamma(int bitLevel);
        void SetRed(int bitLevel, double value, bool doNow);
        void SetGreen(int bitLevel, double value, bool doNow);
        void SetBlue(int bitLevel, double value, bool doNow);
        void SetGamma(int bitLevel, double value, bool doNow);
        void SetRGB(int bitLevel, double redValue, double greenValue, double blueValue, bool doNow);
        string[] ActiveCubeDataPoints { get; }
        void SetLUTThreeD(int cubeIndex);
        void SetThreeDPoints(string datapointMask);
        void SetThreeDBitDepth(int bitDepth);
        double GetThreeDLutPointRed(ushort redIndex, ushort greenIndex, ushort blueIndex);
        double GetThreeDLutPointGreen(ushort redIndex, ushort greenIndex, ushort blueIndex);
        double GetThreeDLutPointBlue(ushort redIndex, ushort greenIndex, ushort blueIndex);
        bool SetThreeDLutPoint(ushort redIndex, ushort greenIndex, ushort blueIndex, double redValue, double greenValue, double blueValue);
        bool WriteThreeDLut();
        bool SaveThreeDLut(string path, string fileName, int format);
        bool LoadThreeDLut(string directoryName, string fileName, int format);
        bool UnityGrayscale(int gamma_formula, double gamma, double Rx, double Ry, double Gx, double Gy, double Bx, double By, double Wx, double Wy, double WY);
        string Capability();
        double GetNativeMinimum(string key);
        double GetNativeMaximum(string key);
        double GetNativeIncrement(string key);
        double GetNativeDefault(string key);
        double GetControlValue(string key);
        string GetControlList(string key);
        string GetControlString(string key);
        bool SetControl(string key, double value, bool update);
        bool SetControlString(string key, string value, bool update);
        void SetICCBuffer(byte[] iccBytes, int ver);
        void SetGrayscaleMeasurements(string data);
        void SetGamutMeasurements(string data);
        string GetArrayDimensions();
        double[] GetArrayOrder();
        bool CGT_PreMatrixPost(string path);
        bool CGT_ICC(string path);
        bool ResetPre1D();
        bool WriteGammaToPQ(uint sdrGamma, double exponent, double maxY, double minY);
        bool WriteGammaToHDR(uint sdrGamma, double exponent, double maxY, double minY, uint hdrGammaType, double hlgGamma);
        bool GetFirmware(out string fmVersion);
        bool SetRedLuminance(double value, bool updateNow);
        bool SetGreenLuminance(double value, bool updateNow);
        bool SetBlueLuminance(double value, bool updateNow);
        bool SetCyanLuminance(double value, bool updateNow);
        bool SetMagentaLuminance(double value, bool updateNow);
        bool SetYellowLuminance(double value, bool updateNow);
        bool SetWhiteLuminance(double value, bool updateNow);
        double RedLuminance { get; }
        double GreenLuminance { get; }
        double BlueLuminance { get; }
        double CyanLuminance { get; }
        double MagentaLuminance { get; }
        double YellowLuminance { get; }
        double WhiteLuminance { get; }
        bool SetRedHue(double value, bool updateNow);
        bool SetGreenHue(double value, bool updateNow);
        bool SetBlueHue(double value, bool updateNow);
        bool SetCyanHue(double value, bool updateNow);
        bool SetMagentaHue(double value, bool updateNow);
        bool SetYellowHue(double value, bool updateNow);
        bool SetWhiteHue(double value, bool updateNow);
        double RedHue { get; }
        double GreenHue { get; }
        double BlueHue { get; }
        double CyanHue { get; }
        double MagentaHue { get; }
        double YellowHue { get; }
        double WhiteHue { get; }
        bool SetRedSaturation(double value, bool updateNow);
        bool SetGreenSaturation(double value, bool updateNow);
        bool SetBlueSaturation(double value, bool updateNow);
        bool SetCyanSaturation(double value, bool updateNow);
        bool SetMagentaSaturation(double value, bool updateNow);
        bool SetYellowSaturation(double value, bool updateNow);
        bool SetWhiteSaturation(double value, bool updateNow);
        double RedSaturation { get; }
        double GreenSaturation { get; }
        double BlueSaturation { get; }
        double CyanSaturation { get; }
        double MagentaSaturation { get; }
        double YellowSaturation { get; }
        double WhiteSaturation { get; }
        double RedRed { get; }
        double RedGreen { get; }
        double RedBlue { get; }
        double GreenRed { get; }
        double GreenGreen { get; }
        double GreenBlue { get; }
        double BlueRed { get; }
        double BlueGreen { get; }
        double BlueBlue { get; }
        double CyanRed { get; }
        double CyanGreen { get; }
        double CyanBlue { get; }
        double MagentaRed { get; }
        double MagentaGreen { get; }
        double MagentaBlue { get; }
        double YellowRed { get; }
        double YellowGreen { get; }
        double YellowBlue { get; }
        double WhiteRed { get; }
        double WhiteGreen { get; }
        double WhiteBlue { get; }
        bool SetRedRGB(double red, double green, double blue, bool updateNow);
        bool SetGreenRGB(double red, double green, double blue, bool updateNow);
        bool SetBlueRGB(double red, double green, double blue, bool updateNow);
        bool SetCyanRGB(double red, double green, double blue, bool updateNow);
        bool SetMagentaRGB(double red, double green, double blue, bool updateNow);
        bool SetYellowRGB(double red, double green, double blue, bool updateNow);
        bool SetWhiteRGB(double red, double green, double blue, bool updateNow);
    }
}
