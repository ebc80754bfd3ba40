using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace LansaVex
{
    /// <summary>
    /// The firmware's OEM1 ACPI table: a 36-byte ACPI header followed by the display calibration
    /// data (the factory calibration record).
    /// </summary>
    public class OEM_Table
    {
        public const int AcpiHeaderSize = 36;

        public OEM_Table(byte[] table)
        {
            Raw = table;
            var record = new byte[table.Length - AcpiHeaderSize];
            Array.Copy(table, AcpiHeaderSize, record, 0, record.Length);
            DCD_Data = new FactoryCalData(record);
        }

        public byte[] Raw { get; private set; }

        public FactoryCalData DCD_Data { get; private set; }

        /// <summary>
        /// The graphics adapter that is running: the maker of the first working video controller.
        /// </summary>
        public ActiveGPU CurrentGPU
        {
            get
            {
                using (var searcher = new System.Management.ManagementObjectSearcher("SELECT AdapterCompatibility FROM Win32_VideoController WHERE Status = 'OK'"))
                {
                    foreach (var gpu in searcher.Get())
                    {
                        string maker = Convert.ToString(gpu["AdapterCompatibility"]);
                        if (maker.IndexOf("Intel", StringComparison.OrdinalIgnoreCase) >= 0)
                            return ActiveGPU.Intel;
                        if (maker.IndexOf("AMD", StringComparison.OrdinalIgnoreCase) >= 0 || maker.IndexOf("ATI", StringComparison.OrdinalIgnoreCase) >= 0)
                            return ActiveGPU.AMD;
                        if (maker.IndexOf("NVIDIA", StringComparison.OrdinalIgnoreCase) >= 0)
                            return ActiveGPU.Nvidia;
                    }
                }
                return ActiveGPU.Undefined;
            }
        }
    }

    /// <summary>
    /// Reads the display calibration data the factory left in the firmware.
    /// </summary>
    public static class DCD_BIOS_IO
    {
        private const uint ACPI = 0x41435049;      // 'ACPI'
        private const uint OEM1 = 0x314D454F;      // 'OEM1' as stored

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint GetSystemFirmwareTable(uint firmwareTableProviderSignature, uint firmwareTableID, [Out] byte[] firmwareTableBuffer, uint bufferSize);

        /// <summary>
        /// The OEM1 table, or null when the firmware has none, it holds no valid record, or the
        /// system cannot read firmware tables.
        /// </summary>
        public static OEM_Table GetOEM_Table()
        {
            try
            {
                uint size = GetSystemFirmwareTable(ACPI, OEM1, null, 0);
                if (size <= OEM_Table.AcpiHeaderSize)
                    return null;
                var buffer = new byte[size];
                if (GetSystemFirmwareTable(ACPI, OEM1, buffer, size) != size)
                    return null;
                return new OEM_Table(buffer);
            }
            catch (Exception ex)
            {
                CalAppPlatform.AppLogger.WriteExceptionMessage(ex);
                return null;
            }
        }
    }

    /// <summary>
    /// Firmware settings the program changes.
    /// </summary>
    public static class BiosConfig
    {
        /// <summary>
        /// A stand-in for the firmware's settings interface (the machine maker's BIOS
        /// configuration), which is not in this repository: it changes nothing, logs the request
        /// and returns false.
        /// </summary>
        public static bool SetDiscreteGraphics()
        {
            CalAppPlatform.AppLogger.WriteDebugMessage(CalAppPlatform.UI_IO_DebugDevice.UI, "No BIOS configuration interface; discrete graphics not set");
            return false;
        }
    }

    public static class Shutdown
    {
        /// <summary>
        /// Restarts Windows now.
        /// </summary>
        public static void Restart()
        {
            Process.Start(new ProcessStartInfo("shutdown", "/r /t 0") { CreateNoWindow = true, UseShellExecute = false });
        }
    }
}
