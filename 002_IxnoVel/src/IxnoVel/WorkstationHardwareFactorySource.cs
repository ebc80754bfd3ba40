/*
 * Supplies the workstation's source, display and meter objects and lists the attached meters.
 * Sources and displays are chosen by numeric ID. One source ID gets a direct source built once in
 * the constructor, another gets a lazily created simulator, and any other ID gets a separately
 * cached simulator. Display ID 38 gets a direct display and every other ID a simulated one. Meter
 * inventory calls a native library that fills a byte buffer and reports its length, which is then
 * decoded as ASCII.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using CalAppPlatform;
using QuadaZo;
using ClientPlatform;

namespace IxnoVel
{
    public class WorkstationHardwareFactorySource : IHardwareFactorySource
    {

        public WorkstationHardwareFactorySource(ClientPlatform.ClientBootstrapper clientBootstrapper)
        {
            this.ClientBootstrapper = clientBootstrapper;
            // Built once here with the bootstrapper, so every request for source ID 26 shares this
            // instance.
            this.theDirectSource = new WorkstationSourceDirect(clientBootstrapper);
        }

        /// <summary>
        /// Both simulators are created on first use in GetSource and kept for the life of the
        /// factory.
        /// </summary>
        private CalSourceSim simulated;
        private CalSourceSim notfound;
        private ClientBootstrapper ClientBootstrapper;

        private WorkstationSourceDirect theDirectSource;
        private WorkstationDisplayDirect theDirectDisplay;

        #region DLL Imports
        [DllImport("CalMANv6.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CM_SDK_Meter_List(byte[] list, ref int length, int sc_meter);
        [DllImport("CalMANv6.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CM_SDK_Meter_ListSerial(byte[] list, ref int length, int sc_meter, uint manufacturer);
        [DllImport("CalMANv6.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CM_SDK_Meter_ListSerialPort(byte[] list, ref int length, int sc_meter, uint manufacturer, uint port);
        #endregion

        #region IHardwareFactorySource Members

        readonly object locker = new object();
        /// <summary>
        /// Uses double-checked locking: the unlocked check skips the lock once an instance exists,
        /// and the check inside the lock stops two racing callers from each creating one. The
        /// cached simulator keeps the sourceInit from the first call, so later calls with other
        /// settings get that same object.
        /// </summary>
        public CalAppPlatform.ICalSource GetSource(CalAppPlatform.ISourceHardwareInit sourceInit)
        {
            if (sourceInit.HadwareID == 61)
            {
                if (this.simulated == null)
                {
                    lock (this.locker)
                        if (this.simulated == null)
                            this.simulated = new CalSourceSim(sourceInit);
                }
                return this.simulated as ICalSource;
            }
            else if (sourceInit.HadwareID == 26)
            {
                return theDirectSource;
            }
            else
            {
                // The fallback simulator is built with the extra true flag and is shared by every
                // unmatched ID.
                if (this.notfound == null)
                {
                    lock (this.locker)
                        if (this.notfound == null)
                            this.notfound = new CalSourceSim(sourceInit, true);
                }
                return this.notfound as ICalSource;
            }
        }

        public CalAppPlatform.ICalMeter GetMeter(int meterSerial, CalAppPlatform.IMeterDeviceInfo deviceInfo)
        {
            // Creates a new native meter on each call; nothing is cached.
            return new CalMeterNative(deviceInfo.MeterTypeID, meterSerial);
        }

        /// <summary>
        /// Network meters are not used on the workstation.
        /// </summary>
        public CalAppPlatform.ICalMeter GetMeter(int meterManufacturer, string ipAddress, out string meterInfo)
        {
            meterInfo = string.Empty;
            return null;
        }

        public CalAppPlatform.ICalDisplay GetDisplay(CalAppPlatform.IDisplayInitObject displayInit)
        {
            // Every ID other than 38, including 43, yields a new simulated display.
            if(displayInit.DisplayID == 38)
                return new WorkstationDisplayDirect(displayInit, ClientBootstrapper);
            else if (displayInit.DisplayID == 43)
                return new CalDisplaySim(displayInit);
            else
                return new CalDisplaySim(displayInit);
        }

        public CalAppPlatform.ICalUIRT GetUIRT()
        {
            return null;
        }

        public string InventoryMetersUSB()
        {
            // Passes a single-bit manufacturer mask, bit 30, with port 0.
            return InventoryMeterSerial((0x1 << 30), 0);
        }

        public string InventoryMeterHP()
        {
            return InventoryMeterSerial((0x1 << 24), 0);
        }

        public string InventoryMeterSerial(int manufacturerMask, int portNumber)
        {
            Int32 length = 0x4000; //We really do not know what the maximum length is, but none will be that long; 
            byte[] data = new byte[length];
            // The buffer holds 0x4000 bytes. Length goes in as the buffer size, and the value the
            // native call leaves in it is used as the byte count to decode. A false return becomes
            // an SDK_Exception carrying the library's error code.
            if (!CM_SDK_Meter_ListSerialPort(data, ref length, 0, (uint)manufacturerMask, (uint)portNumber))
            {
                QuadaZo.DLL_Errors err = CalDLL.GetError();
                throw new SDK_Exception("Error Creating Meter", (int)err);
            }
            string returnVal = System.Text.Encoding.ASCII.GetString(data, 0, length);
            // Removes NUL padding left at either end of the decoded buffer.
            returnVal = returnVal.Trim(new char[] { '\0' });
            return returnVal;
        }

        public void CancelMeterConnect()
        {
            //not currently used
        }

        public void CancelSourceConnect()
        {
            //not currently used
        }

        public void CancelDisplayConnect()
        {
            //not currently used
        }
        #endregion
    }
}
