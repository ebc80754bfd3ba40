using System;
using System.Threading;
using Cal.CalIO;
using CalAppPlatform;
using CalBinding;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Makes a meter profile: the target meter's readings are matched to the reference meter's by
    /// a correction matrix (MeterProfile.CreateMatrixFromMeasures). Each meter has a context of its
    /// own; both read the white and primaries, at once (single pass) or one after the other (dual
    /// pass). The contexts are removed on Dispose.
    /// </summary>
    public class MeterProfilerVM : SimpleDependencyObject
    {
        public event ProfileModeChangedEventHandler ProfileModeChanged;

        public MeterProfilerVM(CalAppContext appContext)
        {
            TheAppContext = appContext;
            // One options set for both: a read on the two contexts together needs equal options.
            OptionsMaster options = new OptionsMaster("MeterProfile");
            ReferenceContext = appContext.TheContextManager.GetNewContext(options);
            TargetContext = appContext.TheContextManager.GetNewContext(options);
        }

        public CalAppContext TheAppContext { get; private set; }

        public CalContext ReferenceContext { get; private set; }

        public CalContext TargetContext { get; private set; }

        private MeterSettingsAndProfiles TargetProfiles
        {
            get { return TargetContext.MeterResponse.Meter.SettingsAndProfiles; }
        }

        public MeterProfile CurrentProfile
        {
            get { return TargetProfiles.CurrentProfile; }
        }

        private bool _IsEditingName;
        public bool IsEditingName
        {
            get { return _IsEditingName; }
            set
            {
                if (_IsEditingName != value)
                {
                    _IsEditingName = value;
                    OnPropertyChanged("IsEditingName");
                }
            }
        }

        /// <summary>
        /// Adds a profile to the target meter and opens its name for editing.
        /// </summary>
        public void AddProfile()
        {
            TargetProfiles.CurrentProfile = TargetProfiles.AddProfile(Localizer.LOC("New Profile"));
            OnPropertyChanged("CurrentProfile");
            IsEditingName = true;
        }

        public void RemoveProfile()
        {
            TargetProfiles.RemoveCurrentProfile();
            OnPropertyChanged("CurrentProfile");
        }

        /// <summary>
        /// Sets the meter mode the current profile is made in; false when the profile refuses it.
        /// </summary>
        public bool SetProfileMode(MeterMode newMode)
        {
            bool changed = CurrentProfile.SetModeUsed(newMode);
            if (changed)
            {
                ProfileModeChanged?.Invoke(this, new ProfileModeChangedEventArgs(newMode));
            }
            return changed;
        }

        /// <summary>
        /// Initialises (zero-calibrates) the meter of the given context.
        /// </summary>
        public void Calibrate(CalContext meterContext)
        {
            IOManager.Instance.EnqueueSyncCommand(new ContextIOCommand(new MeterCommand(RunType.GrayScale, MeterCommandTypes.Initialize), meterContext));
        }

        /// <summary>
        /// Both meters read the white and primaries together, then the matrix is made.
        /// </summary>
        public void SinglePassCreation()
        {
            ContextIOCommand read = new ContextIOCommand(new MeterCommand(RunType.Gamut, MeterCommandTypes.ReadWhiteAndPrimaries),
                new CalContext[] { ReferenceContext, TargetContext });
            IOManager.Instance.EnqueueSyncCommand(read);
            CreateAfter(read);
        }

        /// <summary>
        /// The reference meter reads first, then the target meter, then the matrix is made.
        /// </summary>
        public void DualPassCreation()
        {
            IOManager.Instance.EnqueueSyncCommand(new ContextIOCommand(new MeterCommand(RunType.Gamut, MeterCommandTypes.ReadWhiteAndPrimaries), ReferenceContext));
            ContextIOCommand targetRead = new ContextIOCommand(new MeterCommand(RunType.Gamut, MeterCommandTypes.ReadWhiteAndPrimaries), TargetContext);
            IOManager.Instance.EnqueueSyncCommand(targetRead);
            CreateAfter(targetRead);
        }

        private void CreateAfter(ContextIOCommand lastRead)
        {
            MeterProfile profile = CurrentProfile;
            ThreadPool.QueueUserWorkItem(state =>
            {
                lastRead.WaitHandle.WaitOne();
                if (!TargetContext.IOCancled && !ReferenceContext.IOCancled)
                {
                    profile.CreateMatrixFromMeasures(ReferenceContext.Data, TargetContext.Data, profile.ModeUsed);
                }
            });
        }

        protected override void DisposeManaged()
        {
            TheAppContext.TheContextManager.RemoveContext(ReferenceContext);
            TheAppContext.TheContextManager.RemoveContext(TargetContext);
            base.DisposeManaged();
        }
    }
}
