using System;
using System.Linq;
using System.Management;
using LansaVex.HardwareDetection;

namespace LansaVex
{
    /// <summary>
    /// This machine's board (model number and maker from the BIOS) and what its subsystem
    /// supports. Read once; without WMI the model is empty and the generic subsystem applies.
    /// </summary>
    public static class SystemBoardInfo
    {
        private static readonly Lazy<ISubSystem> subSystem = new Lazy<ISubSystem>(() => SupportedHardware.GetSubSystem(ModelNumber));
        private static string modelNumber;
        private static string manufacturer;

        public static string ModelNumber
        {
            get
            {
                if (modelNumber == null)
                    ReadBaseBoard();
                return modelNumber;
            }
        }

        public static string Manufacturer
        {
            get
            {
                if (manufacturer == null)
                    ReadBaseBoard();
                return manufacturer;
            }
        }

        public static bool IsDarkThemeSupported { get { return subSystem.Value.IsDarkTheme; } }
        public static bool IsBuildInSensorSupported { get { return subSystem.Value.IsBuildInSensor; } }
        public static BrightnessLevels BrightnessLevels { get { return subSystem.Value.BrightnessLevels; } }
        public static Cal.CalIO.FactoryTargets FactoryTargets { get { return subSystem.Value.FactoryTargets; } }
        public static int? Again { get { return subSystem.Value.Again; } }
        public static int? Atime { get { return subSystem.Value.Atime; } }
        public static int? C6EDR { get { return subSystem.Value.C6EDR; } }

        private static void ReadBaseBoard()
        {
            string product = string.Empty, maker = string.Empty;
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT Product, Manufacturer FROM Win32_BaseBoard"))
                {
                    foreach (ManagementObject board in searcher.Get().Cast<ManagementObject>())
                    {
                        product = Convert.ToString(board["Product"]) ?? string.Empty;
                        maker = Convert.ToString(board["Manufacturer"]) ?? string.Empty;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                CalAppPlatform.AppLogger.WriteExceptionMessage(ex);
            }
            modelNumber = product.Trim();
            manufacturer = maker.Trim();
        }
    }

    /// <summary>
    /// The SMBIOS OEM strings of this machine.
    /// </summary>
    public static class SMBIOS
    {
        /// <summary>
        /// True when one of the OEM strings holds the given feature code.
        /// </summary>
        public static bool FeatureByteContains(string code)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT OEMStringArray FROM Win32_ComputerSystem"))
                {
                    foreach (ManagementObject system in searcher.Get().Cast<ManagementObject>())
                    {
                        var strings = system["OEMStringArray"] as string[];
                        if (strings != null && strings.Any(s => s != null && s.Contains(code)))
                            return true;
                    }
                }
            }
            catch (Exception ex)
            {
                CalAppPlatform.AppLogger.WriteExceptionMessage(ex);
            }
            return false;
        }
    }

    /// <summary>
    /// Meter modes (the meter's mode IDs) matched to each panel family.
    /// </summary>
    public enum MeterModes
    {
        Mode_Natural_2_2 = 1,
        Mode_Telsalor_1_2 = 2,
        Mode_ZaneVaughn_3_4 = 3,
        Mode_ZaneVaughn_Sharp_3_4 = 4,
        Mode_ZigZag_Sharp_2_8 = 5
    }
}
