namespace CalAppPlatform
{
    using System.Management;

    /// <summary>
    /// The computer's maker and model, read from WMI's Win32_ComputerSystem when constructed.
    /// </summary>
    public class WMI_Win32_ComputerSystem
    {
        public WMI_Win32_ComputerSystem()
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Manufacturer, Model FROM Win32_ComputerSystem"))
            {
                foreach (ManagementBaseObject system in searcher.Get())
                {
                    Manufacturer = system["Manufacturer"] as string;
                    Model = system["Model"] as string;
                }
            }
        }

        public string Manufacturer { get; private set; }

        public string Model { get; private set; }
    }
}
