/*
 * Wraps a COM Display object behind the ICalDisplay interface, turning its integer status codes
 * into booleans and sending failures to DllMessages. The constructor creates the object, builds a
 * device string and a port number from the init object's connection type, then calls Load, Startup
 * and License in that order, and records the outcome in IsConnected, IsLicensed and
 * RequiresActivation. Every later member reads or writes through the single oDisplay field, which
 * Dispose shuts down, releases and sets to null. Most calls count a return of 1 as success, while
 * the per-channel luminance, hue, saturation and RGB setters count 0 (SUCCESS) as success.
 */
#define CS7
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using CalAppPlatform;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;

namespace CalWinCOM
{
    /// <summary>
    /// Each instance owns one COM Display object for its whole life and releases it in Dispose or
    /// in the finalizer. Callers should check IsConnected, IsLicensed and RequiresActivation after
    /// construction, because the constructor reports most failures without throwing.
    /// </summary>
    public class CalDisplayCOM: ICalDisplay, IDisposable,  INotifyPropertyChanged
    {
        /// <summary>
        /// The COM object that every property and method forwards to. It stays null only after
        /// Dispose has run.
        /// </summary>
        private CALMANV5Lib.Display oDisplay;
        /// <summary>
        /// Set only on the socket path of the constructor, so IPAddress returns null for serial,
        /// EXE and default connections.
        /// </summary>
        private string IP;
        /// <summary>
        /// Set only on the serial path, as the plain port number without the group and ID bits that
        /// are packed into the value passed to Startup.
        /// </summary>
        private string COMMPort;
        /// <summary>
        /// Guards the release sequence in Dispose(bool) so that an explicit Dispose followed by the
        /// finalizer does not shut the object down twice.
        /// </summary>
        private bool disposedValue;
        /// <summary>
        /// Success code for the update call and for the per-channel color setters; most other calls
        /// count 1 as success instead.
        /// </summary>
        const int SUCCESS = 0;
        /// <summary>
        /// Status from update that CommitUpdates counts the same way as SUCCESS when it builds its
        /// result.
        /// </summary>
        static int DSP_UNSUPPORTED = 202;

        /// <summary>
        /// True once Load and Startup have both returned 1. It is set before Load runs and cleared
        /// on any failure along the way.
        /// </summary>
        public bool IsConnected { get; private set; }
        /// <summary>
        /// True only when License returned 1 on a display that is connected.
        /// </summary>
        public bool IsLicensed { get; private set; }
        /// <summary>
        /// Set when Load fails with the access-denied code, the one failure the constructor handles
        /// without reporting an error.
        /// </summary>
        public bool RequiresActivation { get; private set; }
        public int InstanceNumber { get; private set; }

        #region  Notify property changed
            public event PropertyChangedEventHandler PropertyChanged;
        #endregion


        #region Constructor and properties

        /// <summary>
        /// The device string and port chosen here depend on which flag is set, checked in this
        /// order: Socket, then COMM, then EXE, then a default. Exceptions are logged and rethrown,
        /// so a caller sees both the log entry and the exception.
        /// </summary>
        public CalDisplayCOM(IDisplayInitObject displayInit)
        {
            try
            {
                oDisplay = new CALMANV5Lib.Display();
                // A Create result other than 1 is reported, but construction carries on to Load.
                if (oDisplay.Create(displayInit.DisplayID) != 1)
                {
                    DllMessages.ReportError(this, LastError);
                }

                string sDevice = String.Empty;
                string sPort = String.Empty;
                InstanceNumber = displayInit.InstanceNumber;

                if (displayInit.Socket)
                {
                    sDevice = displayInit.IP;
                    IP = displayInit.IP;
                    // The grid suffix is added only when the uniformity grid is enabled in the
                    // setup and both setup dimensions are positive. The check reads the setup's
                    // GridX and GridY, while the string below uses the init object's GridX and
                    // GridY.
                    if (displayInit.DisplayInfo.Setup.EnableUniformityGrid && (displayInit.DisplayInfo.Setup.GridX > 0 && displayInit.DisplayInfo.Setup.GridY > 0))
                    {
                        // With SocketPort 5000 and a grid of 4 by 3, the device string is the IP
                        // followed by ":5000,(4, 3)". Without a grid it stays the bare IP.
                        sDevice = String.Format("{0}:{1},({2}, {3})", new object[] { displayInit.IP, displayInit.SocketPort, displayInit.GridX, displayInit.GridY });
                    }
                    // On the socket path the device string carries the address, so the port passed
                    // to Startup is 0.
                    sPort = "0";
                }
                else if (displayInit.COMM)
                {
                    sDevice = string.Empty;
                    int Port = displayInit.CommPort;
                    COMMPort = displayInit.CommPort.ToString();
                    // For addressable serial devices the group goes into the top byte and the ID
                    // into the next byte above the port number. With port 3, group 2 and ID 5 the
                    // value is 3 + 2·16777216 + 5·65536 = 33882115. A group of 128 or more pushes
                    // the sum past int.MaxValue.
                    if (displayInit.Addressable)
                    {
                        Port += displayInit.CommGroup << 24;
                        Port += displayInit.CommID << 16;
                    }
                    sPort = Port.ToString();
                }
                else if (displayInit.EXE)
                {
                    sDevice = string.Empty;
                    // On the EXE path the Dll value becomes sPort, which Startup later receives
                    // through Convert.ToInt32. A non-numeric value therefore throws a
                    // FormatException, which the catch logs and rethrows.
                    sPort = displayInit.Dll;
                }
                else // Add default Else statement
                {
                    sDevice = string.Empty;
                    sPort = "0";
                }
                // IsConnected is set optimistically before Load, and every failure branch below
                // sets it back to false.
                IsConnected = true;
                if (oDisplay.Load(sDevice) == 1)
                {
                    if (oDisplay.Startup(Convert.ToInt32(sPort)) == 1)
                    {
                        // The license step runs only after Load and Startup have both succeeded. A
                        // license failure is reported but leaves IsConnected true.
                        if (oDisplay.License("U3") == 1)
                        {
                            IsLicensed = true;
                        }
                        else
                        {
                            DllMessages.ReportError(this, LastError);
                            IsLicensed = false;
                        }

                    }
                    else
                    {
                        // Startup failures are reported with both the numeric code and the error
                        // text. The other branches pass only the code.
                        DllMessages.ReportError(this, LastError, LastErrorStr);
                        IsConnected = false;
                    }
                }
                else if (LastError == (int)DisplayMessageCodes.AccessDenied)
                {
                    IsConnected = false;
                    RequiresActivation = true;
                }
                else
                {
                    DllMessages.ReportError(this, LastError);
                    IsConnected = false;
                }
            }
            catch(Exception exp)
            {
                AppLogger.WriteExceptionMessage(exp);
                throw;
            }

        }

        public string Name
        {
            get
            {
                return oDisplay.Name;

            }
        }

        /// <summary>
        /// Booleans cross the COM boundary as 16-bit integers: Convert.ToInt16 gives 1 for true and
        /// 0 for false, and the getter counts only 1 as true.
        /// </summary>
        public bool CGT
        {
            get
            {
                return oDisplay.CGT == 1;
            }
            set
            {
                oDisplay.SetCGT(Convert.ToInt16(value));
            }
        }

        /// <summary>
        /// The getter is true only when Range is exactly 1. The setter writes 1 or 0.
        /// </summary>
        public bool IsVideoRange
        {
            get
            {
                return oDisplay.Range == 1;
            }
            set
            {
                oDisplay.SetRange(Convert.ToInt16(value));
            }
        }

        /// <summary>
        /// Read-only value reported by the device, separate from the CalibrationMode property
        /// below, which can also be set.
        /// </summary>
        public bool IsCalibrationModeDevice
        {
            get
            {
                return oDisplay.IsCalibrationMode == 1;
            }
        }

        public bool CalibrationMode
        {
            get
            {
                return oDisplay.CalibrationMode == 1;
            }
            set
            {
                oDisplay.SetCalibrationMode(Convert.ToInt16(value));
            }
        }

        /// <summary>
        /// Inverted: true whenever IsUpdate is anything other than 1, including 0 and any error
        /// value.
        /// </summary>
        public bool IsFastUpdate
        {
            get
            {
                return oDisplay.IsUpdate != 1;
            }
        }

        /// <summary>
        /// The getter and setter both use the COM LUT value. ResetMemoryToRefreshDDC calls the same
        /// setter with an explicit ID.
        /// </summary>
        public int MemoryID
        {
            get
            {
                return oDisplay.LUT;
            }
            set
            {
                oDisplay.SetLUT(value);
            }
        }

        /// <summary>
        /// Writes the given ID through SetLUT, just like the MemoryID setter. The COM result is
        /// ignored and nothing is reported.
        /// </summary>
        public void ResetMemoryToRefreshDDC(int memoryID)
        {
            oDisplay.SetLUT(memoryID);
        }

        public int StartUpMemoryID
        {
            get
            {
                return oDisplay.StartupPreset;
            }
            set
            {
                oDisplay.SetStartupPreset(value);
            }
        }

        public string GetActiveMemories
        {
            get
            {
                return oDisplay.Heads;
            }
        }

        public string Status1
        {
            get
            {
                return oDisplay.Version;
            }
        }

        public string IPAddress
        {
            get
            {
                return this.IP;
            }
        }

        public string CommPort
        {
            get
            {
                return this.COMMPort;
            }
        }

        /// <summary>
        /// Reads the COM object's current error code at the moment of the call, so it only
        /// describes the most recent COM call. The error paths in this class read it right after
        /// the failing call for that reason.
        /// </summary>
        public int LastError
        {
            get
            {
                return oDisplay.LastError;
            }
        }

        public string LastErrorStr
        {
            get
            {
                return oDisplay.LastErrorString;
            }
        }

        /// <summary>
        /// Parses the COM RGB string into Grayscale_ControlType and falls back to one_d when the
        /// string does not parse, so the getter never throws on an unknown value.
        /// </summary>
        public Grayscale_ControlType RGB
        {
            get
            {
                Grayscale_ControlType rgbParam = default(Grayscale_ControlType);
                if (AppUtility.EnumTryParse<Grayscale_ControlType>(oDisplay.RGB, out rgbParam))
                {
                    return rgbParam;
                }
                return Grayscale_ControlType.one_d;
            }
        }

        /// <summary>
        /// Same parse-and-fallback pattern as RGB, returning none when the COM Gamut string does
        /// not match a CMS_ControlPoints member.
        /// </summary>
        public CMS_ControlPoints Gamut
        {
            get
            {
                CMS_ControlPoints gamutParam = default(CMS_ControlPoints);
                if (AppUtility.EnumTryParse<CMS_ControlPoints>(oDisplay.Gamut, out gamutParam))
                {
                    return gamutParam;
                }
                return CMS_ControlPoints.none;
            }
        }

        public string Luminance
        {
            get
            {
                return oDisplay.Luminance;
            }
        }

        public string SerialNumber
        {
            get
            {
                return oDisplay.serialNumber;
            }
        }
        /// <summary>
        /// Licenses the client with the display's own serial number, read from the COM object at
        /// call time. On failure the error is reported asynchronously and false is returned.
        /// </summary>
        public bool LicenseClient()
        {
            string license = this.SerialNumber;
            if (oDisplay.LicenseClient(license) == 1)
            {
                return true;
            }
            else
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
                return false;
            }

        }

        #endregion

        #region Functions

        /// <summary>
        /// The methods in this region pass a path or trigger a reset and return true only when the
        /// COM call returns exactly 1. They report nothing on failure.
        /// </summary>
        public bool CVT_File(string path)
        {
            return (oDisplay.CVT_File(path) == 1);
        }

        public bool CGT_File(string path)
        {
            return (oDisplay.CGT_Lut(path) == 1);
        }

        public bool CGT_Post(string path)
        {
            return (oDisplay.CGT_Post(path) == 1);
        }

        public bool CGT_Matrix(string path)
        {
            return (oDisplay.CGT_Matrix(path) == 1);
        }

        public bool CGT_Lut(string path)
        {
            return (oDisplay.CGT_Lut(path) == 1);
        }

        public bool CGT_DV(string path)
        {
            return (oDisplay.CGT_DV(path) == 1);
        }


        public bool ResetAll()
        {
            return (oDisplay.ResetALL() == 1);
        }

        public bool Reset1DLUT()
        {
            return (oDisplay.Reset1DLUT() == 1);
        }

        public bool ResetPre1D()
        {
            return (oDisplay.ResetPre1D() == 1);
        }

        public bool WriteGammaToPQ(uint sdrGamma, double exponent, double maxY, double minY)
        {

            return oDisplay.WriteGammaToPQ(sdrGamma, exponent, maxY, minY) == 1;
        }

        /// <summary>
        /// hlgGamma defaults to NaN when the caller leaves it out, and that value is passed to the
        /// COM call unchanged.
        /// </summary>
        public bool WriteGammaToHDR(uint sdrGamma, double exponent, double maxY, double minY, uint hdrGammaType, double hlgGamma = double.NaN)
        {

            return oDisplay.WriteGammaToHDR(sdrGamma, exponent, maxY, minY, hdrGammaType, hlgGamma) == 1;

        }

        public bool SetColorSpaceAdjustmentPointControl(int adjustmentPoint)
        {
            return (oDisplay.SetColorSpaceAdjustmentPointControl(adjustmentPoint) == 1);
        }

        /// <summary>
        /// fmVersion is filled by the COM call whatever the status. Callers should use it only when
        /// the method returns true.
        /// </summary>
        public bool GetFirmware(out string fmVersion)
        {
            return (oDisplay.GetFirmwareVersion(out fmVersion) == 1);
        }

        public bool Reset3DLUT()
        {
            return (oDisplay.Reset3DLUT() == 1);
        }

        public bool ResetCMS()
        {
            return (oDisplay.ResetCMS() == 1);
        }

        public bool ResetDDC()
        {
            return (oDisplay.ResetDDC() == 1);
        }

        public bool ResetICC()
        {
            return (oDisplay.ResetICC() == 1);
        }

        public bool ResetWall()
        {
            return (oDisplay.ResetWall() == 1);
        }
        
        /// <summary>
        /// The bool is sent as 1 or 0, and the COM result is ignored.
        /// </summary>
        public void SetLogo(bool bSet)
        {
            oDisplay.SetLogo(Convert.ToInt16(bSet));
        }

        /// <summary>
        /// The result is true only when update returns a status that is neither SUCCESS nor
        /// DSP_UNSUPPORTED.
        /// </summary>
        public bool CommitUpdates()
        {
            var status = oDisplay.update();
            return (status != SUCCESS) && (status != DSP_UNSUPPORTED);
        }

        public bool WriteToPersistentStorage()
        {
            return (oDisplay.WritePersistent() == 1);
        }

        #endregion

        #region Grayscale Control

        /// <summary>
        /// A failed write is reported asynchronously but does not throw. Callers cannot tell from
        /// the setter alone whether the mask was applied.
        /// </summary>
        public string GrayscaleBitmask
        {
            get
            {
                return oDisplay.Bitmask;
            }
            set
            {
                if (oDisplay.SetBitmask(value) != 1)
                {
                    DllMessages.ReportErrorAsync(this, LastError);
                }
            }
        }

        /// <summary>
        /// Splits the COM data-point string on commas without trimming, so "0,128, 255" gives "0",
        /// "128" and " 255". An empty string gives one empty element.
        /// </summary>
        public string[] ActiveDataPoints
        {
            get
            {
                return oDisplay.dataPoints.Split(new char[] { ',' });
            }
        }

        /// <summary>
        /// Reports an error when SetChannels returns anything other than 1. Nothing is returned to
        /// the caller.
        /// </summary>
        public void SetChannels(int pointCount)
        {
            if (oDisplay.SetChannels(pointCount) != 1)
            {
                DllMessages.ReportErrorAsync(this, LastError);
            }
        }

        public double GetRed(int bitLevel)
        {
            return oDisplay.get_red(bitLevel);
        }

        public double GetGreen(int bitLevel)
        {
            return oDisplay.get_green(bitLevel);
        }

        public double GetBlue(int bitLevel)
        {
            return oDisplay.get_blue(bitLevel);
        }

        public double GetGamma(int bitLevel)
        {
            return oDisplay.get_Gamma(bitLevel);
        }

        /// <summary>
        /// Only a return of exactly -1 is reported as an error. Any other value, including 0,
        /// passes silently. The same rule holds for SetGreen, SetBlue, SetGamma and SetRGB.
        /// </summary>
        public void SetRed(int bitLevel, double value, bool doNow)
        {
            if (oDisplay.SetRedUpdate(bitLevel, value, Convert.ToInt16(doNow)) == -1)
            {
                DllMessages.ReportErrorAsync(this, LastError);
            }
        }

        public void SetGreen(int bitLevel, double value, bool doNow)
        {
            if (oDisplay.SetGreenUpdate(bitLevel, value, Convert.ToInt16(doNow)) == -1)
            {
                DllMessages.ReportErrorAsync(this, LastError);
            }
        }

        public void SetBlue(int bitLevel, double value, bool doNow)
        {
            if (oDisplay.SetBlueUpdate(bitLevel, value, Convert.ToInt16(doNow)) == -1)
            {
                DllMessages.ReportErrorAsync(this, LastError);
            }
        }

        public void SetGamma(int bitLevel, double value, bool doNow)
        {
            if (oDisplay.SetGammaUpdate(bitLevel, value, Convert.ToInt16(doNow)) == -1)
            {
                DllMessages.ReportErrorAsync(this, LastError);
            }
        }

        /// <summary>
        /// Writes all three channels for one bit level in a single COM call instead of three
        /// separate ones. doNow is sent as 1 or 0.
        /// </summary>
        public void SetRGB(int bitLevel, double redValue, double greenValue, double blueValue, bool doNow)
        {
            if (oDisplay.SetRGBUpdate(bitLevel, redValue, greenValue, blueValue, Convert.ToInt16(doNow)) == -1)
            {
                DllMessages.ReportErrorAsync(this, LastError);
            }
        }

        #endregion

        #region 3D LUT Control

        /// <summary>
        /// Comma split with the same rules as ActiveDataPoints: entries are not trimmed and an
        /// empty string gives one empty element.
        /// </summary>
        public string[] ActiveCubeDataPoints
        {
            get
            {
                return oDisplay.CubeDatapoints.Split(new char[] { ',' });

            }
        }

        /// <summary>
        /// The COM call and its error report both run inside the AppUtility.BackgroundVoid
        /// delegate. The method itself returns nothing.
        /// </summary>
        public void SetLUTThreeD(int cubeIndex)
        {
            AppUtility.BackgroundVoid(() =>
            {
                if (oDisplay.SetLUTThreeD(cubeIndex) != 1)
                {
                    DllMessages.ReportErrorAsync(this, LastError);
                }
            });

        }

        public void SetThreeDPoints(string datapointMask)
        {
            if (oDisplay.SetThreeDPoints(datapointMask) != 1)
            {
                DllMessages.ReportErrorAsync(this, LastError);
            }
        }

        public void SetThreeDBitDepth(int bitDepth)
        {
            if (oDisplay.SetThreeDBitDepth(bitDepth) != 1)
            {
                DllMessages.ReportErrorAsync(this, LastError);
            }
        }



        public double GetThreeDLutPointRed(UInt16 redIndex, UInt16 greenIndex, UInt16 blueIndex)
        {
            return oDisplay.get_ThreeDLutPointRed(redIndex, greenIndex, blueIndex);
        }

        public double GetThreeDLutPointGreen(UInt16 redIndex, UInt16 greenIndex, UInt16 blueIndex)
        {
            return oDisplay.get_ThreeDLutPointGreen(redIndex, greenIndex, blueIndex);
        }

        public double GetThreeDLutPointBlue(UInt16 redIndex, UInt16 greenIndex, UInt16 blueIndex)
        {
            return oDisplay.get_ThreeDLutPointBlue(redIndex, greenIndex, blueIndex);
        }


        /// <summary>
        /// Reports a failure asynchronously and also returns it, so callers can stop a
        /// point-by-point loop at the first failure.
        /// </summary>
        public bool SetThreeDLutPoint(UInt16 redIndex, UInt16 greenIndex, UInt16 blueIndex,
            double redValue, double greenValue, double blueValue)
        {
            int status = oDisplay.SetThreeDLutPoint(redIndex, greenIndex, blueIndex,
                redValue, greenValue, blueValue);
            if (status != 1)
            {
                DllMessages.ReportErrorAsync(this, LastError);
            }
            return (status == 1);
        }

        public bool SaveConfig(string path)
        {
            return (oDisplay.SaveConfig(path) == 1);


        }

        public bool RestoreConfig(string path)
        {
            return (oDisplay.RestoreConfig(path) == 1);

        }


        /// <summary>
        /// The COM write runs inside a BackgroundVoid delegate that writes the captured locals
        /// result and crashed. An exception there is logged and recorded in crashed instead of
        /// propagating.
        /// </summary>
        public bool WriteThreeDLut()
        {
            // Starts as true, so unless the delegate reaches the line after the COM call, the
            // check below counts the write as failed.
            bool crashed = true;
            int result = 0;
            AppUtility.BackgroundVoid(() =>
            {
                try
                {
                    result = oDisplay.WriteThreeDLut();
                    crashed = false;
                }
                catch (Exception exp)
                {
                    AppLogger.WriteExceptionMessage(exp);
                    crashed = true;
                }
            });
            // The error is reported when the status is not 1 or an exception was caught. The
            // return value itself looks only at result.
            if ((result != 1) || crashed)
            {
                DllMessages.ReportErrorAsync(this, LastError);
            }
            return (result == 1);


        }

        /// <summary>
        /// On failure the error is reported asynchronously and false is returned. SaveOneDLut and
        /// LoadDolbyVision below follow the same pattern.
        /// </summary>
        public bool SaveThreeDLut(string path, string fileName, int format)
        {
            int status = oDisplay.SaveThreeDLut(path, fileName, format);
            if (status != 1)
            {
                DllMessages.ReportErrorAsync(this, LastError);
            }
            return (status == 1);


        }

        public bool SaveOneDLut(string path, string fileName, int format)
        {
            int status = oDisplay.SaveOneDLut(path, fileName, format);
            if (status != 1)
            {
                DllMessages.ReportErrorAsync(this, LastError);
            }
            return (status == 1);
        }

        public bool LoadDolbyVision(string path)
        {
             int status = oDisplay.LoadDolbyVision(path);
            if (status != 1)
            {
                DllMessages.ReportErrorAsync(this, LastError);
            }
            return status == 1;
        }

        /// <summary>
        /// Same delegate pattern as WriteThreeDLut, but crashed starts false. The return value
        /// requires both a status of 1 and no caught exception.
        /// </summary>
        public bool LoadThreeDLut(string directoryName, string fileName, int format)
        {
            int result = 0;
            bool crashed = false;
            AppUtility.BackgroundVoid(() =>
            {
                try
                {
                    result = oDisplay.LoadThreeDLut(directoryName, fileName, format);
                    crashed = false;
                }
                catch (Exception exp)
                {
                    AppLogger.WriteExceptionMessage(exp);
                    crashed = true;
                }

            });
            if ((result != 1) || crashed)
            {
                DllMessages.ReportErrorAsync(this, LastError);
            }
            return (result == 1) && !crashed;
        }

        /// <summary>
        /// The load and the persistent write both run in one delegate, so a single exception at
        /// either step is logged and marks the whole operation as failed.
        /// </summary>
        public bool LoadOneDLut(string directoryName, string fileName, int format)
        {
            int result = 0;
            bool crashed = false;
            AppUtility.BackgroundVoid(() =>
            {
                try
                {
                    result = oDisplay.LoadOneDLut(directoryName, fileName, format);
                    // The 1D table is written to persistent storage only when the load returned 1.
                    // The result of that write then replaces the load result that the checks below
                    // use.
                    if (result == 1)
                    {
                        result = oDisplay.WritePersistent();
                    }
                    crashed = false;

                }
                catch (Exception exp)
                {
                    AppLogger.WriteExceptionMessage(exp);
                    crashed = true;
                }
            });
            // Because result is replaced by the WritePersistent status on a successful load, this
            // check covers both steps. A failed load skips the write and reports the load's
            // status.
            if ((result != 1) || crashed)
            {
                DllMessages.ReportErrorAsync(this, LastError);
            }
            return (result == 1) && !crashed;
        }
        #endregion

        #region AppFunctions

        /// <summary>
        /// The flag is passed as 1 or 0. The method returns true whatever the COM call does.
        /// </summary>
        public bool SetEnableIdentityGrayscale3DL(bool Enable)
        {
            int enableID = 0;
            if (Enable)
                enableID = 1;
            oDisplay.SetEnableIdentityGrayscale3DL(enableID);
            return true;
        }

        /// <summary>
        /// All eleven values are passed straight through in this order: formula, gamma, then the
        /// x,y pairs for red, green, blue and white, then white Y. The result is true only on a
        /// return of 1.
        /// </summary>
        public bool UnityGrayscale(int gamma_formula, double gamma, double Rx, double Ry,
            double Gx, double Gy, double Bx, double By, double Wx, double Wy, double WY)
        {
            return (oDisplay.UnityGrayscale(gamma_formula, gamma, Rx, Ry, Gx, Gy, Bx, By, Wx, Wy,
                WY) == 1);
        }

        /// <summary>
        /// Queries capabilities with an empty key string and returns the COM string unchanged.
        /// </summary>
        public string Capability()
        {
            return oDisplay.Capability(String.Empty);
        }

        /// <summary>
        /// These getters pass the control key straight to the COM object and return its value
        /// without checking LastError, so callers cannot tell a failed lookup from a real value.
        /// </summary>
        public double GetNativeMinimum(string key)
        {
            return oDisplay.get_NativeMinimum(key);
        }

        public double GetNativeMaximum(string key)
        {
            return oDisplay.get_NativeMaximum(key);
        }

        public double GetNativeIncrement(string key)
        {
            return oDisplay.get_NativeIncrement(key);
        }

        public double GetNativeDefault(string key)
        {
            return oDisplay.get_NativeDefault(key);
        }

        public double GetControlValue(string key)
        {
            return oDisplay.get_Control(key);
        }

        public string GetControlList(string key)
        {
            return oDisplay.get_ControlList(key);
        }

        public string GetControlString(string key)
        {
            return oDisplay.get_String(key);
        }

        /// <summary>
        /// The value and the update flag (as 1 or 0) go to the COM object together. A status other
        /// than 1 is reported asynchronously and returned as false.
        /// </summary>
        public bool SetControl(string key, double value, bool update)
        {

            var status = oDisplay.SetControl(key, value, Convert.ToInt16(update));
            if (status != 1)
            {
                DllMessages.ReportErrorAsync(this, LastError);
            }
            return (status == 1);


        }
        public bool SetControlString(string key, string value, bool update)
        {
            var status = oDisplay.SetString(key, value, Convert.ToInt16(update));
            if (status != 1)
            {
                DllMessages.ReportErrorAsync(this, LastError);
            }
            return (status == 1);


        }

        /// <summary>
        /// Each byte becomes one char with the same numeric value, 0 to 255, so the string has
        /// exactly one char per byte. For example, bytes 0x41 and 0xFF become "A" followed by
        /// U+00FF. iccBytes must not be null, or the loop throws.
        /// </summary>
        public void SetICCBuffer(byte[] iccBytes, int ver)
        {
            var iccBytesChar = new List<char>();
            foreach (var val in iccBytes)
            {
                iccBytesChar.Add((char)val);
            }
            string sICCBytes = new string(iccBytesChar.ToArray());
            oDisplay.SetICCBuffer(sICCBytes, ver);
        }

        /// <summary>
        /// Passes the measurement string with a fixed second argument of 1. SetGamutMeasurements
        /// does the same, and neither checks the COM result.
        /// </summary>
        public void SetGrayscaleMeasurements(string data)
        {
            oDisplay.SetGrayscale(data, 1);
        }

        public void SetGamutMeasurements(string data)
        {
            oDisplay.SetGamut(data, 1);
        }
        #endregion


        #region Arrays

        public string GetArrayDimensions()
        {
            return oDisplay.ArrayDimension;
        }

        /// <summary>
        /// Splits the COM order string on commas and keeps only entries that double.TryParse
        /// accepts in the current culture. For example, "1,2,x,4" gives [1, 2, 4]. A null string
        /// gives an empty array instead of throwing.
        /// </summary>
        public double[] GetArrayOrder()
        {
            string[] sOrder = oDisplay.ArrayOrder?.Split(new char[] { ',' });
            var dOrder = new List<double>();
            if (sOrder != null)
            {
                foreach (var orderPoint in sOrder)
                {
                    double orderVal;
                    if (double.TryParse(orderPoint, out orderVal))
                    {
                        dOrder.Add(orderVal);
                    }
                }
            }
            return dOrder.ToArray();
        }

        #endregion

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe on another thread between the
        /// null check and the call cannot leave a null delegate to invoke.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }




        /// <summary>
        /// The COM object is shut down, unloaded and destroyed in that order, then its
        /// runtime-callable wrapper is released and the field set to null. Any exception during
        /// these steps is swallowed, and disposedValue is set even when the release throws.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {


                try
                {
                    if (this.oDisplay != null)
                    {
                        oDisplay.Shutdown();
                        oDisplay.Unload();
                        oDisplay.Destroy();
                        Marshal.FinalReleaseComObject(this.oDisplay);
                        this.oDisplay = null;
                    }

                }
                catch { }


            }
                disposedValue = true;

        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            // Stops the finalizer from running after an explicit Dispose has already released the
            // COM object.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Passes the path to CGT_PreMatrixPost and returns true only on a return of 1. CGT_ICC
        /// below works the same way.
        /// </summary>
        public bool CGT_PreMatrixPost(string path)
        {
            return (oDisplay.CGT_PreMatrixPost(path) == 1);
        }

        public bool CGT_ICC(string path)
        {
            return (oDisplay.CGT_ICC(path) == 1);
        }

        /// <summary>
        /// Runs Dispose(false) as a fallback when Dispose was never called. Since Dispose(bool)
        /// does not branch on its argument, this path also shuts down and releases the COM object.
        /// </summary>
        ~CalDisplayCOM()
        {
            Dispose(false);
        }

        #region Individual channel luminance

        /// <summary>
        /// Unlike the grayscale setters, these luminance setters count 0 (SUCCESS) as success, and
        /// any other status is reported with the COM error code. updateNow is sent as 1 or 0.
        /// </summary>
        public bool SetRedLuminance(double value, bool updateNow)
        {
            bool status = (oDisplay.SetRedLuminanceUpdate(value, Convert.ToInt16(updateNow)) == SUCCESS);
            if (!status)
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
            }
            return status;
        }

        public bool SetGreenLuminance(double value, bool updateNow)
        {
            bool status = (oDisplay.SetGreenLuminanceUpdate(value, Convert.ToInt16(updateNow)) == SUCCESS);
            if (!status)
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
            }
            return status;
        }

        public bool SetBlueLuminance(double value, bool updateNow)
        {
            bool status = (oDisplay.SetBlueLuminanceUpdate(value, Convert.ToInt16(updateNow)) == SUCCESS);
            if (!status)
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
            }
            return status;
        }

        public bool SetCyanLuminance(double value, bool updateNow)
        {
            bool status = (oDisplay.SetCyanLuminanceUpdate(value, Convert.ToInt16(updateNow)) == SUCCESS);
            if (!status)
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
            }
            return status;
        }

        public bool SetMagentaLuminance(double value, bool updateNow)
        {
            bool status = (oDisplay.SetMagentaLuminanceUpdate(value, Convert.ToInt16(updateNow)) == SUCCESS);
            if (!status)
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
            }
            return status;
        }

        public bool SetYellowLuminance(double value, bool updateNow)
        {
            bool status = (oDisplay.SetYellowLuminanceUpdate(value, Convert.ToInt16(updateNow)) == SUCCESS);
            if (!status)
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
            }
            return status;
        }

        public bool SetWhiteLuminance(double value, bool updateNow)
        {
            bool status = (oDisplay.SetWhiteLuminanceUpdate(value, Convert.ToInt16(updateNow)) == SUCCESS);
            if (!status)
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
            }
            return status;
        }

        /// <summary>
        /// Each getter reads the COM property directly every time it is called, with no caching, so
        /// the value reflects the device state at that moment.
        /// </summary>
        public double RedLuminance { get { return this.oDisplay.RedLuminance; } }
        public double GreenLuminance { get { return this.oDisplay.GreenLuminance; } }
        public double BlueLuminance { get { return this.oDisplay.BlueLuminance; } }
        public double CyanLuminance { get { return this.oDisplay.CyanLuminance; } }
        public double MagentaLuminance { get { return this.oDisplay.MagentaLuminance; } }
        public double YellowLuminance { get { return this.oDisplay.YellowLuminance; } }
        public double WhiteLuminance { get { return this.oDisplay.WhiteLuminance; } }

        #endregion

        #region Individual channel hue

        /// <summary>
        /// The hue setters follow the same rule as the luminance setters: a status of 0 means
        /// success, and anything else is reported and returned as false.
        /// </summary>
        public bool SetRedHue(double value, bool updateNow)
        {
            bool status = (oDisplay.SetRedHue(value, Convert.ToInt16(updateNow)) == SUCCESS);
            if (!status)
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
            }
            return status;
        }

        public bool SetGreenHue(double value, bool updateNow)
        {
            bool status = (oDisplay.SetGreenHue(value, Convert.ToInt16(updateNow)) == SUCCESS);
            if (!status)
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
            }
            return status;
        }

        public bool SetBlueHue(double value, bool updateNow)
        {
            bool status = (oDisplay.SetBlueHue(value, Convert.ToInt16(updateNow)) == SUCCESS);
            if (!status)
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
            }
            return status;
        }

        public bool SetCyanHue(double value, bool updateNow)
        {
            bool status = (oDisplay.SetCyanHue(value, Convert.ToInt16(updateNow)) == SUCCESS);
            if (!status)
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
            }
            return status;
        }

        public bool SetMagentaHue(double value, bool updateNow)
        {
            bool status = (oDisplay.SetMagentaHue(value, Convert.ToInt16(updateNow)) == SUCCESS);
            if (!status)
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
            }
            return status;
        }

        public bool SetYellowHue(double value, bool updateNow)
        {
            bool status = (oDisplay.SetYellowHue(value, Convert.ToInt16(updateNow)) == SUCCESS);
            if (!status)
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
            }
            return status;
        }

        public bool SetWhiteHue(double value, bool updateNow)
        {
            bool status = (oDisplay.SetWhiteHue(value, Convert.ToInt16(updateNow)) == SUCCESS);
            if (!status)
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
            }
            return status;
        }
        /// <summary>
        /// Read-only hue values forwarded from the COM object on each read, one per primary,
        /// secondary and white.
        /// </summary>
        public double RedHue { get { return this.oDisplay.RedHue; } }
        public double GreenHue { get { return this.oDisplay.GreenHue; } }
        public double BlueHue { get { return this.oDisplay.BlueHue; } }
        public double CyanHue { get { return this.oDisplay.CyanHue; } }
        public double MagentaHue { get { return this.oDisplay.MagentaHue; } }
        public double YellowHue { get { return this.oDisplay.YellowHue; } }
        public double WhiteHue { get { return this.oDisplay.WhiteHue; } }
        #endregion

        #region Individual channel saturation

        /// <summary>
        /// The saturation setters also count 0 as success, report any other status asynchronously
        /// and send updateNow as 1 or 0.
        /// </summary>
        public bool SetRedSaturation(double value, bool updateNow)
        {
            bool status = (oDisplay.SetRedSaturation(value, Convert.ToInt16(updateNow)) == SUCCESS);
            if (!status)
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
            }
            return status;
        }

        public bool SetGreenSaturation(double value, bool updateNow)
        {
            bool status = (oDisplay.SetGreenSaturation(value, Convert.ToInt16(updateNow)) == SUCCESS);
            if (!status)
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
            }
            return status;
        }

        public bool SetBlueSaturation(double value, bool updateNow)
        {
            bool status = (oDisplay.SetBlueSaturation(value, Convert.ToInt16(updateNow)) == SUCCESS);
            if (!status)
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
            }
            return status;
        }

        public bool SetCyanSaturation(double value, bool updateNow)
        {
            bool status = (oDisplay.SetCyanSaturation(value, Convert.ToInt16(updateNow)) == SUCCESS);
            if (!status)
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
            }
            return status;
        }

        public bool SetMagentaSaturation(double value, bool updateNow)
        {
            bool status = (oDisplay.SetMagentaSaturation(value, Convert.ToInt16(updateNow)) == SUCCESS);
            if (!status)
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
            }
            return status;
        }

        public bool SetYellowSaturation(double value, bool updateNow)
        {
            bool status = (oDisplay.SetYellowSaturation(value, Convert.ToInt16(updateNow)) == SUCCESS);
            if (!status)
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
            }
            return status;
        }

        public bool SetWhiteSaturation(double value, bool updateNow)
        {
            bool status = (oDisplay.SetWhiteSaturation(value, Convert.ToInt16(updateNow)) == SUCCESS);
            if (!status)
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
            }
            return status;
        }
        /// <summary>
        /// Saturation values read directly from the COM object on each access, with no error check.
        /// </summary>
        public double RedSaturation { get { return this.oDisplay.RedSaturation; } }
        public double GreenSaturation { get { return this.oDisplay.GreenSaturation; } }
        public double BlueSaturation { get { return this.oDisplay.BlueSaturation; } }
        public double CyanSaturation { get { return this.oDisplay.CyanSaturation; } }
        public double MagentaSaturation { get { return this.oDisplay.MagentaSaturation; } }
        public double YellowSaturation { get { return this.oDisplay.YellowSaturation; } }
        public double WhiteSaturation { get { return this.oDisplay.WhiteSaturation; } }
        #endregion

        #region Individual channels RGB values 

        /// <summary>
        /// Each channel exposes three components, named by the channel first and the component
        /// second. For example, CyanRed is the red part of the cyan point.
        /// </summary>
        public double RedRed { get { return this.oDisplay.RedRed; } }
        public double RedGreen { get { return this.oDisplay.RedGreen; } }
        public double RedBlue { get { return this.oDisplay.RedBlue; } }

        public double GreenRed { get { return this.oDisplay.GreenRed; } }
        public double GreenGreen { get { return this.oDisplay.GreenGreen; } }
        public double GreenBlue { get { return this.oDisplay.GreenBlue; } }

        public double BlueRed { get { return this.oDisplay.BlueRed; } }
        public double BlueGreen { get { return this.oDisplay.BlueGreen; } }
        public double BlueBlue { get { return this.oDisplay.BlueBlue; } }

        public double CyanRed { get { return this.oDisplay.CyanRed; } }
        public double CyanGreen { get { return this.oDisplay.CyanGreen; } }
        public double CyanBlue { get { return this.oDisplay.CyanBlue; } }

        public double MagentaRed { get { return this.oDisplay.MagentaRed; } }
        public double MagentaGreen { get { return this.oDisplay.MagentaGreen; } }
        public double MagentaBlue { get { return this.oDisplay.MagentaBlue; } }

        public double YellowRed { get { return this.oDisplay.YellowRed; } }
        public double YellowGreen { get { return this.oDisplay.YellowGreen; } }
        public double YellowBlue { get { return this.oDisplay.YellowBlue; } }

        public double WhiteRed { get { return this.oDisplay.WhiteRed; } }
        public double WhiteGreen { get { return this.oDisplay.WhiteGreen; } }
        public double WhiteBlue { get { return this.oDisplay.WhiteBlue; } }


        /// <summary>
        /// Sets all three components of one channel in one call. Like the other per-channel
        /// setters, 0 means success and any other status is reported.
        /// </summary>
        public bool SetRedRGB(double red, double green, double blue, bool updateNow)
        {
            bool status = (oDisplay.SetRedRGB(red, green,blue,Convert.ToInt16(updateNow)) == SUCCESS);
            if (!status)
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
            }
            return status;
        }

        public bool SetGreenRGB(double red, double green, double blue, bool updateNow)
        {
            bool status = (oDisplay.SetGreenRGB(red, green, blue, Convert.ToInt16(updateNow)) == SUCCESS);
            if (!status)
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
            }
            return status;
        }

        public bool SetBlueRGB(double red, double green, double blue, bool updateNow)
        {
            bool status = (oDisplay.SetBlueRGB(red, green, blue, Convert.ToInt16(updateNow)) == SUCCESS);
            if (!status)
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
            }
            return status;
        }

        public bool SetCyanRGB(double red, double green, double blue, bool updateNow)
        {
            bool status = (oDisplay.SetCyanRGB(red, green, blue, Convert.ToInt16(updateNow)) == SUCCESS);
            if (!status)
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
            }
            return status;
        }

        public bool SetMagentaRGB(double red, double green, double blue, bool updateNow)
        {
            bool status = (oDisplay.SetMagentaRGB(red, green, blue, Convert.ToInt16(updateNow)) == SUCCESS);
            if (!status)
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
            }
            return status;
        }

        public bool SetYellowRGB(double red, double green, double blue, bool updateNow)
        {
            bool status = (oDisplay.SetYellowRGB(red, green, blue, Convert.ToInt16(updateNow)) == SUCCESS);
            if (!status)
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
            }
            return status;
        }

        public bool SetWhiteRGB(double red, double green, double blue, bool updateNow)
        {
            bool status = (oDisplay.SetWhiteRGB(red, green, blue, Convert.ToInt16(updateNow)) == SUCCESS);
            if (!status)
            {
                DllMessages.ReportErrorAsync(this, oDisplay.LastError);
            }
            return status;
        }


        #endregion

    }
}
