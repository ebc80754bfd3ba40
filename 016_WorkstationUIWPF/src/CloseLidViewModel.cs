/*
 * Detects and selects the measuring meter for a calibration step. Construction starts a background
 * scan, and its outcome is written to MetersFound. Each write to MetersFound runs
 * OnMeterDetectionResultChanged, which picks a response from the platform's CalContextManager into
 * MeterResponse and announces the choice through the event aggregator. The user's continue choice
 * either probes USB and serial ports for the external meter named by MeterDescription, or drops
 * external responses and settles on the built-in meter. While both meters are reported, a WMI
 * watcher listens for USB removals and clears the external flag on the UI thread.
 */
using Cal.CalIO;
using CalAppPlatform;
using hpdca.ux.Common;
using hpdca.ux.Events;
using hpdca.ux.Extensions;
using hpdca.ux.Tune;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using WorkstationUI_Model;
using WorkstationUI_WPF.peltavan.Models;

namespace WorkstationUI_WPF
{
    public class CloseLidViewModel : NotifyPropertyChangedBase, ICloseLidViewModel
    {
        /// <summary>
        /// The three command fields start null; each command property creates its command on first
        /// read and returns the same instance afterwards.
        /// </summary>
        ICommand cancelCalibrationCommand;
        ICommand testSoundCommand;
        ICommand continueCalibrationCommand;
        private MeterDetectionResult meterDetectionResult;
        private readonly WorkstationMainContext platform;
        public ICommand CancelCalibrationCommand { get {
            return cancelCalibrationCommand ?? (cancelCalibrationCommand = new DelegateCommand(OnCancelCalibration));
        } }
        public ICommand TestSoundCommand { get {
            return testSoundCommand ?? (testSoundCommand = new DelegateCommand(() => OnTestSound(), () => CanPlayTestSound()));
        } }
        public ICommand ContinueCalibrationCommand { get {
            return continueCalibrationCommand ?? (continueCalibrationCommand = new DelegateCommand<object>(param => OnContinueCalibration(param)));
        } }

        /// <summary>
        /// Created by BeginMonitoringDeviceDisconnected and cancelled by
        /// StopMonitoringDeviceDisconnected, which ends the wait loop in WaitDeviceEventOrCancel;
        /// it stays null until monitoring has begun once.
        /// </summary>
        private CancellationTokenSource cancelationSource = null;

        public MeterDetectionResult MetersFound
        {
            get
            {
                return meterDetectionResult;
            }

            private set
            {
                // OnMeterDetectionResultChanged is the change callback, so assigning this property
                // is what drives meter selection, event publishing and disconnect monitoring.
                UpdateProperty(ref meterDetectionResult, value, OnMeterDetectionResultChanged, nameof(MetersFound));
            }
        }

        /// <summary>
        /// Null until a meter is chosen by SelectMeter or the change handler; OnCancelCalibration
        /// sets it to Unsupported.
        /// </summary>
        public CalMeterCategory? SelectedMeterType { get; private set; }

        public CloseLidViewModel(WorkstationMainContext platform)
        {
            this.platform = platform;
            // Maps external meter type IDs to their display descriptions. OnContinueCalibration
            // and ScanExternalMetersHardware search it by value (_MeterDescription) to get back
            // the type ID.
            _SupportedExternalMeters = new Dictionary<int, string>()
            {
                { 35, "PR-705" },
                { 36, "PR-715" },
                { 52, "PR-701" },
                { 59, "C6" },
                { 69, "PR-740" },
                { 75, "CR-250" },
                { 85, "PR-730/735" },
            };
            _bInternalMeterFound = false;
            // The default description is one of the dictionary values, so the reverse lookup
            // yields a real type ID until MeterDescription is changed.
            _MeterDescription = "C6";
            // ScanMetersHardware is async void: the constructor returns after MetersFound becomes
            // InProgress, and the scan result arrives later.
            ScanMetersHardware();
        }

        public bool bInternalMeterFound
        {
            get { return _bInternalMeterFound; }
            set { _bInternalMeterFound = value; }
        }
        bool _bInternalMeterFound;

        public string CurrentMeterSelection
        {
            get { return _CurrentMeterSelection; }
            set { _CurrentMeterSelection = value; }
        }
        string _CurrentMeterSelection;

        /// <summary>
        /// Succeeds only when the detection flags include the category and the context holds a
        /// response of that category; otherwise it returns false and changes nothing. Example: with
        /// MetersFound equal to BuildInMeterFound, asking for External fails at the flag check.
        /// </summary>
        public bool SelectMeter(CalMeterCategory category, bool calibrateSensor = false)
        {
            if (ValidateMeterPresent(MetersFound, category))
            {
                var index = GetMeterResponseIndex(platform.CalContextManager, category);
                if (index != -1)
                {
                    // select the meter in this context so we'll reference the other 2 values
                    platform.CalContextManager.MeterResponse = platform.CalContextManager.ConnectedMeterResponses[index];
                    SelectedMeterType = category;

                    if (calibrateSensor)
                    {
                        // ignore the external meter
                        MetersFound |= MeterDetectionResult.IgnoreExternal;
                    }

                    return true;
                }
            }
            return false;
        }

        public void ReleaseMeters()
        {
            // The null-conditional passes null when there is no platform, and
            // RemoveDisconnectableMeters then does nothing.
            RemoveDisconnectableMeters(platform?.CalContextManager);
        }

        public void SetMeterMode(int edr_id)
        {
            // Only acts when an external meter is selected and its type equals MeterC6ZmlTypeId.
            // The mode is the supported mode whose Value equals edr_id; an unknown id leaves the
            // current mode as it is.
            if (SelectedMeterType == CalMeterCategory.External && platform.CalContextManager.MeterResponse.Meter.MeterTypeID == MeterHardwareResponse.MeterC6ZmlTypeId)
            {
                MeterMode mode = platform.CalContextManager.MeterResponse.Meter.SupportedMeterModes.FirstOrDefault(i => i.Value == edr_id);
                if (mode != null)
                    platform.CalContextManager.MeterResponse.Meter.MeterMode = mode;
            }
        }

        void OnCancelCalibration()
        {
            // Disconnect monitoring is stopped before the cancel event is published, so no removal
            // callback can change MetersFound afterwards.
            StopMonitoringDeviceDisconnected();
            SelectedMeterType = CalMeterCategory.Unsupported;
            EventAggregator.Instance.Publish(new CancelCalibrationEvent());
        }

        void UpdateCommandCanExecuteHandler(ICommand command)
        {
            ((DelegateCommand)command).RaiseCanExecuteChanged();
        }

        void OnTestSound()
        {
            // Raising CanExecute right after starting playback disables the button, because
            // CanPlayTestSound is false while a tune plays. The completion callback raises it
            // again to re-enable the button.
            TuneLibrary.Play(TuneTone.SteadyTone, () =>
            {
                UpdateCommandCanExecuteHandler(TestSoundCommand);
            });
            UpdateCommandCanExecuteHandler(TestSoundCommand);
        }

        bool CanPlayTestSound() { return !TuneLibrary.IsPlaying; }

        void OnMeterDetectionResultChanged(MeterDetectionResult arg)
        {
            Trace.TraceInformation($"....hardware scanning completed. detected={arg}");

            // Every change first tears down any running disconnect watcher; only the
            // BothMetersPresent branch starts a new one.
            StopMonitoringDeviceDisconnected();

            // The BuildIn and External branches compare with equality, so a value carrying extra
            // flags (for example after IgnoreExternal is OR'ed in) matches neither. It reaches the
            // HasFlag test or no branch.
            if (MetersFound == MeterDetectionResult.BuildInMeterFound)
            {
                var index = GetMeterResponseIndex(platform.CalContextManager, CalMeterCategory.BuildIn);
                if (index != -1)
                {
                    platform.CalContextManager.MeterResponse = platform.CalContextManager.ConnectedMeterResponses[index];
                    SelectedMeterType = CalMeterCategory.BuildIn;

                    EventAggregator.Instance.Publish(new ChangeMeterInContextEvent(MeterType.Buildin));
                }
            }
            else if (MetersFound.HasFlag( MeterDetectionResult.InternalMeterFoundLookingForExternalMeter))
            {
                // only the internal meter was found; nothing to select yet
            }
            else if (MetersFound == MeterDetectionResult.ExternalMeterFound)
            {
                var index = GetMeterResponseIndex(platform.CalContextManager, CalMeterCategory.External);
                if (index != -1)
                {
                    platform.CalContextManager.MeterResponse = platform.CalContextManager.ConnectedMeterResponses[index];
                    SelectedMeterType = CalMeterCategory.External;

                    // The event gets the meter's numeric type ID cast straight to MeterType. The
                    // built-in branch passes MeterType.Buildin instead.
                    EventAggregator.Instance.Publish(new ChangeMeterInContextEvent((MeterType)platform.CalContextManager.MeterResponse.Meter.MeterTypeID));
                }
            }
            else if (MetersFound == MeterDetectionResult.BothMetersPresent)
            {
                BeginMonitoringDeviceDisconnected();
            }
        }

        void OnContinueCalibration(object arg)
        {
            // The argument is compared case-insensitively through ToLower. The wait cursor covers
            // the enumeration, which runs synchronously on the calling thread.
            if (arg != null && arg.ToString().ToLower() == "external" && _MeterDescription != "None")
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // FirstOrDefault on the dictionary returns a default pair when no value matches,
                // giving type ID 0. That ID matches none of the serial-probe cases in
                // EnumerateSupportedMetersExternal.
                int meterTypeId = _SupportedExternalMeters.FirstOrDefault(x => x.Value == _MeterDescription).Key;
                var ext_meter = EnumerateSupportedMetersExternal(platform.CalContextManager, meterTypeId);
                MetersOfInterest.ToList().AddRange(ext_meter);

                Mouse.OverrideCursor = null;
            }

            if (arg != null && arg.ToString().ToLower() == "external")
            {
                // Set whether or not enumeration found anything. The change handler then selects a
                // meter only if the context holds a response of the External category.
                MetersFound = MeterDetectionResult.ExternalMeterFound;
            }
            else
            {
                // Any argument other than "external", null included, removes external responses
                // first, so the built-in branch of the change handler finds the built-in response.
                RemoveDisconnectableMeters(platform?.CalContextManager);
                MetersFound = MeterDetectionResult.BuildInMeterFound;
            }
        }

        async void ScanMetersHardware()
        {
            // start by setting the value as InProgress to show progress
            MetersFound = MeterDetectionResult.InProgress;

            if (platform == null)
            {
                MetersFound = MeterDetectionResult.NoMetersFound;
            }
            else
            {
                // When the view model is built on the UI thread, the await resumes there, so the
                // setter and its handler run on that thread.
                MetersFound = await InitializeMetersTask(platform.CalContextManager);
            }

        }

        async void ScanExternalMetersHardware()
        {
            MetersFound = MeterDetectionResult.InternalMeterFoundLookingForExternalMeter;

            // Same reverse lookup as in OnContinueCalibration; an unmatched description yields
            // type ID 0.
            int meterTypeId = _SupportedExternalMeters.FirstOrDefault(x => x.Value == _MeterDescription).Key;
            MetersFound = await InitializeExternalMetersTask(platform.CalContextManager, meterTypeId);
        }

        private CalMeter _selectedMeter;
        public CalMeter SelectedMeter
        {
            get { return _selectedMeter; }
            set { _selectedMeter = value; }
        }

        private IEnumerable<CalMeter> _MetersOfInterest;
        public IEnumerable<CalMeter> MetersOfInterest
        {
            get { return _MetersOfInterest; }
            private set { _MetersOfInterest = value; }
        }

        private Dictionary<int, string> _SupportedExternalMeters;
        public Dictionary<int, string> SupportedExternalMeters
        {
            get { return _SupportedExternalMeters; }
            private set { _SupportedExternalMeters = value; }
        }

        private string _MeterDescription;
        public string MeterDescription
        {
            get { return _MeterDescription; }
            set { _MeterDescription = value; }
        }

        /// <summary>
        /// Runs the enumeration on a thread-pool task. If any enumerated meter is built in, it sets
        /// bInternalMeterFound and returns InternalMeterFoundLookingForExternalMeter. Otherwise the
        /// result stays InProgress and is mapped to NoMetersFound. BuildInMeterFound itself is
        /// never returned.
        /// </summary>
        private async Task<MeterDetectionResult> InitializeMetersTask(ContextManager contextManager)
        {
            return await Task<MeterDetectionResult>.Factory.StartNew(() =>
            {
                Stopwatch watch = new Stopwatch();
                watch.Start();
                MeterDetectionResult result = MeterDetectionResult.InProgress;

                // look for the internal meter first
                var meters = EnumerateSupportedMeters(contextManager);
                // MetersOfInterest is assigned from the background task.
                MetersOfInterest = meters;
                if (meters.Any(m => CalSupportedMeters.IsBuildInMeter(m.MeterTypeID)))
                {
                    result = MeterDetectionResult.BuildInMeterFound;
                }

                if (result == MeterDetectionResult.BuildInMeterFound)
                {
                    bInternalMeterFound = true;

                    result = MeterDetectionResult.InternalMeterFoundLookingForExternalMeter;
                }

                watch.Stop();

                return result == MeterDetectionResult.InProgress
                    ? MeterDetectionResult.NoMetersFound
                    : result;
            });
        }
        /// <summary>
        /// Starts from InternalMeterFoundLookingForExternalMeter and moves to ExternalMeterFound
        /// only if some enumerated meter is classified as external. With the default meterTypeId of
        /// -1 the enumeration is empty and the starting value is returned.
        /// </summary>
        private async Task<MeterDetectionResult> InitializeExternalMetersTask(ContextManager contextManager, int meterTypeId = -1)
        {
            return await Task<MeterDetectionResult>.Factory.StartNew(() =>
            {
                Stopwatch watch = new Stopwatch();
                watch.Start();
                MeterDetectionResult result = MeterDetectionResult.InternalMeterFoundLookingForExternalMeter;

                // look for the external meter
                var ext_meter = EnumerateSupportedMetersExternal(contextManager, meterTypeId);
                MetersOfInterest.ToList().AddRange(ext_meter);
                if (ext_meter.Any(m => CalSupportedMeters.IsExternalMeter(m.MeterTypeID)))
                {
                    result = MeterDetectionResult.ExternalMeterFound;
                }

                watch.Stop();

                return result == MeterDetectionResult.InProgress 
                    ? MeterDetectionResult.NoMetersFound 
                    : result;
            });
        }

        /// <summary>
        /// Raised by the WMI watcher off the UI thread. It scans the deleted instance's property
        /// values for the USB identifier string and stops at the first match.
        /// </summary>
        private void DeviceRemovedEvent(object sender, EventArrivedEventArgs e)
        {
            if (e.NewEvent["TargetInstance"] is ManagementBaseObject record)
            {
                foreach (var item in record.Properties)
                {
                    string value = item.Value?.ToString();
                    if (!String.IsNullOrEmpty(value))
                    {
                        // device disconnected
                        if (value.Contains("VID_0765&PID_5020"))
                        {
                            // remove the external meter so we can pick up the new internal meter
                            Action action = new Action(() =>
                            {
                                // The HasFlag guard makes the XOR clear the ExternalMeterFound
                                // bits rather than set them. The assignment runs on the UI thread,
                                // and its change handler stops this watcher.
                                if (MetersFound.HasFlag(MeterDetectionResult.ExternalMeterFound))
                                {
                                    MetersFound ^= MeterDetectionResult.ExternalMeterFound;
                                }
                            });
                            action.OnUIThread();
                            break;
                        }
                    }
                }
            }
        }

        private ManagementEventWatcher meterDisconnectWatcher;
        /// <summary>
        /// Callable before monitoring has ever started: both null checks skip work that has nothing
        /// to act on.
        /// </summary>
        private void StopMonitoringDeviceDisconnected()
        {
            if (meterDisconnectWatcher != null)
            {
                meterDisconnectWatcher.Stop();
                meterDisconnectWatcher.EventArrived -= DeviceRemovedEvent;
            }

            if (cancelationSource != null)
            {
                cancelationSource.Cancel();
            }
        }

        private void BeginMonitoringDeviceDisconnected()
        {
            // The returned task is not awaited; the watcher and token source are created inside
            // the started task rather than on the calling thread.
            Task.Factory.StartNew(async () =>
            {
                cancelationSource = new CancellationTokenSource();
                // WITHIN 2 makes WMI poll every two seconds for deletions of USB
                // controller-to-device associations.
                meterDisconnectWatcher = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM __InstanceDeletionEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_USBControllerdevice'"));
                meterDisconnectWatcher.EventArrived += DeviceRemovedEvent;
                meterDisconnectWatcher.Start();

                await WaitDeviceEventOrCancel(cancelationSource.Token);
            });
        }

        /// <summary>
        /// Polls the token every 100 ms on its own task. The loop leaves only when cancellation is
        /// requested, which StopMonitoringDeviceDisconnected does.
        /// </summary>
        private async Task WaitDeviceEventOrCancel(CancellationToken token)
        {
            await Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    try
                    {
                        Thread.Sleep(100);
                        token.ThrowIfCancellationRequested();
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                }
            });
        }

        private static IEnumerable<CalMeter> EnumerateSupportedMetersExternal(ContextManager context, int meterTypeId = -1)
        {
            List<CalMeter> list = new List<CalMeter>();
            bool found = false;
            // GetMetersUSB refreshes ConnectedMeterResponses before the search for a matching type
            // ID.
            context.GetMetersUSB();

            MeterHardwareResponse[] usb_meters = context.ConnectedMeterResponses;
            // With meterTypeId -1 no USB match is attempted, and the switch below falls to default, so
            // the result is empty.
            if (meterTypeId != -1)
            {
                foreach (MeterHardwareResponse hw in usb_meters)
                {
                    if (hw.Meter.MeterTypeID == meterTypeId) found = true;
                }
            }
            if (found)
            {
                // Returns every non-simulated response in the context, which can include the
                // built-in meter, not only the one matching the type ID.
                list.AddRange(GetRealMeters(context.ConnectedMeterResponses.ToList()));
                return list;
            }

            if (!found)
            {
                MeterHardwareResponse[] serialMeters = new MeterHardwareResponse[0];
                // Only these type IDs are probed on serial ports; any other type ID returns an empty
                // list.
                switch (meterTypeId)
                {
                    case 32:
                    case 35://PR-705
                    case 36://PR-715
                    case 39:
                    case 52://PR-701
                    case 69://PR-740
                    case 74:
                    case 75://CR-250
                    case 85://PR-730/735
                    case 86:
                        {
                            foreach (var port_name in SerialPort.GetPortNames())
                            {
                                try
                                {
                                    // Drops the first three characters of the port name, such as
                                    // "COM" in "COM4", leaving "4". A failed parse leaves port 0.
                                    // A name shorter than three characters throws, and the catch
                                    // logs it and moves to the next port.
                                    string s_port = port_name.Substring(3);
                                    int port = 0;
                                    Int32.TryParse(s_port, out port);

                                    // Every type ID reaching this switch case maps to a nonzero
                                    // mask, so each port is queried.
                                    int manufacturerMask = GetManufacturerMask(meterTypeId);
                                    if (manufacturerMask != 0)
                                    {
                                        serialMeters = context.GetMetersSerial(manufacturerMask, port);
                                    }

                                    foreach (var hw in serialMeters)
                                    {
                                        if (hw.Meter.MeterTypeID == meterTypeId)
                                        {
                                            found = true;
                                            break;
                                        }
                                    }
                                    // The search stops at the first port that reports a matching
                                    // meter, so serialMeters holds only that port's responses.
                                    if (found)
                                        break;
                                }
                                catch (Exception e)
                                {
                                    AppLogger.WriteExceptionMessage(e);
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
                if (found)
                {
                    // Adds every non-simulated response from that port's query, not only the one
                    // with the requested type ID.
                    list.AddRange(GetRealMeters(serialMeters.ToList()));
                }
            }

            return list;
        }

        /// <summary>
        /// Maps external meter type IDs to the bitmask passed to GetMetersSerial; any ID not listed
        /// gives 0.
        /// </summary>
        private static int GetManufacturerMask(int meterTypeId)
        {
            int manufacturerMask = 0;
            switch (meterTypeId)
            {
                case 32:
                case 39:
                    manufacturerMask = 0x20;
                    break;
                case 35://PR-705
                case 36://PR-715
                case 52://PR-701
                    manufacturerMask = 0x100;
                    break;
                case 69://PR-740
                    manufacturerMask = 0x10000;
                    break;
                case 74:
                case 75://CR-250
                case 86:
                    manufacturerMask = 0x80000;
                    break;
                case 85://PR-730/735
                    manufacturerMask = 0x800000;
                    break;
                default:
                    break;
            }

            return manufacturerMask;
        }

        private static IEnumerable<CalMeter> EnumerateSupportedMeters(ContextManager context)
        {
            // External responses are removed before the GetMetersHP refresh, so earlier scans
            // leave no external responses in the result.
            RemoveDisconnectableMeters(context);
            context.GetMetersHP();


            // include only real (non-simulated) meters
            var list = new List<CalMeter>();
            list.AddRange(GetRealMeters(context.ConnectedMeterResponses.ToList()));


            return list;
        }

        /// <summary>
        /// A lazy iterator: the filter runs when the sequence is enumerated. Each caller here
        /// enumerates it at once through AddRange.
        /// </summary>
        private static IEnumerable<CalMeter> GetRealMeters(List<MeterHardwareResponse> responses)
        {
            foreach (var item in responses)
            {
                if (!item.Meter.IsSimulated)
                {
                    yield return item.Meter;
                }
            }
        }

        private static void RemoveDisconnectableMeters(ContextManager context)
        {
            if (context != null)
            {
                // for a fresh scan remove previously added external meters
                var responses = context.ConnectedMeterResponses.ToList();
                foreach (var response in responses)
                {
                    if (!response.IsSimulated && CalSupportedMeters.IsExternalMeter(response.Meter.MeterTypeID))
                    {
                        context.RemoveMeter(response);
                    }
                }
            }
        }

        /// <summary>
        /// Classifies each response by its meter's type ID and returns the array index of the first
        /// one in the category, or -1 when none matches.
        /// </summary>
        private static int GetMeterResponseIndex(ContextManager context, CalMeterCategory category)
        {
            var response = context.ConnectedMeterResponses.FirstOrDefault(i => CalSupportedMeters.GetSupportedMeterCategory(i.Meter.MeterTypeID) == category);
            if (response != null)
            {
                return Array.IndexOf(context.ConnectedMeterResponses, response);
            }
            return -1;
        }

        /// <summary>
        /// Uses HasFlag, so combined detection values still pass. Example: BuildIn succeeds
        /// whenever the BuildInMeterFound bits are set. Any category other than BuildIn or External
        /// returns false.
        /// </summary>
        private static bool ValidateMeterPresent(MeterDetectionResult result, CalMeterCategory category)
        {
            switch (category)
            {
                case CalMeterCategory.BuildIn:
                    return result.HasFlag(MeterDetectionResult.BuildInMeterFound);
                case CalMeterCategory.External:
                    return result.HasFlag(MeterDetectionResult.ExternalMeterFound);
                default:
                    return false;
            }
        }
    }

}
