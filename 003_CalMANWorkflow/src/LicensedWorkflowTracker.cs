using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The workflows (or reports) of a folder that the current licences permit, read again when
    /// the licences change. The main menu lists them.
    /// </summary>
    public class LicensedWorkflowTracker : INotifyPropertyChanged
    {
        private readonly CalAppContext appContext;
        private readonly string folder;
        private readonly string searchPattern;
        private readonly bool isReport;

        public event PropertyChangedEventHandler PropertyChanged;

        public LicensedWorkflowTracker(CalAppContext appContext, string folder, string searchPattern, bool isReport)
        {
            this.appContext = appContext;
            this.folder = folder;
            this.searchPattern = searchPattern;
            this.isReport = isReport;
            appContext.LicensedFeatures.PropertyChanged += (sender, e) => Update();
            Update();
        }

        public List<WorkflowInfo> LicensedList { get; private set; }

        /// <summary>
        /// Reads the title and licence fields of each file and keeps those the licence check of
        /// the workflow loader lets open.
        /// </summary>
        public void Update()
        {
            List<WorkflowInfo> licensed = new List<WorkflowInfo>();
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
                foreach (string path in Directory.GetFiles(folder, searchPattern))
                {
                    XML_Workflow_AbrLicensing header = appContext.WFLoadSave.GetAbr_WorkflowXMLFromPath(path);
                    if (header != null && appContext.WFLoadSave.VerifyWorkflowGUID(header.GUID, header.IsDesignModeCustom, isReport))
                    {
                        licensed.Add(new WorkflowInfo(string.IsNullOrWhiteSpace(header.Title) ? Path.GetFileNameWithoutExtension(path) : header.Title, path, header.GUID));
                    }
                }
            }
            LicensedList = licensed;
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs("LicensedList"));
        }
    }

    /// <summary>
    /// A workflow or report file the menu offers.
    /// </summary>
    public class WorkflowInfo
    {
        public WorkflowInfo(string name, string path, string guid)
        {
            Name = name;
            Path = path;
            GUID = guid;
        }

        public string Name { get; private set; }
        public string Path { get; private set; }
        public string GUID { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
