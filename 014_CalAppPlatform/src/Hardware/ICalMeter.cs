using System;
using System.ComponentModel;

namespace CalAppPlatform
{
    /// <summary>
    /// A meter as the engine drives it; implemented by the COM wrapper (CalWinCOM) and the native one (QuadaZo).
    /// </summary>
    public interface ICalMeter : IDisposable, INotifyPropertyChanged
    {
        bool IsLicensed { get; }
        bool IsConnected { get; }
        int LastError { get; }
        string Name { get; }
        string SerialNumber { get; }
        string DeviceSerialNumber { get; }
        bool IsTristimulus { get; }
        bool IsSpectrometer { get; }
        int SpectrumIncrement { get; }
        int SpectrumBase { get; }
        int SpectrumSamples { get; }
        double GetSpectrumIntensity(int spectrumSampleIndex);
        bool LowLightHandlerEnabled { get; set; }
        double LowLightExposureMode { get; set; }
        double LowLightTriggerLevel { get; set; }
        double StandardExposure { get; set; }
        MeterInternalLumaUnits Unit { get; set; }
        bool HasButton { get; }
        int ButtonAction { get; set; }
        bool IsButtonPressed { get; }
        bool HasPointer { get; }
        bool IsPointerOn { get; set; }
        bool HasStatusLights { get; }
        bool UseStatusLight { get; set; }
        bool IsProjector { get; }
        bool IsScreen { get; }
        bool IsCRT { get; }
        string Version { get; }
        string Version2 { get; }
        string Version3 { get; }
        bool DoInit(bool now);
        bool RequiresInit { get; }
        int BlackInitInteval { get; }
        int RemainingBlackInit { get; }
        bool IsCalibrated { get; }
        string InitMessage { get; }
        bool DoSync(bool now);
        bool CanSync { get; }
        bool IsSynced { get; }
        bool IsUserSync { get; }
        double RefreshRate { get; set; }
        string SyncMessage { get; }
        bool SetMeterMode(int meterMode);
        string GetModeName(int modeId);
        void SetMatrix(double[] XArray, double[] YArray, double[] ZArray, int type);
        MeterSyncModes MeterSyncMode { get; set; }
        bool ReadSpectrum(int exposureTime);
        bool ReadXYZ(int exposureTime);
        bool TriggerXYZ(int exposureTime, int timeOutSeconds, double lastY);
        double YMin { get; }
        double YMax { get; }
        double X { get; }
        double Y { get; }
        double Z { get; }
        double IR2 { get; }
        bool IsLidSupported { get; }
        bool TryGetLidState(out int lidState);
        void EnableLidState(bool enable);
        bool SetAMSRawDataFlag(bool bFlag);
        bool SetCalibrationMatrix3x5Data(double[] Matrix);
        bool Calculate3x5Matrix(double[] c6data, double[] amsData, ref double[] resultData);
        bool GetAGAIN(ref int aGAIN);
        bool GetATIME(ref int aTIME);
    }
}
