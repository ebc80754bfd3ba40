using System;

namespace CalAppPlatform
{
    /// <summary>
    /// The licences the engine holds, per device serial number.
    /// </summary>
    public interface ICalLicensing
    {
        bool LicenseAdd(string license, string serialNumber);
        string LicenseEnum(string serialNumber);
        void LicenseErase(string serialNumber);
        string LicenseInformation(string serialNumber);
        string LicenseLicenses(string serialNumber);
        string LicenseDevices { get; }
        string LicensedClientList { get; }
        string LicenseCachePath { get; set; }
        event EventHandler LicenseChange;
    }
}
