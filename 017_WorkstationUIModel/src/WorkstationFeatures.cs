using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Xml;
using System.Xml.XPath;
using CalAppPlatform;

namespace WorkstationUI_Model
{
    /// <summary>
    /// The brand's settings (Resources/BrandInfo.ccfx: identity, images, feature switches) and the
    /// machine facts the program checks them against.
    /// </summary>
    public static class WorkstationFeatures
    {
        private static string brandFolder = string.Empty;

        /// <summary>
        /// The loaded brand file; an empty document until UpdateFromBrandInfoFile has run.
        /// </summary>
        public static XPathNavigator NavBrandInfo { get; private set; } = new XmlDocument().CreateNavigator();

        /// <summary>
        /// Loads the brand file (plain or compressed XML). A missing file leaves the defaults:
        /// no feature required.
        /// </summary>
        public static void UpdateFromBrandInfoFile(string path)
        {
            if (!File.Exists(path))
                return;
            var document = new XmlDocument();
            document.LoadXml(CalXML_Writer.GetXmlString(path));
            NavBrandInfo = document.CreateNavigator();
            brandFolder = Path.GetDirectoryName(Path.GetFullPath(path));
        }

        public static string AppName
        {
            get { return (string)NavBrandInfo.Evaluate("string(//Identity/@ApplicationName)"); }
        }

        public static bool InternalOnly { get { return Feature("InternalOnly"); } }

        /// <summary>The program only runs on machines that carry a factory calibration.</summary>
        public static bool RequiresFactory { get { return Feature("RequiresFactory"); } }

        /// <summary>The program wants the discrete graphics adapter active.</summary>
        public static bool RequiresDedicatedGPU { get { return Feature("RequiresDedicatedGPU"); } }

        /// <summary>This machine's firmware holds a factory calibration record.</summary>
        public static bool IsFactory
        {
            get { return LansaVex.DCD_BIOS_IO.GetOEM_Table() != null; }
        }

        /// <summary>A graphics adapter other than the integrated Intel one is running.</summary>
        public static bool IsDedicatedGPU
        {
            get
            {
                try
                {
                    using (var searcher = new ManagementObjectSearcher("SELECT AdapterCompatibility, Status FROM Win32_VideoController"))
                    {
                        return searcher.Get().Cast<ManagementObject>().Any(gpu =>
                            "OK".Equals(Convert.ToString(gpu["Status"])) &&
                            Convert.ToString(gpu["AdapterCompatibility"]).IndexOf("Intel", StringComparison.OrdinalIgnoreCase) < 0);
                    }
                }
                catch (Exception ex)
                {
                    AppLogger.WriteExceptionMessage(ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Full path of a brand image named in the brand file (//Images/@name), relative to it.
        /// </summary>
        public static string GetBrandImage(string name)
        {
            string file = (string)NavBrandInfo.Evaluate(string.Format("string(//Images/@{0})", name));
            return Path.Combine(brandFolder, file);
        }

        /// <summary>
        /// The tray menu's feature entries in the order the brand file lists them
        /// (//MenuItems/Item/@type); without a list: wizard, preset info, about and exit.
        /// </summary>
        public static System.Collections.Generic.List<MonitorMenuItemType> MenuItems
        {
            get
            {
                var items = new System.Collections.Generic.List<MonitorMenuItemType>();
                XPathNodeIterator nodes = NavBrandInfo.Select("//MenuItems/Item/@type");
                while (nodes.MoveNext())
                    items.Add((MonitorMenuItemType)Enum.Parse(typeof(MonitorMenuItemType), nodes.Current.Value));
                if (items.Count == 0)
                    items.AddRange(new[] { MonitorMenuItemType.CalibrateWizard, MonitorMenuItemType.PresetInfo, MonitorMenuItemType.Separator, MonitorMenuItemType.About, MonitorMenuItemType.Exit });
                return items;
            }
        }

        private static bool Feature(string name)
        {
            return (bool)NavBrandInfo.Evaluate(string.Format("boolean(//Features/@{0}='true')", name));
        }
    }
}
