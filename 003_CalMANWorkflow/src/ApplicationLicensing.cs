using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The licences the engine's licensing reports for this program, and what they permit. A
    /// permission stays off unless a licence grants it.
    /// </summary>
    public class ApplicationLicensing : INotifyPropertyChanged
    {
        private readonly ICalLicensing licensing;

        public event PropertyChangedEventHandler PropertyChanged;

        public ApplicationLicensing(ICalLicensing licensing)
        {
            this.licensing = licensing;
            CurrentPermissions = new LicensePermissions();
            Licenses = new ReadOnlyCollection<LicenseInfo>(new List<LicenseInfo>());
            if (licensing != null)
            {
                licensing.LicenseChange += Licensing_LicenseChange;
            }
            ReadLicenses();
        }

        void Licensing_LicenseChange(object sender, EventArgs e)
        {
            ReadLicenses();
        }

        public LicensePermissions CurrentPermissions { get; private set; }

        public ReadOnlyCollection<LicenseInfo> Licenses { get; private set; }

        /// <summary>
        /// Reads the licence list ("=id,type,id,type...") of the licensed device.
        /// </summary>
        void ReadLicenses()
        {
            List<LicenseInfo> licenses = new List<LicenseInfo>();
            if (licensing != null)
            {
                string list = licensing.LicenseEnum(licensing.LicenseDevices) ?? "";
                string[] parts = list.TrimStart('=').Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i + 1 < parts.Length; i += 2)
                {
                    licenses.Add(new LicenseInfo(parts[i].Trim(), parts[i + 1].Trim()));
                }
            }
            Licenses = new ReadOnlyCollection<LicenseInfo>(licenses);
            OnPropertyChanged("Licenses");
            OnPropertyChanged("CurrentPermissions");
        }

        /// <summary>
        /// Hands a licence key to the engine's licensing; true when it accepted it.
        /// </summary>
        public bool AddLicense(string license)
        {
            if (licensing == null || string.IsNullOrWhiteSpace(license))
            {
                return false;
            }
            bool accepted = licensing.LicenseAdd(license.Trim(), licensing.LicenseDevices);
            ReadLicenses();
            return accepted;
        }

        public void ClearAllLicenses(string device)
        {
            if (licensing != null)
            {
                licensing.LicenseErase(device);
            }
            ReadLicenses();
        }

        void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class LicenseInfo
    {
        public LicenseInfo(string id, string type)
        {
            ID = id;
            Type = type;
        }

        public string ID { get; private set; }
        public string Type { get; private set; }

        public string Description
        {
            get
            {
                int typeValue;
                string typeName = int.TryParse(Type, out typeValue) && Enum.IsDefined(typeof(LicenseTypes), typeValue) ? ((LicenseTypes)typeValue).ToString() : Type;
                return ID + " (" + typeName + ")";
            }
        }
    }

    /// <summary>
    /// What the licences permit; every flag starts off.
    /// </summary>
    public class LicensePermissions
    {
        public LicensePermissions()
        {
            Features = new FeatureLicenses();
            DB_Features = new DB_FeatureLicenses();
            Workflows = new WorkflowLicenses();
            RunTypes = new RunTypeLicenses();
        }

        public FeatureLicenses Features { get; private set; }
        public DB_FeatureLicenses DB_Features { get; private set; }
        public WorkflowLicenses Workflows { get; private set; }
        public RunTypeLicenses RunTypes { get; private set; }
    }

    public class FeatureLicenses
    {
        public bool AllowCustomWorkflow { get; set; }
        public bool AllowCustomReport { get; set; }
        public bool ReportsNew { get; set; }
        public bool TargetsImportExport { get; set; }
        public bool IsDeveloperLicense { get; set; }
    }

    public class DB_FeatureLicenses
    {
        public bool EditIdentity { get; set; }
        public bool EditCalibrator { get; set; }
        public bool EditClient { get; set; }
        public bool EditLocation { get; set; }
        public bool EditWorkstation { get; set; }
        public bool EditDisplay { get; set; }
    }

    public class LicenseEntry
    {
        public bool Enabled { get; set; }
    }

    public class WorkflowLicenses
    {
        public WorkflowLicenses()
        {
            LicensedWorkflows = new Dictionary<string, LicenseEntry>();
        }

        /// <summary>
        /// Licensed workflows by GUID.
        /// </summary>
        public Dictionary<string, LicenseEntry> LicensedWorkflows { get; private set; }
    }

    public class RunTypeLicenses
    {
        public RunTypeLicenses()
        {
            LicensedRunTypes = new Dictionary<RunType, LicenseEntry>();
        }

        public Dictionary<RunType, LicenseEntry> LicensedRunTypes { get; private set; }
    }
}
