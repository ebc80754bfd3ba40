/*
 * Holds the state shared by saveable workflows and layouts: a four-part workflow version,
 * design-mode and custom flags, a description, the list of images, and a background queue that
 * restores child pages. Version edits go through WorkflowVersionInternal, which raises change
 * events for the version string and every part, so bound editors stay in step. Design mode is
 * bound to the application context's design-mode checkbox; when it becomes effectively checked,
 * the workflow is marked as design-mode custom and therefore custom, which adds the localized
 * custom suffix to the version text. Disposal unhooks the design-mode handler, disposes the
 * restore queue, then runs the base and derived cleanup.
 */
using CalAppPlatform;
using CalBinding;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Base class for modifiable types that expose a "Workflow Version" property (i.e. modifyable workflows and layouts)
    /// </summary>
    public abstract class WorkflowBase : WorkflowComponent
    {
        public static int DefaultCanvasWidth = 1225;
        public static int DefaultCanvasHeight = 600;

        protected NamedWorkflowImagesWithLoader _NamedImages = new NamedWorkflowImagesWithLoader();
        public NamedWorkflowImages NamedImages { get { return _NamedImages; } }
        CheckBoxProperty _DesignMode = new CheckBoxProperty(CheckBoxTypes.DESIGN_MODE);
        public CheckBoxProperty DesignMode { get { return _DesignMode; } }
        protected ObservableCollection<WorkflowImage> _WorkflowImages = new ObservableCollection<WorkflowImage>();
        WorkflowChildloadQueue _RestoreQueue;
        public WorkflowChildloadQueue RestoreQueue { get { return _RestoreQueue; } }

        #region Restored Version properties only used for checks after loading a workflow
        /// <summary>
        /// Filled by derived types from saved data, so these are only meaningful once a saved
        /// workflow has been read.
        /// </summary>
        public Version RestoredUIVersion { get; protected set; }
        public Version RestoredIOVersion { get; protected set; }
        public string RestoredDLLVersion { get; protected set; }
        public double OriginalWindowWidth { get; protected set; }
        public double OriginalWindowHeight { get; protected set; }
        public string GUID { get; protected set; }

        protected abstract void ResetSaveInfo();

        /// <summary>
        /// Sets which path this is saved to (to save back to it)
        /// </summary>
        /// <param name="filePath"></param>
        public abstract void SetSavedPath(System.IO.FileInfo filePath);
        #endregion Restored Version properties only used for checks after loading a workflow

        #region WorkflowVersion

        public bool LoadComplete { get; protected set; }
        public WorkflowVersionProperty VersionProp { get; private set; }
        Version _WorkflowVersion = new Version(1, 0, 0, 0);
        /// <summary>
        /// Version has value equality, so assigning an equal version raises nothing; any real
        /// change notifies all four part properties and the composite string together.
        /// </summary>
        protected Version WorkflowVersionInternal
        {
            get => _WorkflowVersion;
            set
            {
                if (value != _WorkflowVersion)
                {
                    _WorkflowVersion = value;
                    OnPropertyChanged("WorkflowVersion");
                    OnPropertyChanged("MajorVersion");
                    OnPropertyChanged("MinorVersion");
                    OnPropertyChanged("BuildVersion");
                    OnPropertyChanged("RevisionVersion");
                    OnPropertyChanged("WorkflowVersionInternal");
                }
            }
        }
        public string WorkflowVersion
        {
            get
            {
                string versionStr = WorkflowVersionInternal.ToString();
                if (IsCustom)
                {
                    versionStr += " " + Localizer.LOC("CUSTOM_WF");
                }
                return versionStr;
            }
        }
        /// <summary>
        /// Each setter rebuilds the whole Version with one part replaced, because Version is
        /// immutable; the extra change event repeats one already raised by WorkflowVersionInternal.
        /// </summary>
        public int MajorVersion { get => WorkflowVersionInternal.Major; set { if (value != MajorVersion) { WorkflowVersionInternal = new Version(value, _WorkflowVersion.Minor, _WorkflowVersion.Build, _WorkflowVersion.Revision); OnPropertyChanged("MajorVersion"); } } }
        public int MinorVersion { get => WorkflowVersionInternal.Minor; set { if (value != MinorVersion) { WorkflowVersionInternal = new Version(WorkflowVersionInternal.Major, value, WorkflowVersionInternal.Build, WorkflowVersionInternal.Revision); OnPropertyChanged("MinorVersion"); } } }
        public int BuildVersion { get => WorkflowVersionInternal.Build; set { if (value != BuildVersion) { WorkflowVersionInternal = new Version(WorkflowVersionInternal.Major, WorkflowVersionInternal.Minor, value, WorkflowVersionInternal.Revision); OnPropertyChanged("BuildVersion"); } } }
        /// <summary>
        /// Read-only here; the revision only moves through IncrementWorkflowVersion.
        /// </summary>
        public int RevisionVersion { get => WorkflowVersionInternal.Revision; }

        public void IncrementWorkflowVersion()
        {
            int newRevision = WorkflowVersionInternal.Revision + 1;
            WorkflowVersionInternal = new Version(WorkflowVersionInternal.Major, WorkflowVersionInternal.Minor, WorkflowVersionInternal.Build, newRevision);
        }
        #endregion WorkflowVersion

        public WorkflowBase(CalAppContext mainAppContext, WorkflowComponent parent, IWorklfowComponent_XML savedData) : base(mainAppContext, parent, savedData)
        {
            // Takes the current effective state first, then binds IsRequested and IsBoxEnabled to
            // the context's checkbox so later changes there flow into this workflow.
            _DesignMode.IsRequested = mainAppContext.DesignMode.EffectiveCheck;
            _DesignMode.SetBinding(CheckBoxProperty.IsRequestedProperty, new CalBinding.Binding("IsRequested", mainAppContext.DesignMode));
            _DesignMode.SetBinding(CheckBoxProperty.IsBoxEnabledProperty, new CalBinding.Binding("IsBoxEnabled", mainAppContext.DesignMode));
            DesignMode.PropertyChanged += DesignModeChanged;
            // The queue's worker thread is named after the runtime type, such as a derived
            // workflow class, not WorkflowBase.
            _RestoreQueue = new WorkflowChildloadQueue(this.GetType().ToString());

            // Registering the checkbox and the version property puts them in the component's
            // checkbox and property collections.
            CheckBoxProps.CheckBoxes.Add(DesignMode);

            VersionProp = new WorkflowVersionProperty(this);
            _Properties.Add(VersionProp);

            // Only these two saved-data types carry the design-mode-custom flag; other saved data
            // leaves it false.
            if (savedData is XML_Workflow)
            {
                IsDesignModeCustom = (savedData as XML_Workflow).IsDesignModeCustom;
            }
            if (savedData is XML_ReportWorkflow)
            {
                IsDesignModeCustom = (savedData as XML_ReportWorkflow).IsDesignModeCustom;
            }
        }

        #region Designmode

        /// <summary>
        /// Runs for any property change on the checkbox, but acts only while it is effectively
        /// checked; unchecking never clears either flag.
        /// </summary>
        protected void DesignModeChanged(object sender, PropertyChangedEventArgs e)
        {
            if (DesignMode.EffectiveCheck)
            {
                // User clicked this: make the saved workflow do design mode too
                IsDesignModeCustom = true;
                SessionUsedDesignMode = true;
            }
        }

        private bool _IsDesignModeCustom;
        public bool IsDesignModeCustom
        {
            get { return _IsDesignModeCustom; }
            // Setting true also sets IsCustom; setting false leaves IsCustom as it is, so the
            // custom mark can outlive the design-mode one.
            private set
            {
                if (value != _IsDesignModeCustom)
                {
                    _IsDesignModeCustom = value;

                    if (value)
                    {
                        IsCustom = true;
                    }

                    OnPropertyChanged("IsDesignModeCustom");
                }
            }
        }

        bool _SessionUsedDesignMode = false;
        public bool SessionUsedDesignMode
        {
            get { return _SessionUsedDesignMode; }
            set
            {
                if (value != _SessionUsedDesignMode)
                {
                    _SessionUsedDesignMode = value;
                    OnPropertyChanged("SessionUsedDesignMode");
                }
            }
        }
        #endregion Designmode

        private bool _IsCustom;
        public bool IsCustom
        {
            get { return _IsCustom; }
            set
            {
                if (value != _IsCustom)
                {
                    _IsCustom = value;
                    OnPropertyChanged("IsCustom");
                    // WorkflowVersion is also announced because its text depends on IsCustom.
                    OnPropertyChanged("WorkflowVersion");
                }
            }
        }

        private string _Description;
        public string Description
        {
            get { return _Description; }
            set
            {
                if (value != _Description)
                {
                    _Description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        public ObservableCollection<WorkflowImage> WorkflowImages { get { return _WorkflowImages; } }
        /// <summary>
        /// Only a wizard save copies the logo from the active calibration session's identity and
        /// notifies report sources; then every current named image not already listed is appended.
        /// </summary>
        protected void AddNamedImages(WorkflowSaveRestoreTypes restoreType)
        {
            _NamedImages.InitializeImages();
            if (restoreType == WorkflowSaveRestoreTypes.WIZARD_SAVE)
            {
                NamedImages.COMPANY_LOGO.CurrentImageData = Cal.CalDB.ImageByteConverter.GetBytes(MainAppContext.ActiveCalibrationSession.Identity.Logo);
                ReportSourcesManager.OnCmpanyLogoUpdate();
            }

            // Add all necessary logos
            foreach (WorkflowImage image in NamedImages.GetCurrentImages())
            {
                if (!WorkflowImages.Contains(image))
                {
                    WorkflowImages.Add(image);
                }
            }
        }
        /// <summary>
        /// Each new image is inserted at index 0, so new entries end up in reverse array order:
        /// saved [A, B] gives [B, A, ...existing]. Entries whose UniqueID already appears are
        /// skipped without error.
        /// </summary>
        protected void AddImagesInIndexedOrder(XML_WorkflowImage[] savedImages)
        {
            // Load in the custom images
            for (int i = 0; i < savedImages.Length; i++)
            {
                // A null or empty UniqueID aborts the whole import with an exception; images added
                // from earlier entries stay in the list.
                if (string.IsNullOrEmpty(savedImages[i].UniqueID))
                {
                    throw new Exception("Cannot import Layout with an boxIcon that doesn't have a GUID");
                }
                else if (!WorkflowImages.Any(image => image.UniqueID == savedImages[i].UniqueID))
                {
                    WorkflowImage imageToAdd = _NamedImages.CreateWorkflowImage(savedImages[i]);
                    if (imageToAdd != null && !WorkflowImages.Contains(imageToAdd))
                    {
                        WorkflowImages.Insert(0, imageToAdd);
                    }
                    else
                    {
                        // The same exception is thrown when creation returns null or when the
                        // created image is already in the list.
                        throw new Exception("saved iamge is null");
                    }
                }
            }
        }

        /// <summary>
        /// Only a change to the Title property resets the save information; other property changes
        /// are ignored.
        /// </summary>
        protected void TitleProp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Title")
            {
                ResetSaveInfo();
            }
        }

        /// <summary>
        /// The session flag is kept while design mode is still effectively on, so it is only
        /// cleared once design mode has been turned off.
        /// </summary>
        public virtual void ResetSaveState()
        {
            if (!DesignMode.EffectiveCheck)
            {
                SessionUsedDesignMode = false;
            }
        }
        /// <summary>
        /// Sealed so the order holds for all subclasses: unhook handler, dispose and drop the
        /// restore queue, run base disposal, then the subclass hook.
        /// </summary>
        protected sealed override void ManagedDispose()
        {
            if (MainAppContext != null)
            {
                DesignMode.PropertyChanged -= DesignModeChanged;
            }

            _RestoreQueue.Dispose();
            _RestoreQueue = null;
            base.ManagedDispose();
            WorkflowBaseManagedDispose();
        }

        /// <summary>
        /// Override point for subclass cleanup; it runs after base disposal, when the restore queue
        /// is already null.
        /// </summary>
        protected virtual void WorkflowBaseManagedDispose() { }
    }
}
