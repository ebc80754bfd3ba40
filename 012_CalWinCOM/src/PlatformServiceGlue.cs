/*
 * Connects the COM-backed hardware wrappers to the platform. `COM_HardwareFactorySource` builds
 * the meter, source, display and UIRT wrappers, and uses short-lived COM objects for cancel and
 * inventory calls. `WinCOM_Bootstrapper` serves loader, log writer, serial-port query and
 * licensing requests from one lazily created `CalLoaderCOM`, and hands out a new factory on each
 * request. The bootstrapper's reliable time is stored in a static field by the delegate passed to
 * the base constructor, and read when the loader is first created.
 */
using CalAppPlatform;
using CALMANV5Lib;
using System;
using System.Runtime.InteropServices;

namespace CalWinCOM
{
    using Source = CALMANV5Lib.Source;
    using Meter = CALMANV5Lib.Meter;
    using Display = CALMANV5Lib.Display;

    [ComVisible(false)]
    public class COM_HardwareFactorySource : IHardwareFactorySource
    {
        public ICalMeter GetMeter(Int32 meterSerial, IMeterDeviceInfo deviceInfo)
        {
            return new CalMeterCom(meterSerial, deviceInfo);
        }

        /// <summary>
        /// Returns the wrapper even when `CreateByIp` failed; `meterInfo` then carries that empty
        /// or null result, and `IsConnected` is false.
        /// </summary>
        public ICalMeter GetMeter(int metemanufacter, string ipAddress, out string meterInfo)
        {
            var cm = new CalMeterCom(metemanufacter, ipAddress);
            meterInfo = cm.MeterIfo;
            return cm;
        }


        public ICalSource GetSource(ISourceHardwareInit sourceInit)
        {
            return new CalSourceCOM(sourceInit);
        }

        public ICalDisplay GetDisplay(IDisplayInitObject displayInit)
        {
            return new CalDisplayCOM(displayInit);
        }

        public ICalUIRT GetUIRT()
        {
            return new CalUIRT_COM();
        }

        /// <summary>
        /// Creates a temporary `Meter` only to call `CancelConnect`, then destroys it and releases
        /// its runtime wrapper.
        /// </summary>
        public void CancelMeterConnect()
        {
            var Meter = new Meter();

            Meter.CancelConnect();
            Meter.Destroy();

            if (Marshal.IsComObject(Meter)) Marshal.FinalReleaseComObject(Meter);
        }

        public void CancelSourceConnect()
        {
            var source = new Source();

            source.CancelConnect();
            source.Destroy();

            if (Marshal.IsComObject(source)) Marshal.FinalReleaseComObject(source);
        }

        public void CancelDisplayConnect()
        {
            var Display = new Display();

            Display.CancelConnect();
            Display.Destroy();

            if (Marshal.IsComObject(Display)) Marshal.FinalReleaseComObject(Display);
        }

        /// <summary>
        /// Any exception is swallowed, so failure yields an empty string; the temporary meter is
        /// destroyed and released either way.
        /// </summary>
        public string InventoryMetersUSB()
        {
            Meter oMeter = new Meter();

            var _Result = String.Empty;

            try
            {
                _Result = oMeter.InventoryUSB;
            }
            catch { }
            oMeter.Destroy();
            if (Marshal.IsComObject(oMeter)) Marshal.FinalReleaseComObject(oMeter);

            return _Result;
        }

        public string InventoryMeterSerial(int manufacturerMask, int portNumber)
        {
            Meter oMeter = new Meter();

            var _Result = String.Empty;

            try
            {
                // Port 0 selects the manufacturer-wide inventory, and any other port queries that
                // port only.
                if (portNumber == 0)
                {
                    _Result = oMeter.get_InventoryManufacture(manufacturerMask);

                }
                else
                {
                    _Result = oMeter.get_InventoryManufacturePort(manufacturerMask, portNumber);
                }

            }
            catch { }
            oMeter.Destroy();
            if (Marshal.IsComObject(oMeter)) Marshal.FinalReleaseComObject(oMeter);

            return _Result;
        }
    }


    [ComVisible(false)]
    public class WinCOM_Bootstrapper : PlatformBootstrapper
    {
        /// <summary>
        /// Static, so it is shared by every bootstrapper instance, and a later instance's value
        /// replaces an earlier one.
        /// </summary>
        static DateTime? _ReliableTime;

        public WinCOM_Bootstrapper(ILoaderPaths loaderPaths, string userName , DateTime? reliableTime = null) : base(loaderPaths, userName, () => { _ReliableTime = reliableTime; return; },  1)
        {
            
        }
        #region Platft Bootstrap


        #region Platform Service

        CalLoaderCOM PrivateLoader;
        /// <summary>
        /// Double-checked creation under a lock on this bootstrapper, so only one loader is built
        /// even when several threads ask at once.
        /// </summary>
        CalLoaderCOM _Loader
        {
            get
            {
                if (PrivateLoader == null)
                {
                    lock (this)
                    {
                        if (PrivateLoader == null)
                        {
                            // Uses LoaderPaths.LoaderFilePath and the bootstrapper's user name.
                            PrivateLoader = new CalLoaderCOM(LoaderPaths.LoaderFilePath, UserName, _ReliableTime);
                        }
                    }
                }
                return PrivateLoader;
            }
        }

        /// <summary>
        /// The path and user-name arguments are ignored; this getter and the log, serial-port and
        /// licensing getters all return the same loader instance.
        /// </summary>
        protected override ICalLoader GetLoader(string calLoaderFullPath, string userName) => _Loader;

        protected override ICalLogWriter GetLogWriter(int LogLevel) => _Loader;

        protected override ICalQuerySerialPorts GetQuerySerialPorts()
        {
            return _Loader;
        }

        protected override ICalLicensing GetLicenseControler()
        {
            return _Loader;
        }

        #endregion Platform Services Loader API





        #region Factory






        /// <summary>
        /// Returns a new factory on every call; the factory keeps no state between calls.
        /// </summary>
        protected override IHardwareFactorySource GetFactorySource() => new COM_HardwareFactorySource();


        #endregion Factory
        #endregion Platform Boostrap
    }
}
