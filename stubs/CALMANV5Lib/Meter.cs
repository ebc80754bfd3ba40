// Stands in for the engine's Meter coclass (CALMANV5Lib.Meter / MeterClass). The only meter it connects is
// the virtual meter (type 11), which reads the light of the VirtualPanel; there is no USB or network meter.
using System;

namespace CALMANV5Lib
{
    public class Meter
    {
        public const int VirtualMeterTypeID = 11;
        const int ErrorNoDevice = 2, ErrorNotStarted = 3, ErrorNotSupported = 4;

        int meterType = -1;
        bool started;
        double[][] matrix;
        double x, y, z;

        public int LastError { get; private set; }
        public string Name => meterType == VirtualMeterTypeID ? "Virtual Meter" : string.Empty;
        public string serialNumber { get; private set; } = string.Empty;
        public string DeviceSerialNumber => serialNumber;
        public string Version => typeof(Meter).Assembly.GetName().Version.ToString();
        public string Version2 => string.Empty;
        public string Version3 => string.Empty;
        public string Message => string.Empty;
        public string SyncMessage => string.Empty;
        public string InventoryUSB => string.Empty;

        public int IsTristimulus => started ? 1 : 0;
        public int IsSpectrometer => started ? 1 : 0;
        public int SpectrumBase => 380;
        public int SpectrumIncrement => 5;
        public int Spectrums => 81;

        public int LowLightHandler { get; private set; }
        public double LowExposure { get; private set; }
        public double LowTrigger { get; private set; }
        public double HighExposure { get; private set; }
        public int unit { get; private set; }
        public int SyncType { get; private set; }
        public double RefreshRate { get; private set; }
        public int Pointer { get; private set; }
        public int Indicator { get; private set; }

        // The virtual meter has no button, pointer, lights, sync or dark calibration.
        public int HasButton => 0;
        public int IsPointer => 0;
        public int IsIndicator => 0;
        public int IsProjector => 0;
        public int IsScreen => 0;
        public int IsCRT => 0;
        public int IsInit => 0;
        public int IsCalibrated => started ? 1 : 0;
        public int MaxCalibration => 0;
        public int NextCalibration => 0;
        public int IsSync => 0;
        public int IsSynced => 0;
        public int IsUserSync => 0;

        public double X => x;
        public double Y => y;
        public double Z => z;
        public double Ymin => y;
        public double Ymax => y;
        public double IR1 => 0;
        public double IR2 => 0;

        public int Create(int meterTypeId)
        {
            meterType = meterTypeId;
            if (meterTypeId == VirtualMeterTypeID) return 1;
            LastError = ErrorNoDevice;
            return 0;
        }

        public int Load(string dll) => meterType == VirtualMeterTypeID ? 1 : 0;

        public int Startup(int serial)
        {
            if (meterType != VirtualMeterTypeID) { LastError = ErrorNoDevice; return 0; }
            serialNumber = serial.ToString();
            started = true;
            return 1;
        }

        /// <summary>The stand-in holds no licence: a device licence is always refused.</summary>
        public int License(string code) => 0;

        public string CreateByIp(int manufacturer, string ipAddress)
        {
            LastError = ErrorNoDevice;
            return string.Empty;
        }

        public string get_InventoryManufacture(int manufacturerMask) => string.Empty;
        public string get_InventoryManufacturePort(int manufacturerMask, int port) => string.Empty;

        public void EnableSound(int enable) { }
        public void CancelConnect() { }
        public void Shutdown() { started = false; }
        public void Unload() { }
        public void Destroy() { meterType = -1; }

        public void SetLowLightHandler(short value) { LowLightHandler = value; }
        public void SetLowExposure(double value) { LowExposure = value; }
        public void SetLowTrigger(double value) { LowTrigger = value; }
        public void SetHighExposure(double value) { HighExposure = value; }
        public void SetUnit(int value) { unit = value; }
        public void SetSyncType(int value) { SyncType = value; }
        public void SetRefreshRate(double value) { RefreshRate = value; }
        public void SetPointer(short value) { Pointer = value; }
        public void SetIndicator(short value) { Indicator = value; }
        public void SetButton(int value) { }
        public int get_IsButtonPressed(int button) => 0;

        public int Calibrate(short now) => started ? 1 : 0;
        public int Sync(short now) { LastError = ErrorNotSupported; return 0; }
        public int Mode(int meterMode) => started && meterMode == 0 ? 1 : 0;
        public string get_CalibrationName(int modeId) => modeId == 0 ? "Default" : string.Empty;

        /// <summary>Rows X, Y and Z of a 3x3 correction applied to every later read.</summary>
        public void SetMatrix(double[] XArray, double[] YArray, double[] ZArray, int type)
        {
            matrix = (XArray?.Length == 3 && YArray?.Length == 3 && ZArray?.Length == 3) ? new[] { XArray, YArray, ZArray } : null;
        }

        public void SetBodnerMatrices(double[] RG, double[] GB, double[] RB, double[] RG_SG, double[] GB_SG, double[] RB_SG) { }
        public int UpdateCalibrationTableXYZIR(double[] refWhite, double[] refRed, double[] refGreen, double[] refBlue, double[] targetWhite, double[] targetRed, double[] targetGreen, double[] targetBlue, int num, string desc) => NotSupported();
        public int UpdateCalibrationTableXYZ(double[] refWhite, double[] refRed, double[] refGreen, double[] refBlue, double[] targetWhite, double[] targetRed, double[] targetGreen, double[] targetBlue, int num, string desc) => NotSupported();
        public int SetReferenceMeterID(int refMeterID) => NotSupported();
        public int CalFile(string fileName) => NotSupported();

        public int ReadXYZ(int exposureTime)
        {
            if (!started) { LastError = ErrorNotStarted; return 0; }
            double[] xyz = VirtualPanel.XYZ();
            if (matrix != null)
            {
                double[] corrected = new double[3];
                for (int i = 0; i < 3; i++)
                    corrected[i] = matrix[i][0] * xyz[0] + matrix[i][1] * xyz[1] + matrix[i][2] * xyz[2];
                xyz = corrected;
            }
            x = xyz[0]; y = xyz[1]; z = xyz[2];
            LastError = 0;
            return 1;
        }

        public int TriggerXYZ(int exposureTime, int timeOutSeconds, double lastY) => ReadXYZ(exposureTime);

        /// <summary>Reads the XYZ and keeps the panel's spectrum for get_Spectrum.</summary>
        public int ReadSpectrum(int exposureTime)
        {
            if (ReadXYZ(exposureTime) != 1) return 0;
            spectrum = new double[Spectrums];
            for (int i = 0; i < spectrum.Length; i++)
                spectrum[i] = VirtualPanel.Spectrum(SpectrumBase + i * SpectrumIncrement);
            return 1;
        }

        double[] spectrum = new double[0];

        public double get_Spectrum(int index) => index >= 0 && index < spectrum.Length ? spectrum[index] : 0;

        int NotSupported()
        {
            LastError = ErrorNotSupported;
            return 0;
        }
    }

    /// <summary>The coclass name of Meter.</summary>
    public class MeterClass : Meter { }
}
