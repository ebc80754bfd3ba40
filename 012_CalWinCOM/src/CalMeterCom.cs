/*
 * Wraps a COM `Meter` object behind `ICalMeter`. Each constructor opens the meter one of two ways,
 * and almost every other member forwards straight to that object. COM results equal to 1 become
 * true, and bools go out as 1 or 0 shorts. `IsConnected` and `IsLicensed` are set only while
 * constructing, so callers check them before measuring. `Dispose` or the finalizer tears the COM
 * object down and nulls `oMeter`, so no member may be used afterwards. The lid and AMS sensor
 * members return fixed results without touching the COM object.
 */
using System;
using System.ComponentModel;
using CALMANV5Lib;
using CalAppPlatform;

namespace CalWinCOM
{
    [System.Runtime.InteropServices.ComVisible(false)]
    class CalMeterCom : ICalMeter
    {
        /// <summary>
        /// The single COM meter this wrapper owns; it is set to null once teardown has run.
        /// </summary>
        private Meter oMeter;

        /// <summary>
        /// Set after the first teardown so a second `Dispose` call, or the finalizer after one,
        /// does nothing.
        /// </summary>
        private bool disposedValue;
        /// <summary>
        /// Cached copy of the last `ButtonAction` value written; it starts at 0 and is never read
        /// back from the meter.
        /// </summary>
        int buttonVal = 0;

        /// <summary>
        /// Raised only through `OnPropertyChanged`; none of the setters in this class raise it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsLicensed { get; private set; }

        public bool IsConnected { get; private set; } = false;

        /// <summary>
        /// Holds the string returned by `CreateByIp`; it stays null for meters opened by serial
        /// number.
        /// </summary>
        public string MeterIfo { get; private set; }

        // Meter Connect
        internal CalMeterCom(Int32 meterSerial, IMeterDeviceInfo deviceInfo)
        {
            // Opens the meter in four chained steps: Create by type ID, Load the driver DLL,
            // Startup on the serial, then License. Each step runs only if the previous one
            // returned 1. `IsConnected` starts true and is cleared when Create, Load or Startup
            // fails. A failed License leaves `IsConnected` true but `IsLicensed` false.
            oMeter = new MeterClass();

            IsConnected = true;
            if (oMeter.Create(deviceInfo.MeterTypeID) == 1)
            {
                if (oMeter.Load(deviceInfo.Dll) == 1)
                {
                    if (oMeter.Startup(meterSerial) == 1)
                    {
                        if (oMeter.License(string.Empty) == 1)
                        {
                            IsLicensed = true;
                        }
                    }
                    else
                    {
                        IsConnected = false;
                        // Only a Startup failure is logged here; Create and Load failures clear
                        // the flag without a log entry.
                        AppLogger.LogMessage(LoggingCategory.Error, $"Meter Startup failed. {oMeter.Name}");
                    }
                }
                else
                {
                    IsConnected = false;
                }

                // Runs whenever Create succeeded, even if Load or Startup then failed. The
                // `IsUserSync` value is read and then discarded.
                oMeter.EnableSound(1);
                var sync = oMeter.IsUserSync;
            }
            else
            {
                IsConnected = false;
            }
        }


        // Connect meter by IP
        internal CalMeterCom(Int32 manufacture, string ipAddress)
        {
            oMeter = new MeterClass();

            IsConnected = true;

            // `CreateByIp` takes the place of the Create, Load and Startup chain; any non-empty
            // returned string counts as success.
            MeterIfo = oMeter.CreateByIp(manufacture, ipAddress);

            if (!string.IsNullOrEmpty(MeterIfo))
            {

                if (oMeter.License(string.Empty) == 1)
                {
                    IsLicensed = true;
                }
                else
                {
                    // Unlike the serial constructor, a failed License here also marks the meter as
                    // not connected.
                    IsConnected = false;
                    AppLogger.LogMessage(LoggingCategory.Error, $"Meter not licensed. {oMeter.Name}");
                }

                oMeter.EnableSound(1);
                var sync = oMeter.IsUserSync;
            }
            else
            {

                AppLogger.LogMessage(LoggingCategory.Error, $"Meter Create failed. Is the Ip address correct? {oMeter.Name}");
                IsConnected = false;
            }
        }


        /// <summary>
        /// The `disposing` flag is ignored, so explicit disposal and finalization run the same
        /// teardown. Shutdown, Unload and Destroy reverse Startup, Load and Create.
        /// `FinalReleaseComObject` then drops the runtime wrapper's reference count to zero.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (oMeter != null)
                {
                    oMeter.Shutdown();
                    oMeter.Unload();
                    oMeter.Destroy();
                    if (System.Runtime.InteropServices.Marshal.IsComObject(oMeter)) System.Runtime.InteropServices.Marshal.FinalReleaseComObject(oMeter);
                    oMeter = null;
                }

            }
            // Set outside the `if`, so the flag is raised even when `oMeter` was already null.
            disposedValue = true;
        }


        public void Dispose()
        {
            Dispose(disposing: true);
            // Teardown has already run, so the finalizer is no longer needed.
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Safety net that releases the COM meter when `Dispose` was never called.
        /// </summary>
        ~CalMeterCom()
        {
            Dispose(disposing: false);
        }


        #region Meter Base

        public Int32 LastError => oMeter.LastError;

        public String Name => oMeter.Name;

        public String SerialNumber => oMeter.serialNumber;

        public String DeviceSerialNumber => oMeter.DeviceSerialNumber;



        /// <summary>
        /// The COM capability flags are integers; only the value 1 reads as true.
        /// </summary>
        public Boolean IsTristimulus => oMeter.IsTristimulus == 1;

        public Boolean IsSpectrometer => oMeter.IsSpectrometer == 1;

        public Int32 SpectrumIncrement => oMeter.SpectrumIncrement;

        public Int32 SpectrumBase => oMeter.SpectrumBase;

        public Int32 SpectrumSamples => oMeter.Spectrums;

        /// <summary>
        /// The index goes to `get_Spectrum` unchecked; `SpectrumSamples` gives the count reported
        /// by the meter.
        /// </summary>
        public double GetSpectrumIntensity(Int32 spectrumSampleIndex)
        {
            return oMeter.get_Spectrum(spectrumSampleIndex);
        }



        public Boolean LowLightHandlerEnabled
        {
            get => oMeter.LowLightHandler == 1;
            set
            {
                // Converts the bool into the 1/0 short that the COM setter expects.
                oMeter.SetLowLightHandler(value == true ? (short)1 : (short)0);
            }
        }

        /// <summary>
        /// Maps to the meter's `LowExposure` value, while `StandardExposure` below maps to
        /// `HighExposure`.
        /// </summary>
        public Double LowLightExposureMode
        {
            get => oMeter.LowExposure;
            set => oMeter.SetLowExposure(value);
        }

        public Double LowLightTriggerLevel
        {
            get => oMeter.LowTrigger;
            set
            {
                oMeter.SetLowTrigger(value);
            }
        }

        public Double StandardExposure
        {
            get => oMeter.HighExposure;
            set
            {
                oMeter.SetHighExposure(value);
            }
        }



        public MeterInternalLumaUnits Unit
        {
            // A plain cast, so a code with no matching `MeterInternalLumaUnits` member passes
            // through as an undefined enum value.
            get => (MeterInternalLumaUnits)oMeter.unit;
            set => oMeter.SetUnit((Int32)value);
        }




        public Boolean HasButton => oMeter.HasButton == 1;

        /// <summary>
        /// The setter records the value locally before forwarding it; the getter returns that local
        /// copy.
        /// </summary>
        public Int32 ButtonAction { get => buttonVal; set { buttonVal = value; oMeter.SetButton(value); } }

        /// <summary>
        /// Queries button index 0 only.
        /// </summary>
        public Boolean IsButtonPressed => oMeter.get_IsButtonPressed(0) == 1;



        public Boolean HasPointer => oMeter.IsPointer == 1;

        public Boolean IsPointerOn { get => oMeter.Pointer == 1; set => oMeter.SetPointer(value == true ? (short)1 : (short)0); }



        public Boolean HasStatusLights => oMeter.IsIndicator == 1;

        public Boolean UseStatusLight { get => oMeter.Indicator == 1; set => oMeter.SetIndicator(value == true ? (short)1 : (short)0); }



        public Boolean IsProjector => oMeter.IsProjector == 1;

        public Boolean IsScreen => oMeter.IsScreen == 1;

        public Boolean IsCRT => oMeter.IsCRT == 1;


        public String Version => oMeter.Version;

        public String Version2 => oMeter.Version2;

        public String Version3 => oMeter.Version3;

        #endregion Meter Base






        #region Initialize Methods

        public Boolean DoInit(Boolean now)
        {
            // Sends `now` as 1 or 0 to `Calibrate` and reports success only when it returns 1.
            return oMeter.Calibrate((short)(now == true ? 1 : 0)) == 1;
        }

        public Boolean RequiresInit => oMeter.IsInit == 1;

        /// <summary>
        /// Unlike the neighbouring reads, this value is fetched through `AppUtility.BackgroundInt`
        /// with a delegate instead of being read directly.
        /// </summary>
        public Int32 BlackInitInteval => AppUtility.BackgroundInt(() => oMeter.MaxCalibration);

        public Int32 RemainingBlackInit => oMeter.NextCalibration;

        public Boolean IsCalibrated => oMeter.IsCalibrated == 1;

        public String InitMessage { get => oMeter.Message; }

        #endregion Initialize Methods



        #region Syncronization Methods

        public Boolean DoSync(Boolean now)
        {
            // Same 1/0 convention as `DoInit`, applied to `Sync`.
            return oMeter.Sync(now == true ? (short)1 : (short)0) == 1;
        }

        public Boolean CanSync => oMeter.IsSync == 1;

        public Boolean IsSynced => oMeter.IsSynced == 1;

        public Boolean IsUserSync => oMeter.IsUserSync == 1;

        public Double RefreshRate
        {
            get => oMeter.RefreshRate;
            set
            {
                oMeter.SetRefreshRate(value);
            }
        }

        public String SyncMessage { get => oMeter.SyncMessage; }

        #endregion Syncronization Methods


        #region Calibration Meter Targets

        /// <summary>
        /// The mode ID goes to `Mode` unchanged; `GetModeName` reads the name for an ID from
        /// `get_CalibrationName`.
        /// </summary>
        public bool SetMeterMode(int meterMode)
        {
            return oMeter.Mode(meterMode) == 1;
        }

        public string GetModeName(int modeId)
        {
            return oMeter.get_CalibrationName(modeId);
        }

        public void SetMatrix(double[] XArray, double[] YArray, double[] ZArray, int type)
        {
            oMeter.SetMatrix(XArray, YArray, ZArray, type);
        }

        public void SetBodnerMatrices(double[] RGArray, double[] GBArray, double[] RBArray, double[] RG_SGArray, double[] GB_SGArray, double[] RB_SGArray)
        {
            oMeter.SetBodnerMatrices(RGArray, 
                                     GBArray,
                                     RBArray,
                                     RG_SGArray, 
                                     GB_SGArray, 
                                     RB_SGArray);
        }


        /// <summary>
        /// The reference and target arrays are forwarded without any length or null check; the
        /// method is true only when the COM call returns 1.
        /// </summary>
        public bool UpdateCalibrationTableXYZIR(
                                     double[] RefWhite,   // reference xyz for white
                                     double[] RefRed,     // reference xyz for red
                                     double[] RefGreen,   // reference xyz for green
                                     double[] RefBlue,    // reference xyz for blue
                                     double[] TargetWhite,// target xyz for white
                                     double[] TargetRed,  // target xyz for red
                                     double[] TargetGreen,// target xyz for green
                                     double[] TargetBlue, // target xyz for blue
                                     Int32 num,           // calibration index
                                     string desc)         // description
        {
            return oMeter.UpdateCalibrationTableXYZIR(RefWhite,   // reference xyz for white
                                                       RefRed,     // reference xyz for red
                                                       RefGreen,   // reference xyz for green
                                                       RefBlue,    // reference xyz for blue
                                                       TargetWhite,// target xyz for white
                                                       TargetRed,  // target xyz for red
                                                       TargetGreen,// target xyz for green
                                                       TargetBlue, // target xyz for blue
                                                       num,           // calibration index
                                                       desc) == 1;       // description

        }

        public bool SetReferenceMeterID(int RefMeterID)
        {

            return oMeter.SetReferenceMeterID(RefMeterID) == 1;
        }

        /// <summary>
        /// Same forwarding as the XYZIR variant, but calls the plain XYZ table update.
        /// </summary>
        public bool UpdateCalibrationTableXYZ(double[] RefWhite,   // reference xyz for white
                                     double[] RefRed,     // reference xyz for red
                                     double[] RefGreen,   // reference xyz for green
                                     double[] RefBlue,    // reference xyz for blue                                                          
                                     double[] TargetWhite,// target xyz for white
                                     double[] TargetRed,  // target xyz for red
                                     double[] TargetGreen,// target xyz for green
                                     double[] TargetBlue, // target xyz for blue
                                     Int32 num,           // calibration index
                                     string desc)         // description
        {

            return oMeter.UpdateCalibrationTableXYZ(RefWhite,   // reference xyz for white
                                                     RefRed,     // reference xyz for red
                                                     RefGreen,   // reference xyz for green
                                                     RefBlue,    // reference xyz for blue                                                          
                                                     TargetWhite,// target xyz for white
                                                     TargetRed,  // target xyz for red
                                                     TargetGreen,// target xyz for green
                                                     TargetBlue, // target xyz for blue
                                                     num,           // calibration index
                                                     desc) == 1;      // description


        }


        #endregion Calibration Meter Targets


        #region Measurements Controled Methods

        public MeterSyncModes MeterSyncMode
        {
            // Casts the meter's integer `SyncType`, and the setter casts back, with no validation
            // of the value.
            get => (MeterSyncModes)oMeter.SyncType;
            set => oMeter.SetSyncType((int)value);
        }


        public bool ReadSpectrum(int exposureTime)
        {
            return oMeter.ReadSpectrum(exposureTime) == 1;
        }

        public bool ReadXYZ(int exposureTime)
        {
            return oMeter.ReadXYZ(exposureTime) == 1;
        }


        /// <summary>
        /// `lastY` and the timeout are passed through unchanged; only a return value of 1 counts as
        /// success.
        /// </summary>
        public bool TriggerXYZ(int exposureTime, int timeOutSeconds, double lastY)
        {
            return oMeter.TriggerXYZ(exposureTime, timeOutSeconds, lastY) == 1;
        }






        public Double YMin => oMeter.Ymin;

        public Double YMax => oMeter.Ymax;

        /// <summary>
        /// Each tristimulus and IR value is read from the COM object on every access; nothing is
        /// cached here.
        /// </summary>
        public Double X => oMeter.X;

        public Double Y => oMeter.Y;

        public Double Z => oMeter.Z;

        public Double IR1 => oMeter.IR1;

        public Double IR2 => oMeter.IR2;

        /// <summary>
        /// Callers raise change notifications themselves through this method; with no subscribers
        /// the null-conditional makes it a no-op.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Measurements Controled Methods



        public bool CalFile(string fname)
        {
            return oMeter.CalFile(fname) == 1;
        }


        #region Built-in sensor (lid state, AMS) - not on the engine's COM meter

        /// <summary>
        /// Fixed answers for the built-in sensor: no COM call is made, support reads false, and
        /// every operation reports failure.
        /// </summary>
        public bool IsLidSupported => false;

        public bool TryGetLidState(out int lidState)
        {
            // Gives the out parameter a defined value of 0 even though the call reports failure.
            lidState = 0;
            return false;
        }

        public void EnableLidState(bool enable) { }

        public bool SetAMSRawDataFlag(bool bFlag) => false;

        public bool SetCalibrationMatrix3x5Data(double[] Matrix) => false;

        /// <summary>
        /// `resultData` is left exactly as the caller passed it.
        /// </summary>
        public bool Calculate3x5Matrix(double[] c6data, double[] amsData, ref double[] resultData) => false;

        public bool GetAGAIN(ref int aGAIN) => false;

        public bool GetATIME(ref int aTIME) => false;

        #endregion
    }
}
