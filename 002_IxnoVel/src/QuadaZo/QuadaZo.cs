namespace QuadaZo
{
    using CalAppPlatform;
    using System;
    using System.Linq;
    using ClientPlatform;
    using System.Reflection;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using IxnoVel;

    public delegate bool DecryptToCallback(string sourcePath, string targetPath);
    public delegate bool WriteLoggingCall(StringBuilder message, LoggingLevels loggingLevel);

    public static class CalDLL
    {
        /// <summary>
        /// Cdecl must match the native export; a mismatched convention corrupts the stack instead
        /// of failing cleanly.
        /// </summary>
        [DllImport(PlatformSpecific.CalMAN_DLL_Name,
            CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi,
            EntryPoint = "CM_SDK_GetError")]
        extern private static DLL_Errors CM_SDK_GetError();

        public static DLL_Errors GetError()
        {
            // Starts as ERR_UNAVAILABLE so any failure to reach the native library still yields a
            // defined code rather than ERR_NONE.
            var msg = DLL_Errors.ERR_UNAVAILABLE;
            try
            {
                msg = CM_SDK_GetError();
            }
            catch (Exception ex)
            {
                AppLogger.WriteExceptionMessage(ex);
                // Reset in case the call threw after the assignment began, keeping the result on
                // the unavailable code.
                msg = DLL_Errors.ERR_UNAVAILABLE;
            }
            return msg;
        }
    }

    class PlatformSpecific
    {
        public const string CalMAN_DLL_Name = "CalMANv6.dll";
    }



    /// <summary>
    /// Carries the native error number alongside the message; SDK_ErrorID stays 0 when built from a
    /// message alone.
    /// </summary>
    public class SDK_Exception : Exception
    {
        public int SDK_ErrorID { get; set; }
        public SDK_Exception(int sdkErrorID)
        {
            this.SDK_ErrorID = sdkErrorID;
        }

        public SDK_Exception(string message) : base(message)
        {
        }

        public SDK_Exception(string message, int sdkErrorID) : base(message)
        {
            this.SDK_ErrorID = sdkErrorID;
        }

    }

    public enum CallResponse
    {
        /// <summary>
        /// Callers compare against these two values only; SUCCESS is 0 and failure is negative.
        /// </summary>
        FAILURE = -1,
        SUCCESS = 0
    }

    /// <summary>
    /// CalDLL Error codes as defined in CalDLL ApiErrors.h file
    /// </summary>
    public enum DLL_Errors
    {
        ERR_UNAVAILABLE = -1,  // An error exists but no message is available
        ERR_NONE        = 0,   // No error exists
        ERR_TYPE        = 1,   // Incorrect meter type
        ERR_DLL         = 2,   // MSVCRT.DLL wrong version
        ERR_WRONG       = 3,   // Function is only used with specific modes
        ERR_PROC        = 4,   // QueryPerformance not supported or not expected value
        ERR_METER       = 5,   // Meter needs closing or opening
        ERR_READ        = 6,   // Error during meter read operation
        ERR_MODE        = 7,   // Meter is not configured correctly
        ERR_DARK        = 8,   // Dark read has not been taken or no valid for current port
        ERR_SOURCE      = 9,   // Source is not available on current port
        ERR_SET         = 10,  // Error setting a selected option
        ERR_COMM        = 11,  // Failed to communicate with selected port
        ERR_DISPLAY     = 12,  // Display setup may be incorrect or not a defined format
        ERR_LICENSE     = 13,  // Selected mode is not supported by the meter license
        ERR_XML         = 14,  // Error reading from XML
        ERR_MISSING     = 15,  // Error during or required request sent to CalMAN
        ERR_OLDDLL      = 16,  // Error communicating with OldDLL
        ERR_NODARK      = 17,  // Ambient dark read is needed
        ERR_NOCRT       = 18,  // CRT dark read is needed
        ERR_IO          = 19,  // USB read error
        ERR_OBJECT      = 20,  // Meter found in USB port but will not initialize
        ERR_TABLE       = 21,  // CMC table issue for CA-210
        ERR_TIMEOUT     = 22,  // Timeout opening serial port
        ERR_MAX         = 23,  // Signal is over Max level for meter
        ERR_BATTERY     = 24,  // Battery is not strong enough flash mode
        ERR_HOLD        = 25,  // Critical action taken while on hold
        ERR_LICENSE_METER = 26,
        ERR_LICENSE_SOURCE = 27,
        ERR_S3UTILITY   = 28,  // iDD Firmware Upgrade error
        ERR_USB         = 29,  // Native USB control transfer failure
        ERR_CR          = 30,  // Native Command reply fail
        ERR_LENS        = 31,  // Native Xcolor 3 lens missing
        ERR_EXPIRED     = 32,  // Native All in one license has expired
        ERR_DLL_CS200   = 33,  // Cs200 error
        ERR_POINTER     = 34,
        ERR_DIFFUSER    = 35,
        ERR_NODIFFUSER  = 36,
        ERR_VP_FIRMWARE = 37,  // VSS
        ERR_POWERCYCLE  = 38,  // CA-310 decode gone wrong
        ERR_SET_SENCORE = 39,
        ERR_BATTERY_LOW = 40,
        ERR_FILE_ACCESS = 41,
        ERR_NOT_USED_X  = 42,  // Not used
        ERR_LICENSE_DISPLAY = 43,  // The meter does not support the selected display mode.
        ERR_UIRT        = 44,
        /// <summary>
        /// These two codes report a stop requested through the API, so they should not be treated
        /// as failures.
        /// </summary>
        ERR_READ_STOPPED = 45,  // Read was stopped through API, not an error.
        ERR_PATTERN_STOPPED = 46,  // Generate pattern was stopped through API, not an error.
        ERR_DLL_CA210 = 47,  // CA-210 error output from its API code.
        ERR_SENCORE_ATSC = 48,  // Sencore error output from its API code.
        ERR_TABLE_SENCORE = 49,  // Sencore error output from its API code.
        ERR_TABLE_CALMAN  = 50,
        ERR_CMS_DARK = 51,
        ERR_CMS_POSITION = 52,
        ERR_INSTANCE = 53,  // Another instance of CalWin is currently running.
        ERR_FIRMWARE = 54,
        ERR_SOCKET = 55,
        ERR_TABLE_EX = 56,
        ERR_MODEL = 57,
        ERR_PASSWORD = 58,  // Invalid Representational Password to access data
        ERR_CONNECTION = 59,  // Unable to reach server to validate connection
        ERR_TABLE_INSTALL = 60,
        ERR_REMOTE_MODE = 61,
        ERR_SET_FRAME = 62,
        ERR_CRT = 63,
        ERR_CRT_LOW = 64,
        ERR_LICENSE_CLIENT = 65,  // Failed license refresh from Client platform
        ERR_SYNC = 66,
        ERR_INUSE = 67,
        ERR_POWER = 68,
        ERR_LOCKED = 69,
        ERR_ADMIN = 70,
        ERR_FILE = 71,
        ERR_LUT_SIZE = 72,
        ERR_LUT_POINTS = 73,
        ERR_LUT_DATA = 74,
        ERR_LUT_HEADER = 75,
        ERR_LUT = 76,
        ERR_AUTO_SERIAL = 77,
        ERR_LOADER = 78,

        /// <summary>
        /// Codes of 1000 and above are warnings: the function completed, unlike the ERR_ codes
        /// below 1000.
        /// </summary>
        WRN_NONE = 1000,  // Function completed successfully but a warning message is available
        WRN_CRT = 1001,
        WRN_LOW = 1002,
        WRN_MAX = 1003,
        WRN_NODARK = 1004,
        WRN_RANGE = 1005,
        WRN_NITS = 1006,
        WRN_LUX = 1007,
        WRN_METER = 1008,
        WRN_SOURCE = 1009,
        WRN_BATTERY = 1010,
        WRN_SYNC = 1011,
        WRN_ADAPTIVE = 1012,
        WRN_POINTER = 1013,
        WRN_RESYNC = 1014
    }

    public class WinNative_Bootstrapper : PlatformBootstrapper
    {
        private static ClientPlatform.ClientBootstrapper _ClientBootstrapper;
        internal static FullLogger NativeLogger;

        /// <summary>
        /// The lambda passed to the base stores the client bootstrapper in a static field, so the
        /// last constructed instance wins for every caller of GetFactorySource.
        /// </summary>
        public WinNative_Bootstrapper(ILoaderPaths loaderPaths, string userName, ClientBootstrapper clientBootstrapper, int logLevel = 1) : base(loaderPaths, userName, () => _ClientBootstrapper = clientBootstrapper, logLevel)
        {
        }



        protected override ICalLoader GetLoader(string calLoaderFullPath, string userName)
        {
            return new CalLoaderNative(this.LoaderPaths);
        }

        protected override ICalLogWriter GetLogWriter(int loggingLevels)
        {
            // Double-checked creation: the outer test skips the lock once the logger exists, and
            // the inner test stops a second thread that waited on the lock from making another.
            if (NativeLogger == null)
            {
                // The lock is on this instance while the logger field is static, so two
                // bootstrapper instances can still both create a logger.
                lock(this) {
                    if (NativeLogger == null)
                    {
                        // Throws if there is no managed entry assembly, as when hosted from
                        // unmanaged code.
                        var version = Assembly.GetEntryAssembly().GetName().Version;
                        var assemblyFileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                        // Sets the process-wide working directory to the entry assembly folder,
                        // which changes how every later relative path in the process resolves.
                        Environment.CurrentDirectory = assemblyFileInfo.DirectoryName;
                        NativeLogger = new FullLogger(this.LoaderPaths.LoggingPath);
                        // The level passed here applies only to the first creation; later calls
                        // return the existing logger and ignore their argument.
                        NativeLogger.LogLevel = loggingLevels;
                        NativeLogger.WriteDLLMessage(UI_IO_DebugDevice.Native_Platform.ToString(), $"{assemblyFileInfo.Name} - {version}", LoggingLevels.MinimalMessages);
                        NativeLogger.WriteDLLMessage(UI_IO_DebugDevice.Native_Platform.ToString(), $"Default Logging Level : {loggingLevels}", LoggingLevels.MinimalMessages);
                    }
                }
            }
            return NativeLogger;
        }

        protected override ICalQuerySerialPorts GetQuerySerialPorts()
        {
            // Serial-port queries come from the same loader object; this returns null if the
            // loader is not a CalLoaderNative.
            return this.Loader as CalLoaderNative;
        }

        protected override ICalLicensing GetLicenseControler()
        {
            // Licensing also reuses the loader, with the same null result if the loader is of
            // another type.
            return this.Loader as CalLoaderNative;
        }

        protected override IHardwareFactorySource GetFactorySource()
        {
            // Reads the static client bootstrapper, which is only set once the base constructor
            // has invoked the lambda.
            return new WorkstationHardwareFactorySource(_ClientBootstrapper);
        }
    }
}
