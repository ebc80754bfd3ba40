/*
 * Holds a workflow's report sources together with one shared temporary calibration copy, a report
 * timestamp and a local set of user fields that follows the owning workflow's fields by key. The
 * constructor restores from saved data as far as the restore type allows. It then makes sure the
 * two default sources exist and only after that wraps the backing list in the public read-only
 * view. ImportData refreshes everything from the live application: field values, each source, the
 * session copy, the time and the company logo. GetSaveData writes the same pieces back out, and
 * Dispose tears them down.
 */
namespace CalMAN_Workflow
{
    using Cal.CalDB;
    using CalAppPlatform;
    using CalBinding;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;

    public class ReportSourcesManager : IDisposable, INotifyPropertyChanged, IUserFieldSource
    {
        private int defaultReportSourceCount = 2;// reports sources in the collection; where additional report sources should be added if more than this number then the remove will be enabled for the additional sources
        private ObservableCollection<ReportSource> _AvailableReportSources = new ObservableCollection<ReportSource>();
        public ReadOnlyObservableCollection<ReportSource> AvailableReportSources { get; private set; }

        private Workflow Owner;

        private DateTimeSource _ReportTime = new DateTimeSource();
        public DateTimeSource ReportTime
        {
            get { return _ReportTime; }
        }

        private CalAppContext MainAppContext;

        public ReportSourcesManager(Workflow mainWorkflow, CalAppContext mainAppContext,
                XML_ReportSourceManager restoreData, WorkflowSaveRestoreTypes restoreType)
        {
            Owner = mainWorkflow;
            Owner.UserFieldSource.PropertyChanged += UserFieldSource_PropertyChanged;
            
            MainAppContext = mainAppContext;
            if (restoreType == WorkflowSaveRestoreTypes.WorkflowOnly)
            {//make sure you do not use the same data in 2 reports, which changes the source of the data
                // The restored session data is not used on this path, and ReportTime is not
                // restored either.
                ReportSessionData = CalibrationSession_ReportSource.CopyToReportSourceTemp(mainAppContext.ActiveCalibrationSession);
            }
            if (restoreData != null)
            {
                bool isRemoveable = false;
                if (restoreType != WorkflowSaveRestoreTypes.WorkflowOnly)
                {
                    // This local shadows the ReportSessionData property, which is why the
                    // assignments below go through this.
                    XML_ReportSource ReportSessionData = restoreData.ReportSources.FirstOrDefault();
                    // Saved calibration data wins. Only when it is absent is the session rebuilt
                    // from the first saved source's company, calibrator and customer data,
                    // combined with the active session.
                    if (restoreData.CalibrationSessionData != null)
                    {
                        this.ReportSessionData = CalibrationSession_ReportSource.CopyToReportSourceTemp(restoreData.CalibrationSessionData);
                    }
                    else if(ReportSessionData != null)
                    {
                        this.ReportSessionData = CalibrationSession_ReportSource.GetFromOldData(ReportSessionData.CompanyData, ReportSessionData.CalibratorData, ReportSessionData.CustomerData, mainAppContext.ActiveCalibrationSession);
                    }
                    ReportTime.StoredTime = restoreData.ReportTime;
                }
                foreach (XML_ReportSource singleReportData in restoreData.ReportSources)
                {
                    // The count is taken before the add, so the first two restored sources are
                    // fixed and later ones are removable. Three saved sources give false, false,
                    // true.
                    isRemoveable = (_AvailableReportSources.Count >= defaultReportSourceCount);
                    _AvailableReportSources.Add(new ReportSource(Owner, MainAppContext, singleReportData, restoreType, isRemoveable));
                }
                if (restoreData.userfields != null)
                {
                    UserFieldSource.ResotoreFields(restoreData.userfields);
                }
            }
            // This covers a restore that yielded no session data and the case of no restoreData at
            // all.
            if (ReportSessionData == null)
            {
                ReportSessionData = CalibrationSession_ReportSource.CopyToReportSourceTemp(mainAppContext.ActiveCalibrationSession);
            }
            SetupDefaultReportSources();
            AvailableReportSources = new ReadOnlyObservableCollection<ReportSource>(_AvailableReportSources);
        }

        /// <summary>
        /// Makes the local field set match the owner's by key. Fields whose key the owner lacks are
        /// dropped, and owner keys missing here get a new StringUserField. Values are not copied
        /// here; ImportData does that.
        /// </summary>
        private void UserFieldSource_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Doomed fields are collected first so the collection is not changed while it is being
            // enumerated.
            List<IUserFields> removeFeilds = new List<IUserFields>();
            foreach (IUserFields feild in this.UserFieldSource.UserFields)
            {
                if(this.Owner.UserFieldSource.UserFields.FirstOrDefault(b => b.Key == feild.Key) == null)
                {
                    removeFeilds.Add(feild);
                }
            }
            foreach (IUserFields feild in removeFeilds)
            {
                this.UserFieldSource.UserFields.Remove(feild);
            }

            foreach (IUserFields feild in this.Owner.UserFieldSource.UserFields)
            {
                if (this.UserFieldSource.UserFields.FirstOrDefault(b => b.Key == feild.Key) == null)
                {
                    this.UserFieldSource.UserFields.Add(new StringUserField(feild.Key));
                }
            }
        }

        /// <summary>
        /// The event is static and fires with a null sender, so every subscriber hears each logo
        /// update, whichever manager caused it.
        /// </summary>
        public static event EventHandler CompanyLogoUpdated;

        /// <summary>
        /// Session data is always written whatever saveType is. saveType only reaches each source's
        /// own save.
        /// </summary>
        public XML_ReportSourceManager GetSaveData(WorkflowSaveRestoreTypes saveType)
        {
            XML_ReportSourceManager newRestoreData = new XML_ReportSourceManager();
            newRestoreData.CalibrationSessionData = new Cal.CalDB.Calibration_XML(ReportSessionData);
            newRestoreData.ReportTime = ReportTime.StoredTime;
            foreach (ReportSource singleReportSource in AvailableReportSources)
            {
                newRestoreData.ReportSources.Add(singleReportSource.GetSaveData(saveType));
            }
            newRestoreData.userfields = UserFieldSource.GetSave();
            return newRestoreData;
        }

        /// <summary>
        /// Derived from the count, so it is announced by hand after every add or remove.
        /// </summary>
        public bool CanRemoveSource { get { return (AvailableReportSources.Count > 1); } }

        private void SetupDefaultReportSources()
        {//there should always be these in the collection even if they are not the same as in the saved data
            // Tops the list up to two by position. If one source was restored, only the post
            // source is added; with two or more, nothing is added.
            if (_AvailableReportSources.Count < 1)
            {
                _AvailableReportSources.Add(new ReportSource(Owner, MainAppContext, XML_ReportSource.GetDefaultSource(CalAppPlatform.Localizer.LOC("REPORT_PRE"), DataSourceMode.Single, MainAppContext), CalMAN_Workflow.WorkflowSaveRestoreTypes.WorkflowOnly, false));
            }
            if (_AvailableReportSources.Count < 2)
            {
                _AvailableReportSources.Add(new ReportSource(Owner, MainAppContext, XML_ReportSource.GetDefaultSource(CalAppPlatform.Localizer.LOC("REPORT_POST"), DataSourceMode.Single, MainAppContext), CalMAN_Workflow.WorkflowSaveRestoreTypes.WorkflowOnly, false));
            }
        }

        public ReportSource AddReportSource()
        {
            // Sources added here are always created as removable.
            ReportSource NewSource = new ReportSource(Owner, MainAppContext, XML_ReportSource.GetDefaultSource(CalAppPlatform.Localizer.LOC("REPORT_SOURCE"), DataSourceMode.Single, MainAppContext), CalMAN_Workflow.WorkflowSaveRestoreTypes.WorkflowOnly, true);
            _AvailableReportSources.Add(NewSource);
            OnPropertyChanged("CanRemoveSource");
            return NewSource;
        }

        public bool RemoveReportSource(ReportSource oldSource)
        {//only the added sources cannot be removed
            // The short-circuit order matters: nothing is removed unless every check passes. On
            // false the source is neither removed nor disposed.
            if (CanRemoveSource && oldSource.Removable && AvailableReportSources.Contains(oldSource) && _AvailableReportSources.Remove(oldSource))
            {
                // The manager owns its sources, so a removed one is disposed here.
                oldSource.Dispose();
                OnPropertyChanged("CanRemoveSource");
                return true;
            }
            return false;
        }

        private TemporaryCalibration _ReportSessionData;
        public Cal.CalDB.TemporaryCalibration ReportSessionData
        {//a temp calibration for all report components to use, both the distribution item and calibration src use this data
            get
            {
                return _ReportSessionData;
            }
            set
            {
                if (value != _ReportSessionData)
                {
                    _ReportSessionData = value;
                    OnPropertyChanged("ReportSessionData");
                }
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public static void OnCmpanyLogoUpdate()
        {
            if (CompanyLogoUpdated != null)
                CompanyLogoUpdated(null, new EventArgs());
        }
        #endregion

        /// <summary>
        /// Copies values by key from the owner's matching fields and leaves unmatched fields
        /// unchanged. It then has each source import and replaces the session copy with a fresh
        /// one. Finally it stamps the time and pushes the logo.
        /// </summary>
        public void ImportData()
        {
            foreach (IUserFields feild in this.UserFieldSource.UserFields)
            {
                IUserFields wfFeild = this.Owner.UserFieldSource.UserFields.FirstOrDefault(wfField => wfField.Key == feild.Key);
                if(wfFeild != null)
                {
                    feild.Value = wfFeild.Value;
                }
            }
            foreach (var singleSrc in AvailableReportSources)
            {
                singleSrc.ImportData();
            }
            ReportSessionData = CalibrationSession_ReportSource.CopyToReportSourceTemp(MainAppContext.ActiveCalibrationSession);
            ReportTime.StoredTime = DateTime.Now;
            // This reads the logo from the session copy made two lines earlier, so that copy has
            // to come first.
            Owner.NamedImages.COMPANY_LOGO.CurrentImageData = Cal.CalDB.ImageByteConverter.GetBytes(ReportSessionData.Identity.Logo);
            // Raised last, so listeners see the logo image data already updated.
            OnCmpanyLogoUpdate();
        }

        private WorkflowUserFields _userfields = new WorkflowUserFields();
        public WorkflowUserFields UserFieldSource {  get { return _userfields; } }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected bool disposedValue = false;
        /// <summary>
        /// The managed cleanup runs only on the Dispose() path. The finalizer path just marks the
        /// object disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // The sources are disposed through the read-only view before the backing list
                    // is nulled.
                    foreach (ReportSource src in AvailableReportSources)
                        src.Dispose();
                    _AvailableReportSources = null;
                    this._ReportSessionData = null;
                    this._ReportTime = null;
                    if (_userfields != null)
                    {
                        _userfields.Dispose();
                    }
                    _userfields = null;
                }
            }
            disposedValue = true;
        }

        ~ReportSourcesManager() { Dispose(false); }
        #endregion
    }
}
