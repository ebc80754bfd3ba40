/*
 * Supplies the main menu with its workflow and report entries and its window-mode flags, all drawn
 * from a CalAppContext. The constructor subscribes to the context and to both licensed-workflow
 * trackers, then builds both menu lists once. After that, any PropertyChanged from a tracker
 * rebuilds that tracker's list in full, and a CurrentWindowMode change is relayed as change
 * notices for the three mode flags. Each list holds one WorkflowMenuItemInfo per licensed entry,
 * followed by a separator and a localized Browse entry.
 */
using CalAppPlatform;
using CalMAN_Workflow;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace CalUI
{
    public class MainMenuControlVM : INotifyPropertyChanged
    {
        public CalAppContext MainAppContext { get; private set; }

        private List<WorkflowMenuItemInfo> _WorkflowMenuItems;
        private List<WorkflowMenuItemInfo> _ReportMenuItems;
        /// <summary>
        /// Backs MenuVisibility and starts Collapsed, so the menu stays hidden until something sets
        /// it.
        /// </summary>
        private Visibility _SettingsFlyoutVisibility = Visibility.Collapsed;

        public event PropertyChangedEventHandler PropertyChanged;

        public MainMenuControlVM(CalAppContext mainAppContext)
        {
            MainAppContext = mainAppContext;
            MainAppContext.PropertyChanged += new PropertyChangedEventHandler(MainAppContext_PropertyChanged);
            MainAppContext.AvailableWorkflows.PropertyChanged += new PropertyChangedEventHandler(AvailableWorkflows_PropertyChanged);
            MainAppContext.AvailableReports.PropertyChanged += new PropertyChangedEventHandler(AvailableReports_PropertyChanged);

            UpdateWorkflowMenuItems();
            UpdateReportMenuItems();
        }

        /// <summary>
        /// Any property change on the report tracker, whatever its name, triggers a full rebuild of
        /// ReportMenuItems.
        /// </summary>
        private void AvailableReports_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateReportMenuItems();
        }

        private void AvailableWorkflows_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateWorkflowMenuItems();
        }

        private void MainAppContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only window-mode changes matter here; all three flags are derived from
                // CurrentWindowMode, so bindings must re-read each of them.
                case nameof(CalAppContext.CurrentWindowMode):
                    OnPropertyChanged(nameof(IsWorkflowMode));
                    OnPropertyChanged(nameof(IsReportMode));
                    OnPropertyChanged(nameof(IsDB_Mode));
                    break;
            }
        }

        /// <summary>
        /// Builds a new list each time; for example, two licensed workflows give four items: the
        /// two workflows, a separator and Browse.
        /// </summary>
        private void UpdateWorkflowMenuItems()
        {
            var workflowMenuItems = new List<WorkflowMenuItemInfo>();
            foreach (WorkflowInfo info in MainAppContext.AvailableWorkflows.LicensedList)
            {
                workflowMenuItems.Add(new WorkflowMenuItemInfo() { Info = info });
            }

            workflowMenuItems.Add(new WorkflowMenuItemInfo() { IsSeparator = true });
            workflowMenuItems.Add(new WorkflowMenuItemInfo() { Name = Localizer.LOC("BROWSE"), IsBrowse = true });

            WorkflowMenuItems = workflowMenuItems;
        }

        private void UpdateReportMenuItems()
        {
            var reportMenuItems = new List<WorkflowMenuItemInfo>();
            foreach (WorkflowInfo info in MainAppContext.AvailableReports.LicensedList)
            {
                reportMenuItems.Add(new WorkflowMenuItemInfo() { Info = info });
            }

            reportMenuItems.Add(new WorkflowMenuItemInfo() { IsSeparator = true });
            reportMenuItems.Add(new WorkflowMenuItemInfo() { Name = Localizer.LOC("BROWSE"), IsBrowse = true });

            ReportMenuItems = reportMenuItems;
        }

        public List<WorkflowMenuItemInfo> WorkflowMenuItems
        {
            get { return _WorkflowMenuItems; }
            set
            {
                // List<T> has no == overload, so this is a reference test: a freshly built list
                // always counts as a change, even with the same content.
                if (value != _WorkflowMenuItems)
                {
                    _WorkflowMenuItems = value;
                    OnPropertyChanged(nameof(WorkflowMenuItems));
                }
            }
        }

        public List<WorkflowMenuItemInfo> ReportMenuItems
        {
            get { return _ReportMenuItems; }
            set
            {
                if (value != _ReportMenuItems)
                {
                    _ReportMenuItems = value;
                    OnPropertyChanged(nameof(ReportMenuItems));
                }
            }
        }

        /// <summary>
        /// Trackers and licensing are passed straight through from the context and raise no change
        /// notices of their own here.
        /// </summary>
        public LicensedWorkflowTracker WorkflowTracker
        {
            get { return MainAppContext.AvailableWorkflows; }
        }

        public LicensedWorkflowTracker ReportTracker
        {
            get { return MainAppContext.AvailableReports; }
        }

        public ApplicationLicensing CurrentLicensing
        {
            get { return MainAppContext.LicensedFeatures; }
        }

        /// <summary>
        /// The mode flags act like radio buttons: the getter compares CurrentWindowMode, and
        /// setting true switches the mode while setting false is ignored, because another flag
        /// turning true is what turns this one off. MainAppContext must be a Window1VM, else the
        /// as-cast yields null and the access throws.
        /// </summary>
        public bool IsWorkflowMode
        {
            get { return (MainAppContext as Window1VM).CurrentWindowMode == WindowDisplayModes.Workflow; }
            set { if (value) (MainAppContext as Window1VM).CurrentWindowMode = WindowDisplayModes.Workflow; }
        }

        public bool IsReportMode
        {
            get { return (MainAppContext as Window1VM).CurrentWindowMode == WindowDisplayModes.Report; }
            set { if (value) (MainAppContext as Window1VM).CurrentWindowMode = WindowDisplayModes.Report; }
        }

        public bool IsDB_Mode
        {
            get { return (MainAppContext as Window1VM).CurrentWindowMode == WindowDisplayModes.CustomerDB; }
            set { if (value) (MainAppContext as Window1VM).CurrentWindowMode = WindowDisplayModes.CustomerDB; }
        }

        public Visibility MenuVisibility
        {
            get { return _SettingsFlyoutVisibility; }
            set { if (_SettingsFlyoutVisibility != value) { _SettingsFlyoutVisibility = value; OnPropertyChanged(nameof(MenuVisibility)); } }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }

    /// <summary>
    /// One menu entry: a licensed workflow or report (Info set), a separator, or the Browse action.
    /// </summary>
    public class WorkflowMenuItemInfo
    {
        public WorkflowInfo Info { get; set; }
        public bool IsSeparator { get; set; }
        public bool IsBrowse { get; set; }
        private string _Name = null;
        /// <summary>
        /// Info's name wins whenever Info is set, so the setter only matters for separator and
        /// Browse entries.
        /// </summary>
        public string Name
        {
            get
            {
                if (Info != null)
                    return Info.Name;
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }

        /// <summary>
        /// Two nulls are equal and a single null is unequal. Otherwise items match on Info,
        /// IsSeparator and IsBrowse but not Name, so Browse entries with different localized names
        /// still compare equal.
        /// </summary>
        public static bool operator ==(WorkflowMenuItemInfo lhObj, WorkflowMenuItemInfo rhObj)
        {
            if (lhObj is null || rhObj is null)
                return lhObj is null == rhObj is null;

            return lhObj.Info == rhObj.Info &&
                lhObj.IsSeparator == rhObj.IsSeparator &&
                lhObj.IsBrowse == rhObj.IsBrowse;
        }

        public static bool operator !=(WorkflowMenuItemInfo lhObj, WorkflowMenuItemInfo rhObj)
        {
            return !(lhObj == rhObj);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as WorkflowMenuItemInfo);
        }

        /// <summary>
        /// Mixes the same three fields that == compares, so equal items hash alike; a missing Info
        /// contributes 0.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;

            if(Info != null)
                hash = Info.GetHashCode();

            return hash ^ IsSeparator.GetHashCode() ^ IsBrowse.GetHashCode();
        }

        /// <summary>
        /// Separator is checked before Browse, so an item with both flags prints as the separator.
        /// </summary>
        public override string ToString()
        {
            if (Info != null)
                return Name;
            if (IsSeparator)
                return "Seperator";
            if (IsBrowse)
                return "Browse";
            return base.ToString();
        }
    }
}
