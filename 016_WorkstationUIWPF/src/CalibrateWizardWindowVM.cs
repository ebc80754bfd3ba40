/*
 * Drives the calibration wizard window: a view model that maps the current wizard step to a XAML
 * page, binds each loaded page to a view model, and holds the editable calibration targets for the
 * selected monitor profile. Requests arrive both as ICommand calls from the pages and as events
 * from EventAggregator. A calibrate request builds Targets from a preset, picks a calibration
 * controller (possibly after a blocking meter-choice prompt) and runs its PreCalibration; the
 * begin commands then start the platform calibration or the sensor measurements after a 100 ms
 * delay. Completion callbacks hand results back to the controller, including a two-stage
 * external-then-built-in sensor flow. Gamut, gamma, brightness and description properties are
 * computed views over Targets, re-raised whenever Targets or its own properties change, and the
 * calibrationController field is the state shared by all these paths.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Threading;

using Cal.CalIO;
using LansaVex;
using CalAppPlatform;
using ClientPlatform;
using WorkstationUI_WPF.peltavan;
using WorkstationUI_WPF.peltavan.Models;
using WorkstationUI_WPF.peltavan.ViewModels;
using WorkstationUI_WPF.peltavan.Events;
using WorkstationUI_WPF.peltavan.Views;
using XmlDB;
using hpdca.ux.Common;
using WorkstationUI_Model;
using WorkstationUI_WPF.Controls;
using hpdca.ux.Events;
using hpdca.ux.Extensions;
using static hpdca.ux.Extensions.ActionExtentions;

namespace WorkstationUI_WPF
{
    public partial class CalibrateWizardWindowVM : 
        ICalibrationWindowViewModel, INotifyPropertyChanged, IDisposable,
        IHandleEvent<CurrentPresetChangedEvent>, IHandleEvent<CalibrateRequestEvent>,
        IHandleEvent<CancelCalibrationEvent>, IHandleEvent<BeginCalibrationEvent>,
        IHandleEvent<SensorCalibrationEvent>, IHandleEvent<RenamePresetRequestEvent>
    {
        public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Names of the current monitor's profiles, rebuilt by update_profile_names; as a HashSet
		/// it keeps a single entry when two profiles share a name.
		/// </summary>
		HashSet<string> profileNames = new HashSet<string>();
        /// <summary>
        /// Lookup tables from localized display strings to target values, filled once in the
        /// constructor; pages bind to them through the Available* properties, and the Selected*
        /// properties find their entries by the same localized keys.
        /// </summary>
        Dictionary<string, GamutPrimarySet> availableGamuts;
        Dictionary<string, WhitePointTargets> availableWhitePoints;
        Dictionary<string, IGammaFormula> availableGamma;

        /// <summary>
        /// Backing fields for the command properties below; each command is created on first read
        /// and the same instance is returned afterwards.
        /// </summary>
        ICommand frameContentLoadedCommand;
        ICommand selectMonitorCommand;
        ICommand closeAppCommand;
        ICommand showCalibrationToolCommand;
        ICommand backCommand;
        ICommand findMeterCommand;
        ICommand beginCalibrationCommand;
        ICommand beginSersorCalibrationCommand;

        /// <summary>
        /// Relative URI of the page shown in the wizard frame; it is set only from the CurrentStep
        /// setter.
        /// </summary>
        Uri currentView;
        WizardSteps currentStep;
        /// <summary>
        /// Step that was current before the last CurrentStep change; OnBack returns to it.
        /// </summary>
        WizardSteps lastStep;
        /// <summary>
        /// Target set being edited; while it is held, its PropertyChanged is subscribed to
        /// Targets_PropertyChanged, as managed by the Targets setter.
        /// </summary>
        ICalibrationTargetSet targets;
        IMonitorProfileDBStore selectedProfile;
        string calibrationProgressStatusMessage;
        string calibrationErrorMessage;
        bool showCaption;
        bool isMeterScanningInProgress;
        bool isCalibrationInProgress;
        bool isCloseLidPromptShown;
        bool isCustomGamma;
        ICloseLidViewModel closeLidViewModel;
        /// <summary>
        /// Controller for the running calibration: it is replaced on each CalibrateRequestEvent, is
        /// null when the user dismissed the meter prompt, and is disposed and cleared by OnBack.
        /// </summary>
        ICalibrationController calibrationController;

        /// <summary>
        /// Formula instances handed out as values of availableGamma; index i here is the object
        /// stored under the i-th key added in the constructor.
        /// </summary>
        IGammaFormula[] gammasAvail = new IGammaFormula[]
        {
            new GammaPower() { Exponent = 2.2 },
            new GammaPower() { Exponent = 2.4 },
            new GammaPower() { Exponent = 2.6 },
            new Gamma_sRGB(),
            new Gamma_ITU1886(),
            new GammaPower() { Exponent = 2.2 },      // must be last default gamma
            new GammaDICOM() };


        /// <summary>
        /// Application context used for platform calibration, brightness levels and the cal context
        /// manager.
        /// </summary>
        readonly WorkstationMainContext platform;
        /// <summary>
        /// Chromaticity (x, y) of the display's native red, green and blue primaries, read from
        /// factory data in the constructor; they stay null when that data has three readings or
        /// fewer.
        /// </summary>
        Vector? nativeRPos;
        Vector? nativeGPos;
        Vector? nativeBPos;

        /// <summary>
        /// initializes a new instance of the CalibrateWizardWindowVM class.
        /// </summary>
        public CalibrateWizardWindowVM(WorkstationMainContext platform)
        {
            this.platform = platform;
            // MonObserver comes from the bootstrapper, so it must exist before this constructor
            // runs; changes to its CurrentMonitor drive SelectedProfile and the profile name list.
            MonObserver = Platform.WSC_BootStrapper.MonitorObserver;
            MonObserver.PropertyChanged += MonObserver_PropertyChanged;

            // Registers this instance with the aggregator so that published events reach the
            // Handle methods below.
            EventAggregator.Instance.Subscribe(this);

            availableGamuts = new Dictionary<string, GamutPrimarySet>();
            // Keys are localized strings, so Dictionary.Add throws ArgumentException if two of
            // them localize to the same text. sRGB and BT.709 both map to Rec709_sRGB; the
            // Selected* properties tell them apart through Targets.Intent.
            availableGamuts.Add(CalAppPlatform.Localizer.LOC("sRGB"), GamutPrimarySet.Rec709_sRGB);
            availableGamuts.Add(CalAppPlatform.Localizer.LOC("AdobeRGB"), GamutPrimarySet.Adobe);
            availableGamuts.Add(CalAppPlatform.Localizer.LOC("BT.709"), GamutPrimarySet.Rec709_sRGB);
            availableGamuts.Add(CalAppPlatform.Localizer.LOC("DCI P3"), GamutPrimarySet.DCI_P3);
            // Native gamut is stored with a null value; the SelectedGamut setter reads a null
            // Value as UseNativeGamut.
            availableGamuts.Add(CalAppPlatform.Localizer.LOC("Gamut_Native"), null);
            availableGamuts.Add(CalAppPlatform.Localizer.LOC("Custom"), GamutPrimarySet.Custom);


            availableWhitePoints = new Dictionary<string, WhitePointTargets>();
            availableWhitePoints.Add(CalAppPlatform.Localizer.LOC("D50"), WhitePointTargets.D50);
            availableWhitePoints.Add(CalAppPlatform.Localizer.LOC("D55"), WhitePointTargets.D55);
            availableWhitePoints.Add(CalAppPlatform.Localizer.LOC("D65"), WhitePointTargets.D65);
            availableWhitePoints.Add(CalAppPlatform.Localizer.LOC("DCI_White"), WhitePointTargets.D_Cinema);
            availableWhitePoints.Add(CalAppPlatform.Localizer.LOC("Custom_White"), WhitePointTargets.Custom);

            availableGamma = new Dictionary<string, IGammaFormula>();
            availableGamma.Add(CalAppPlatform.Localizer.LOC("gamma_22"), gammasAvail[0]);
            availableGamma.Add(CalAppPlatform.Localizer.LOC("gamma_24"), gammasAvail[1]);
            availableGamma.Add(CalAppPlatform.Localizer.LOC("gamma_26"), gammasAvail[2]);
            availableGamma.Add(CalAppPlatform.Localizer.LOC("gamma_sRGB"), gammasAvail[3]);
            availableGamma.Add(CalAppPlatform.Localizer.LOC("gamma_BT1886"), gammasAvail[4]);
            // The custom key gets gammasAvail[5], a GammaPower instance of its own rather than the
            // gamma_22 object, so changing its Exponent leaves the gamma_22 entry at 2.2.
            availableGamma.Add(CalAppPlatform.Localizer.LOC("gamma_Custom"), gammasAvail[5]);
            availableGamma.Add(CalAppPlatform.Localizer.LOC("gamma_DICOM"), gammasAvail[6]);

            // When there is no OEM table, the ?. chain passes null, which leaves the native
            // vertices null.
            ReadNativeGamutVertices(DCD_BIOS_IO.GetOEM_Table()?.DCD_Data);
        }

        #region ICalibrationWindowViewModel
        public WorkstationMainContext Platform
        {
            get
            {
                return platform;
            }
        }

        /// <summary>
        /// Monitor observer taken from the bootstrapper; it is disposed together with this view
        /// model.
        /// </summary>
        public MonitorObserverBase MonObserver { get; private set; }


        public Dictionary<string, GamutPrimarySet> AvailableGamuts
        {
            get
            {
                return availableGamuts;
            }
            private set
            {
                availableGamuts = value;
            }
        }

        public Dictionary<string, WhitePointTargets> AvailableWhitePoints
        {
            get
            {
                return availableWhitePoints;
            }
            private set
            {
                availableWhitePoints = value;
            }
        }

        public Dictionary<string, IGammaFormula> AvailableGamma
        {
            get
            {
                return availableGamma;
            }
            private set
            {
                availableGamma = value;
            }
        }

        /// <summary>
        /// Reads the static settings of WorkstationMainContext, not the instance passed to the
        /// constructor.
        /// </summary>
        public WorkstationSettings AppSettings
        {
            get
            {
                return WorkstationMainContext.AppSettings;
            }
        }

        /// <summary>
        /// Exposed as object; the HashSet raises no change events of its own, so
        /// update_profile_names raises ProfileNames after each rebuild.
        /// </summary>
        public object ProfileNames
        {
            get
            {
                return profileNames;
            }
        }

        public ICommand FrameContentLoadedCommand
        {
            get
            {
                if (frameContentLoadedCommand == null)
                {
                    // The frame passes the loaded page as the command parameter;
                    // FrameContentLoaded decides what the page is bound to.
                    frameContentLoadedCommand = new DelegateCommand<object>(FrameContentLoaded);
                }
                return frameContentLoadedCommand;
            }
        }

        public ICommand SelectMonitorCommand
        {
            get
            {
                if (selectMonitorCommand == null)
                {
                    selectMonitorCommand = new DelegateCommand<object>(OnSelectMonitor);
                }
                return selectMonitorCommand;
            }
        }

        public ICommand ShowCalibrationToolCommand
        {
            get
            {
                if (showCalibrationToolCommand == null)
                {
                    showCalibrationToolCommand = new DelegateCommand(OnShowCalibrationTool);
                }
                return showCalibrationToolCommand;
            }
        }

        public ICommand FindMeterCommand
        {
            get
            {
                if (findMeterCommand == null)
                {
                    findMeterCommand = new DelegateCommand(OnFindMeter);
                }
                return findMeterCommand;
            }
        }

        public ICommand CloseAppCommand
        {
            get
            {
                if (closeAppCommand == null)
                {
                    // The parameter is a nullable restart flag; OnCloseApplication treats null as
                    // false.
                    closeAppCommand = new DelegateCommand<bool?>(OnCloseApplication);
                }
                return closeAppCommand;
            }
        }

        public ICommand BackCommand
        {
            get
            {
                if (backCommand == null)
                {
                    backCommand = new DelegateCommand(OnBack);
                }
                return backCommand;
            }
        }

        public ICommand BeginCalibrationCommand
        {
            get
            {
                if (beginCalibrationCommand == null)
                {
                    beginCalibrationCommand = new DelegateCommand(OnBeginCalibration);
                }
                return beginCalibrationCommand;
            }
        }

        public ICommand BeginSensorCalibrationCommand
        {
            get
            {
                if (beginSersorCalibrationCommand == null)
                {
                    beginSersorCalibrationCommand = new DelegateCommand(OnBeginSensorCalibration);
                }
                return beginSersorCalibrationCommand;
            }
        }

        public WizardSteps CurrentStep
        {
            get
            {
                return currentStep;
            }
            set
            {
                // An equal value is ignored, so setting the current step again neither changes
                // LastStep nor reloads the page.
                if (value != currentStep)
                {
                    // LastStep is taken before the change. Because OnBack assigns LastStep back to
                    // CurrentStep, two Backs in a row swap between two pages. Example: FindMeter,
                    // then Pattern, leaves LastStep = FindMeter; Back shows FindMeter with
                    // LastStep = Pattern; a second Back shows Pattern again.
                    LastStep = currentStep;
                    currentStep = value;
                    // Each step selects the page loaded into the frame; a step value with no
                    // branch here keeps the previous CurrentView.
                    if (value == WizardSteps.Monitor)
                    {
                        CurrentView = new Uri(@"/Controls/WizardMonitorSelect.xaml", UriKind.Relative);
                    }
                    else if (value == WizardSteps.Expert)
                    {
                        CurrentView = new Uri(@"/peltavan/Views/MainWindow.xaml", UriKind.Relative);
                    }
                    else if (value == WizardSteps.FindMeter)
                    {
                        CurrentView = new Uri(@"/Controls/CalibrationPage.xaml", UriKind.Relative);
                    }
                    else if (value == WizardSteps.Pattern)
                    {
                        CurrentView = new Uri(@"/Controls/CalibrationPattern.xaml", UriKind.Relative);
                    }
                    else if (value == WizardSteps.Target)
                    {
                        CurrentView = new Uri(@"/Controls/CalibrationTarget.xaml", UriKind.Relative);
                    }
                    else if (value == WizardSteps.Completed)
                    {
                        CurrentView = new Uri(@"/Controls/CalibrationCompleted.xaml", UriKind.Relative);
                    }
                    else if (value == WizardSteps.Interrupted)
                    {
                        CurrentView = new Uri(@"/Controls/CalibrationInterrupted.xaml", UriKind.Relative);
                    }
                    else if (value == WizardSteps.CalibrationError)
                    {
                        CurrentView = new Uri(@"/Controls/CalibrationError.xaml", UriKind.Relative);
                    }
                    else if (value == WizardSteps.SensorCalibrated)
                    {
                        CurrentView = new Uri(@"/Controls/SensorCalibrationCompleted.xaml", UriKind.Relative);
                    }

                    // Only CurrentStep is raised here; CurrentView and LastStep raise their own
                    // notifications from their setters.
                    OnPropertyChanged(nameof(CurrentStep));
                }
            }
        }

        public Uri CurrentView
        {
            get
            {
                return currentView;
            }
            set
            {
                if (currentView != value)
                {
                    currentView = value;
                    OnPropertyChanged(nameof(CurrentView));
                }
            }
        }

        public bool ShowCaption
        {
            get
            {
                return showCaption;
            }
            set
            {
                if (showCaption != value)
                {
                    showCaption = value;
                    OnPropertyChanged(nameof(ShowCaption));
                }
            }
        }

        public WizardSteps LastStep
        {
            get 
            { 
                return lastStep;
            }

            set
            {
                if (value != lastStep)
                {
                    lastStep = value;
                    OnPropertyChanged(nameof(LastStep));
                }
            }
        }

        public bool IsMeterScanningInProgress
        {
            get
            {
                return isMeterScanningInProgress;
            }
            set
            {
                if (isMeterScanningInProgress != value)
                {
                    isMeterScanningInProgress = value;
                    OnPropertyChanged(nameof(IsMeterScanningInProgress));
                }
            }
        }

        public ICloseLidViewModel CloseLidViewModel
        {
            get
            {
                return closeLidViewModel;
            }
            private set
            {
                // The notification is raised on every set, even when the same instance is assigned
                // again.
                closeLidViewModel = value;
                OnPropertyChanged(nameof(CloseLidViewModel));
            }
        }

        public bool IsCalibrationInProgress
        {
            get
            {
                return isCalibrationInProgress;
            }
            set
            {
                if (isCalibrationInProgress != value)
                {
                    isCalibrationInProgress = value;
                    OnPropertyChanged(nameof(IsCalibrationInProgress));
                }
            }
        }

        public bool IsCloseLidPromptShown
        {
            get
            {
                return isCloseLidPromptShown;
            }
            set
            {
                if (isCloseLidPromptShown != value)
                {
                    isCloseLidPromptShown = value;
                    OnPropertyChanged(nameof(IsCloseLidPromptShown));
                }
            }
        }

        public string CalibrationProgressStatusMessage
        {
            get
            {
                return calibrationProgressStatusMessage;
            }
            set
            {
                // There is no equality check, so every progress string from the C6 measurement
                // raises a notification.
                calibrationProgressStatusMessage = value;
                OnPropertyChanged(nameof(CalibrationProgressStatusMessage));
            }
        }

        public string CalibrationErrorMessage
        {
            get
            {
                return calibrationErrorMessage;
            }
            set
            {
                calibrationErrorMessage = value;
                OnPropertyChanged(nameof(CalibrationErrorMessage));
            }
        }

        public void StartCalibrationSession(IMonitor monitor)
        {
            // With a monitor, the session opens the expert page on that monitor's current profile;
            // assigning SelectedProfile also builds Targets from that profile.
            if (monitor != null)
            {
                SelectedProfile = monitor.CurrentProfile;
                CurrentStep = WizardSteps.Expert;
            }
            else
            {
                // Without a monitor, the user is asked to pick one only when more than one is
                // available; with one or none, the wizard goes straight to the meter step.
                CurrentStep = MonObserver.AvailableMonitors.Count > 1 ? WizardSteps.Monitor : WizardSteps.FindMeter;
            }
        }

        public void Handle(CurrentPresetChangedEvent message)
        {
            // A null preset is ignored. Otherwise the preset is looked up by Id among the current
            // monitor's profiles, and CurrentProfile is reassigned only when a match exists and
            // differs from the profile already set.
            if (message.NewPreset != null)
            {
                IMonitorProfileDBStore newPreset = FindPreset(message.NewPreset.Id);
                if (newPreset != null && !Object.Equals(MonObserver.CurrentMonitor.CurrentProfile, newPreset))
                {
                    MonObserver.CurrentMonitor.CurrentProfile = newPreset;
                }
            }
        }

        // from calibration model to calibration wizard model targets.
        public void Handle(CalibrateRequestEvent message)
        {
            var preset = message.Preset;
            // Targets are converted from the preset against the current profile's targets. A null
            // preset clears Targets, which also detaches Targets_PropertyChanged.
            this.Targets = preset != null ? CalibrateWizardWindowAdapter.ToCalibrationTargets(preset, Platform.WSC_BootStrapper.MonitorObserver.CurrentMonitor.CurrentProfile.CurrentProfileTargets) : null;

            // GetCalibrationController may block on the meter prompt until the user chooses. A
            // null result means neither the built-in nor the external meter was chosen; the
            // previous controller reference is overwritten in either case.
            this.calibrationController = GetCalibrationController(Platform);
            if (calibrationController != null)
            {
                this.calibrationController.PreCalibration();
            }
            else
            {
                AppLogger.WriteDebugMessage(UI_IO_DebugDevice.Pattern, $"Failed to create Calibration Controller. Most likely operation canceled by user. Model='{SystemBoardInfo.ModelNumber}', Manufacturer='{SystemBoardInfo.Manufacturer}'");
            }
        }

        public void Handle(CancelCalibrationEvent message)
        {
            // Does nothing when no controller exists, for example after OnBack or after a
            // dismissed meter prompt.
            this.calibrationController?.CancelCalibration();
        }

        public void Handle(BeginCalibrationEvent message)
        {
            // Takes the same path as the page's begin button, so both start the platform
            // calibration after the same delay.
            this.BeginCalibrationCommand.Execute(null);
        }

        public void Handle(SensorCalibrationEvent message)
        {
            // Starts the built-in AMS sensor measurement, which reports to
            // OnCalibrationSensorAMSMeterMeasureComplete. StartAMSSensorMeasurements throws
            // InvalidOperationException when the connected meter is not the Katana type, and that
            // exception propagates out of this handler.
            var calContext = StartAMSSensorMeasurements(Platform.CalContextManager, null, (o) => OnCalibrationSensorAMSMeterMeasureComplete(o));
            // Only a CalibrationControllerBuildInMeterExt controller is given the new context, so
            // that its cancel can reach this measurement.
            if (this.calibrationController is CalibrationControllerBuildInMeterExt cCont)
            {
                cCont.SetCalContextForCancelation(calContext);
            }
        }

        public void Handle(RenamePresetRequestEvent message)
        {
            // SingleOrDefault throws InvalidOperationException if two profiles share the ID; when
            // nothing matches, no profile is renamed.
            var preset = MonObserver.CurrentMonitor.Profiles.SingleOrDefault(i => i.ProfileID == message.PresetId);
            if (preset != null)
            {
                preset.Rename(message.NewName);
            }
        }
        #endregion

        void FrameContentLoaded(object arg)
        {
            // A null page argument binds nothing.
            if (arg != null)
            {
                if (arg is MainWindow view)
                {
                    // The expert page gets its own view model, built from the current monitor's
                    // profiles and current profile ID, instead of this one; RecommendedBrightness
                    // is null unless the platform reports exactly four levels.
                    MainWindowViewModel viewModel = new MainWindowViewModel(CalibrateWizardWindowAdapter.ToColorPresets(Platform.WSC_BootStrapper.MonitorObserver.CurrentMonitor.Profiles), Platform.WSC_BootStrapper.MonitorObserver.CurrentMonitor.CurrentProfile.ProfileID)
                    {
                        RecommendedBrightness = GetPlatformBrightness()
                    };

                    // Native primaries missing from the factory data are passed as zero vectors
                    // (0, 0).
                    viewModel.UpdateNativeGamutVertices(nativeRPos ?? new Vector(), nativeGPos ?? new Vector(), nativeBPos ?? new Vector());

                    BindPageViewModel(arg as FrameworkElement, viewModel);
                }
                else if (arg is CalibrationPattern pattern)
                {
                    // The pattern page is given Platform before its DataContext is bound to this
                    // view model.
                    pattern.Platform = Platform;
                    BindPageViewModel(pattern, this);
                }
                else
                {
                    // Every other page binds to this view model; an argument that is not a
                    // FrameworkElement becomes null here and is skipped by BindPageViewModel.
                    BindPageViewModel(arg as FrameworkElement, this);
                }
            }
        }

        void OnCloseApplication(bool? restart)
        {
            EventAggregator.Instance.Publish(new CloseAppRequestEvent(restart ?? false));
        }

        void OnSelectMonitor(object arg)
        {
            // When the parameter is an element, its window is moved onto the current monitor; the
            // step change to Expert happens in either case.
            var view = arg as DependencyObject;
            if (view != null)
            {
                var window = Window.GetWindow(view);
                Utility.SetWindowToMonitor(MonObserver.CurrentMonitor, window);
            }
            CurrentStep = WizardSteps.Expert;
        }

        void OnShowCalibrationTool()
        {
            CurrentStep = WizardSteps.Expert;
        }

        void OnBack()
        {
            // The step change comes first. The controller is then cancelled, disposed and cleared,
            // so later cancel events do nothing and the next CalibrateRequestEvent creates a new
            // controller.
            CurrentStep = LastStep;

            calibrationController?.CancelCalibration();
            calibrationController?.Dispose();
            calibrationController = null;
        }

        void OnFindMeter()
        {
            // Repeats the controller's pre-calibration step; does nothing without a controller.
            calibrationController?.PreCalibration();
        }

        void OnBeginCalibration()
        {
            // The controller is told that calibration begins, with a null mode. After 100 ms the
            // platform runs the calibration on the current Targets and reports through
            // OnCalibrationComplete.
            calibrationController?.BeginCalibration(null);
            ActionExtentions.DelayExecute(() =>
            {
                Platform.DoCurrentCalibration(Targets, OnCalibrationComplete);
            }, TimeSpan.FromMilliseconds(100));
        }

        void OnBeginSensorCalibration()
        {
            // Same pattern with the mode "sensor": after 100 ms the C6 external-meter measurement
            // starts, and each progress object's text is shown through
            // CalibrationProgressStatusMessage. StartC6MeterMeasurements throws inside the delayed
            // action when the meter is not a C6 or the board has no factory targets.
            calibrationController?.BeginCalibration("sensor");
            ActionExtentions.DelayExecute(() =>
            {
                StartC6MeterMeasurements(Platform.CalContextManager, (s) => { CalibrationProgressStatusMessage = s.ToString(); }, (x) => OnCalibrationSensorC6MeterMeasureComplete(x));
            }, TimeSpan.FromMilliseconds(100));
        }

        void OnCalibrationSensorC6MeterMeasureComplete(ICalibrationResult result)
        {
            // First stage of the sensor flow. It requires CalibrationControllerBuildInMeterExt;
            // any other controller, including null, makes it throw InvalidOperationException.
            if (calibrationController is CalibrationControllerBuildInMeterExt cCont)
            {
                if (result.Succeeded)
                {
                    // On success, the external reading is stored on the controller before it
                    // starts waiting for the lid to close.
                    cCont.SetMeasurementResultFromExternalMeter(result.Result);
                    cCont.BeginWaitForCloseLidEvent();
                }
                else
                {
                    // On failure, the controller is cancelled and the error page is shown; the
                    // description is set after the step change.
                    cCont.CancelCalibration();
                    CurrentStep = WizardSteps.CalibrationError;
                    CalibrationErrorMessage = result.ErrorDescription;
                }
            }
            else
            {
                throw new InvalidOperationException("received external meter calibration complete for the invalid controller");
            }
        }

        void OnCalibrationSensorAMSMeterMeasureComplete(ICalibrationResult result)
        {
            // Built-in sensor stage. Like the C6 handler, it requires
            // CalibrationControllerBuildInMeterExt and throws otherwise.
            if (calibrationController is CalibrationControllerBuildInMeterExt cCont)
            {
                if (result.Succeeded)
                {
                    cCont.SetMeasurementResultFromInternalMeter(result.Result);
                }
                else
                {
                    CalibrationErrorMessage = result.ErrorDescription;
                }

                // PostCalibration receives the result whether it succeeded or failed; on failure
                // this method sets only the error message and does not change the step.
                calibrationController.PostCalibration(result);
            }
            else
            {
                throw new InvalidOperationException("received sensor calibration complete for the invalid controller");
            }
        }

        void OnCalibrationComplete(object arg)
        {
            // The result is built and passed to PostCalibration on the UI thread.
            ActionExtentions.OnUIThread(() =>
            {
                // arg must be null or a bool, or the cast throws InvalidCastException. A value of
                // true gives a failed result with the text "Calibration canceled"; false or null
                // gives a default CalibrationResult.
                var result = ((bool?)arg ?? false) ? new CalibrationResult(false, false, "Calibration canceled", null) : new CalibrationResult();
                calibrationController?.PostCalibration(result);
            });
        }

        void BindPageViewModel(FrameworkElement page, Object viewmodel)
        {
            if (page != null)
            {
                // Path "." with a Source binds DataContext to the view model object itself; a null
                // page is ignored.
                var binding = new Binding(".") { Source = viewmodel };
                page.SetBinding(FrameworkElement.DataContextProperty, binding);
            }
        }

        IMonitorProfileDBStore FindPreset(int id)
        {
            // Returns the first profile of the current monitor with that ProfileID, or null when
            // none matches.
            return MonObserver.CurrentMonitor.Profiles.FirstOrDefault(p => p.ProfileID == id);
        }

        IDictionary<RoomLightingType, double> GetPlatformBrightness()
        {
            var luminance = Platform.BrightnessLevels.ToList();
            // Levels are read in order as VeryBright, ModeratelyBright, Dim and Dark, and any
            // count other than four returns null. Example: levels 300, 200, 120, 80 map VeryBright
            // to 300 and Dark to 80.
            if (luminance.Count == 4)
            {
                return new Dictionary<RoomLightingType, double>()
                {
                    { RoomLightingType.VeryBright, Convert.ToDouble(luminance[0]) },
                    { RoomLightingType.ModeratelyBright, Convert.ToDouble(luminance[1]) },
                    { RoomLightingType.Dim, Convert.ToDouble(luminance[2]) },
                    { RoomLightingType.Dark, Convert.ToDouble(luminance[3]) },
                };
            }
            return null;
        }

        private void ReadNativeGamutVertices(FactoryCalData dcddata)
        {
            // Null data or a null measurement list leaves all three vertices null and logs
            // nothing.
            if (dcddata != null && dcddata.Measurements != null)
            {
                var readings = dcddata.Measurements.Count;
                // The last three measurements are read as red, green and blue. More than three
                // readings are required, so exactly three are skipped. Example: with 8 readings,
                // indices 5, 6 and 7 give R, G and B.
                if (readings > 3)
                {
                    nativeRPos = ConvertXY(dcddata.Measurements[readings - 3]);
                    nativeGPos = ConvertXY(dcddata.Measurements[readings - 2]);
                    nativeBPos = ConvertXY(dcddata.Measurements[readings - 1]);
                }
                // Logged whenever measurements exist, including when the vertices stayed null.
                AppLogger.WriteDebugMessage(UI_IO_DebugDevice.Pattern, $"Read DCDData to find native gamut: Readings={readings}, R={nativeRPos}, G={nativeGPos}, B={nativeBPos}");
            }
        }

        private Vector ConvertXY(Facotry_xyY_Measurement dataPoint)
        {
            // A null measurement becomes (0, 0).
            return new Vector(dataPoint?.x ?? 0.0, dataPoint?.y ?? 0.0);
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue turns later calls into no-ops; the controller and MonObserver are
            // disposed only when called with disposing true.
            if (!disposedValue)
            {
                if (disposing)
                {
                    calibrationController?.Dispose();
                    MonObserver?.Dispose();
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion

        private ICalibrationController GetCalibrationController(WorkstationMainContext platform)
        {
            // Platforms with a built-in sensor ask the user which meter to use; all others get the
            // external-meter controller without a prompt.
            if (platform.IsBuildInSensorSupported)
            {
                this.CloseLidViewModel = new CloseLidViewModel(Platform);
                IsCloseLidPromptShown = true;
                // Blocks the caller until the user chooses: a thread-pool task polls
                // SelectedMeterType, and TaskHelper.WaitTaskSync is given the application
                // dispatcher at Background priority. There is no timeout; the wait ends only once
                // SelectedMeterType has a value.
                var result = TaskHelper.WaitTaskSync(
                    System.Windows.Application.Current.Dispatcher,
                    () => Task.Run(() =>
                    {
                        while (!this.CloseLidViewModel.SelectedMeterType.HasValue)
                        {
                            // sleep 200ms and check the user choice until user made his choice on the UI
                            Thread.Sleep(200);
                        }

                        return this.CloseLidViewModel.SelectedMeterType.Value;
                    }), System.Windows.Threading.DispatcherPriority.Background);

                // BuildIn and External return a controller and leave the prompt shown; any other
                // choice releases the meters, hides the prompt and returns null.
                if (result == CalMeterCategory.BuildIn)
                {
                    return new CalibrationControllerBuildInMeter(this);
                }
                else if (result == CalMeterCategory.External)
                {
                    return new CalibrationControllerBuildInMeterExt(this);
                }
                else
                {
                    this.CloseLidViewModel.ReleaseMeters();
                    IsCloseLidPromptShown = false;
                    return null;
                }
            }
            else
            {
                return new CalibrationControllerExternalMeter(this);
            }
        }
        #region view models
        /// <summary>
        /// Collection of calibration targets
        /// </summary>>
        public ICalibrationTargetSet Targets
        {
            get
            {
                return targets;
            }
            set
            {
                // The handler moves from the old set to the new one, so only the held set feeds
                // Targets_PropertyChanged. Every property computed from Targets is then re-raised,
                // since the new set may differ in all of them.
                if (value != targets)
                {
                    if (targets != null)
                    {
                        targets.PropertyChanged -= Targets_PropertyChanged;
                    }

                    targets = value;
                    if (targets != null)
                    {
                        targets.PropertyChanged += Targets_PropertyChanged;
                    }

                    OnPropertyChanged(nameof(Targets));
                    OnPropertyChanged(nameof(BrightnessTarget));
                    OnPropertyChanged(nameof(ColorTargetDescription));
                    OnPropertyChanged(nameof(SelectedGamma));
                    OnPropertyChanged(nameof(SelectedGamut));
                    OnPropertyChanged(nameof(GammaDescription));
                    OnPropertyChanged(nameof(IsCustomGamma));
                }
            }
        }

        public string ColorTargetDescription
        {
            get
            {
                string description = "";
                if (Targets != null)
                {
                    // Key choice: native gamut first; then Rec709_sRGB, split by intent into the
                    // Rec709 text for Display and Studio and the sRGB text otherwise. Any other
                    // primary type builds the key from its enum name plus s4Desc, so a type named
                    // X looks up "Xs4Desc".
                    if (Targets.UseNativeGamut)
                    {
                        description = CalAppPlatform.Localizer.LOC("Natives4Desc");
                    }
                    else if (Targets.GamutTarget.PrimaryType == GamutPrimaryTypes.Rec709_sRGB)
                    {
                        if (Targets.Intent == CalibrationIntent.Display || Targets.Intent == CalibrationIntent.Studio)
                        {
                            description = CalAppPlatform.Localizer.LOC("Rec709_s4Desc");
                        }
                        else
                        {
                            description = CalAppPlatform.Localizer.LOC("sRGB_s4Desc");
                        }
                    }
                    else
                    {
                        var key = $"{Targets.GamutTarget.PrimaryType}s4Desc";
                        description = CalAppPlatform.Localizer.LOC(key);
                    }
                }

                return description;
            }
        }

        public string GammaDescription
        {
            get
            {
                string description = "";
                if (Targets != null)
                {
                    // Non-power EOTFs use "eotf_" plus the enum name plus "s4Desc". Power curves
                    // compare Gamma exactly, without SelectedGamma's rounding, so 2.2 and 2.6 get
                    // fixed texts and any other value, 2.4 included, takes the custom text.
                    if (Targets.EOTF != GammaFormulas.PowerFunction)
                    {
                        description = CalAppPlatform.Localizer.LOC($"eotf_{Targets.EOTF}s4Desc");
                    }
                    else if (Targets.Gamma == 2.2)
                    {
                        description = CalAppPlatform.Localizer.LOC($"eotf_gamma22s4Desc");
                    }
                    else if (Targets.Gamma == 2.6)
                    {
                        description = CalAppPlatform.Localizer.LOC($"eotf_gamma26s4Desc");
                    }
                    else
                    {
                        // The {0} placeholder is filled with the gamma to at most two decimals:
                        // 2.4 gives "2.4" and 2.456 gives "2.46".
                        description = CalAppPlatform.Localizer.LOC($"eotf_gammaCust4Desc").Replace("{0}", Targets.Gamma.ToString("0.##"));

                    }
                }

                return description;
            }
        }

        /// <summary>
        /// Gets or sets an value that indicates which selected monitor profile.
        /// </summary>
        public IMonitorProfileDBStore SelectedProfile
        {
            get
            {
                return selectedProfile;
            }
            set
            {
                if (value != selectedProfile)
                {
                    selectedProfile = value;
                    // A non-null profile gets a new XML_CalibrationSet filled from its
                    // CurrentProfileTargets and tagged with its ProfileID; assigning that set to
                    // Targets re-raises all computed properties. A null profile leaves the
                    // previous Targets in place.
                    if (value != null)
                    {
                        var target = new XML_CalibrationSet();
                        target.CopyTargetsFrom(value.CurrentProfileTargets);
                        target.ProfileID = value.ProfileID;
                        Targets = target;

                        if (!MonObserver.CurrentMonitor.Profiles.Contains(value))
                        {
                            throw new ArgumentOutOfRangeException(nameof(SelectedProfile), "The value is not a current profile for the selected monitor.");
                        }
                    }
                    OnPropertyChanged(nameof(SelectedProfile));
                    // SelectProfileName is computed from SelectedProfile, so the two are raised
                    // together.
                    OnPropertyChanged(nameof(SelectProfileName));
                }
            }
        }

		/// <summary>
		/// Gets or sets an value that indicates which selected monitor profile name.
		/// </summary>
        public string SelectProfileName
        {
            get
            {
                if (SelectedProfile != null)
                {
                    return SelectedProfile.Name;
                }
                return string.Empty;
            }
            set
            {
                // Selects the first profile whose name equals the value; when nothing matches,
                // including a null value, nothing changes.
                foreach(var item in MonObserver.CurrentMonitor.Profiles)
                {
                    if (item.Name.Equals(value))
                    {
                        SelectedProfile = item;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets an value that indicates brightness calibration target value.
        /// </summary>
        public BrightnessTargets BrightnessTarget
        {
            get
            {
                if (Targets != null)
                {
                    // Any TargetNits at or above MaxCalibratedNits reads back as VeryBrightTarget; below it
                    // the enum is cast from the raw nit number, named member or not.
                    if (Targets.TargetNits >= WorkstationMainContext.FactoryCalData.MaxCalibratedNits)
                    {
                        return BrightnessTargets.VeryBrightTarget;
                    }
                    // Example with MaxCalibratedNits 500: TargetNits of 620 or 500 reads back as
                    // VeryBrightTarget, and 120 reads back as (BrightnessTargets)120.
                    return (BrightnessTargets)Targets.TargetNits;
                }
                return BrightnessTargets.NotDefined;
            }
            set
            {
                if (Targets != null)
                {
                    // NotDefined (0) is ignored as a set value; values at or above MaxCalibratedNits are
                    // clamped to it.
                    if (value != BrightnessTargets.NotDefined)
                    {
                        // Example with MaxCalibratedNits 500: a member whose value is 600 stores
                        // 500, and one whose value is 120 stores 120.
                        if ((int)value >= WorkstationMainContext.FactoryCalData.MaxCalibratedNits)
                        {
                            Targets.TargetNits = WorkstationMainContext.FactoryCalData.MaxCalibratedNits;
                        }
                        else
                        {
                            Targets.TargetNits = (int)value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets an value that indicates which gamut calibration target is selected.
        /// </summary>
        public KeyValuePair<string, GamutPrimarySet> SelectedGamut
        {
            get
            {
                if (Targets != null)
                {
                    // Lookups use the same localized keys as the constructor; First throws
                    // InvalidOperationException when no entry matches.
                    if (Targets.UseNativeGamut)
                    {
                        return AvailableGamuts.First(pair => pair.Key == CalAppPlatform.Localizer.LOC("Gamut_Native"));
                    }
                    else if (Targets.GamutTarget.PrimaryType == GamutPrimaryTypes.Rec709_sRGB)
                    {
                        if (Targets.Intent == CalibrationIntent.Display || Targets.Intent == CalibrationIntent.Studio)
                        {
                            return AvailableGamuts.First(pair => pair.Key == CalAppPlatform.Localizer.LOC("BT.709"));
                        }
                        else
                        {
                            return AvailableGamuts.First(pair => pair.Key == CalAppPlatform.Localizer.LOC("sRGB"));
                        }
                    }
                    // Other primary types match by value; ?. skips the native entry, whose value
                    // is null.
                    return AvailableGamuts.First(pair => pair.Value?.PrimaryType == Targets.GamutTarget.PrimaryType);
                }
                // Without Targets, the first entry enumerated is returned.
                return AvailableGamuts.First();
            }
            set
            {
                if (Targets != null)
                {
                    // A native selection only sets UseNativeGamut and returns, leaving GamutTarget
                    // and Intent as they were.
                    if (value.Value == null)
                    {
                        Targets.UseNativeGamut = true;
                        return;
                    }

                    Targets.UseNativeGamut = false;
                    Targets.GamutTarget = value.Value;
                    // Intent follows the chosen key, and the Custom key leaves Intent unchanged.
                    // Since sRGB and BT.709 share one gamut, this Intent is what lets the getter
                    // and ColorTargetDescription tell them apart again.
                    if (value.Key == CalAppPlatform.Localizer.LOC("sRGB"))
                    {
                        Targets.Intent = CalibrationIntent.Internet;
                    }
                    else if (value.Key == CalAppPlatform.Localizer.LOC("AdobeRGB"))
                    {
                        Targets.Intent = CalibrationIntent.Design;
                    }
                    else if (value.Key == CalAppPlatform.Localizer.LOC("BT.709"))
                    {
                        Targets.Intent = CalibrationIntent.Studio;
                    }
                    else if (value.Key == CalAppPlatform.Localizer.LOC("DCI P3"))
                    {
                        Targets.Intent = CalibrationIntent.Cinema;
                    }
                }
            }
        }

		/// <summary>
		/// Gets or sets an value that indicates which gamma calibration target is selected.
		/// </summary>
        public KeyValuePair<string, IGammaFormula> SelectedGamma
        {
            get
            {
                if (Targets != null)
                {
                    switch (Targets.EOTF)
                    {
                        // A Linear EOTF is shown as the sRGB entry.
                        case GammaFormulas.Linear:
                            {
                                return AvailableGamma.First(gamma => gamma.Key == CalAppPlatform.Localizer.LOC("gamma_sRGB"));
                            }
                        case GammaFormulas.ITU_BT1886:
                            {
                                return AvailableGamma.First(gamma => gamma.Key == CalAppPlatform.Localizer.LOC("gamma_BT1886"));
                            }
                        case GammaFormulas.DICOM:
                            {
                                return AvailableGamma.First(gamma => gamma.Key == CalAppPlatform.Localizer.LOC("gamma_DICOM"));
                            }
                        case GammaFormulas.PowerFunction:

                            // Power curves are rounded to two decimals before the near-equality
                            // test, so 2.199999 selects gamma_22, while another value such as 2.35
                            // selects gamma_Custom.
                            double gammaValue = Math.Round(Targets.Gamma, 2);
                            if (gammaValue.AlmostEqual(2.2))
                            {
                                return AvailableGamma.First(gamma => gamma.Key == CalAppPlatform.Localizer.LOC("gamma_22"));
                            }
                            else if (gammaValue.AlmostEqual(2.4))
                            {
                                return AvailableGamma.First(gamma => gamma.Key == CalAppPlatform.Localizer.LOC("gamma_24"));
                            }
                            else if (gammaValue.AlmostEqual(2.6))
                            {
                                return AvailableGamma.First(gamma => gamma.Key == CalAppPlatform.Localizer.LOC("gamma_26"));
                            }
                            // Reading this property sets IsCustomGamma to true for a non-standard
                            // exponent; the getter never sets it back to false.
                            IsCustomGamma = true;
                            return AvailableGamma.First(gamma => gamma.Key == CalAppPlatform.Localizer.LOC("gamma_Custom"));
                    }
                }
                // Without Targets, or for an EOTF not listed in the switch, the first entry
                // enumerated is returned.
                return AvailableGamma.First();
            }
            set
            {
                if (Targets != null)
                {
                    // EOTF comes from the formula's GammaFormulaType. Only formulas implementing
                    // IGammaExponent also write Gamma; any other formula keeps the previous Gamma
                    // value.
                    Targets.EOTF = value.Value.GammaFormulaType;
                    if (value.Value is IGammaExponent)
                    {
                        Targets.Gamma = (value.Value as IGammaExponent).Exponent;
                    }
                    // IsCustomGamma is true only when the custom key was chosen.
                    IsCustomGamma = value.Key == CalAppPlatform.Localizer.LOC("gamma_Custom");
                }
            }
        }


        public bool IsCustomGamma
        {
            get
            {
                return isCustomGamma;
            }
            set
            {
                if (value != isCustomGamma)
                {
                    isCustomGamma = value;
                    OnPropertyChanged(nameof(IsCustomGamma));
                }

            }
        }
        #endregion

        protected void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            // CallerMemberName supplies the property name when this is called from a property
            // without an argument.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        void update_profile_names()
        {
            // The set is rebuilt from scratch on each call, so names of removed profiles
            // disappear.
            profileNames.Clear();
            foreach (var profile in MonObserver.CurrentMonitor.Profiles)
            {
                profileNames.Add(profile.Name);
            }
            OnPropertyChanged(nameof(ProfileNames));
        }

        void MonObserver_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a CurrentMonitor change is handled: the new monitor's current profile becomes
            // SelectedProfile, which rebuilds Targets, and then the name list is refreshed.
            if (e?.PropertyName == "CurrentMonitor")
            {
                SelectedProfile = MonObserver.CurrentMonitor.CurrentProfile;
                update_profile_names();
            }
        }

        /// <summary>
        /// Targets changed event make sure all the targets property changes are dispatched to upper properties notify.
        /// </summary>
        void Targets_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Maps each Targets property to the properties computed from it; unlisted names are
            // ignored. For example, a Gamma change re-raises GammaDescription and SelectedGamma,
            // and reading SelectedGamma again may set IsCustomGamma.
            switch (e.PropertyName)
            {
                case "TargetNits":
                    {
                        OnPropertyChanged(nameof(BrightnessTarget));
                        break;
                    }
                case "Intent":
                case "UseNativeGamut":
                case "GamutTarget":
                    {
                        OnPropertyChanged(nameof(ColorTargetDescription));
                        OnPropertyChanged(nameof(SelectedGamut));
                        break;
                    }
                case "EOTF":
                case "Gamma":
                    {
                        OnPropertyChanged(nameof(GammaDescription));
                        OnPropertyChanged(nameof(SelectedGamma));
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        private static void StartC6MeterMeasurements(ContextManager context, Action<object> measurementStepProgress = null, Action<ICalibrationResult> measurementComplete = null)
        {
            var meterResponse = context.MeterResponse;
            // Requires a meter response whose meter type is the C6 id; a missing response or a
            // missing meter also fails this test.
            if (meterResponse == null || meterResponse.Meter?.MeterTypeID != MeterHardwareResponse.MeterC6ZmlTypeId)
            {
                throw new InvalidOperationException($"invalid external meter for the sensor calibration: Meter='{context.MeterResponse?.Meter?.MeterTypeID}'");
            }

            // Factory targets from the board info are required and are passed to the measurement
            // command.
            var targets = LansaVex.SystemBoardInfo.FactoryTargets;
            if (targets == null)
            {
                throw new InvalidOperationException("invalid platform for the sensor calibration");
            }

            // A new cal context is built with IsVideoLevels off and the cube levels of
            // Version2Revision0; the AMS path uses the same setup.
            var calContext = context.GetNewContext(new OptionsMaster("CalMaster")
            {
                IsVideoLevels = false,
                SelectedCubeDescription = VersionDataPoints.GetCubeLevelsForVersion(DataStructureVersions.Version2Revision0)
            });

            // Parameters use dE2000, 0.5 for both CubeDE_Threshold and GsDE_Threshold, at most
            // 2000 DLC points with a threshold of 1.0, and no profile data.
            var calParameters = new CubeCalibrationParameters(calContext.DisplayResponse, calContext.Data.CubeData, calContext.Options, calContext.DisplayResponse.SupportsVirutalLut)
            {
                AdjustWhiteLuminance = true,
                Use10BitStep = false,
                DeltaE_Formula = DeltaEFormulas.dE2000,
                CubeDE_Threshold = 0.5,
                GsDE_Threshold = 0.5,
                DLC_MaxPoints = 2000,
                DLC_Threshold = 1.0,
                IncludeProfielData = false
            };

            // Again and Atime come from the board info, falling back to Mval25x and DefaultATIME;
            // Convert.ToByte throws OverflowException when the board's Again is outside 0..255.
            var measureCommand = new SensorCalibrationCommandC6(calParameters, "", targets, measurementStepProgress)
            {
                Again = Convert.ToByte(LansaVex.SystemBoardInfo.Again ?? (int)AMSSensorMgain.Mval25x),
                Atime = (short)(LansaVex.SystemBoardInfo.Atime ?? SensorCalibrationCommandC6.DefaultATIME)
            };

            // When the command completes, the callback reads the C6 result from the measure
            // command and passes it to measurementComplete; the result reaches the caller only
            // through this callback.
            var command = new ContextIOCommand(measureCommand, calContext, (s) =>
            {
                measurementComplete?.Invoke(measureCommand.GetC6MeasurementResult());
            }
            , null)
            {
                IsLastCommand = CalCommandOrderPosition.SeriesFinalCommand,
            };

            // Marked as the final command of its series and enqueued on the shared IOManager.
            IOManager.Instance.EnqueueSyncCommand(command);
        }

        private static CalContext StartAMSSensorMeasurements(ContextManager context, Action<object> measurementStepProgress = null, Action<ICalibrationResult> measurementComplete = null)
        {
            var meterResponse = context.MeterResponse;
            // Same check as the C6 path, but for the Katana meter type id.
            if (meterResponse == null || meterResponse.Meter?.MeterTypeID != MeterHardwareResponse.MeterKatanaTypeId)
            {
                throw new InvalidOperationException($"invalid meter for the sensor calibration: Meter='{context.MeterResponse?.Meter?.MeterTypeID}'");
            }

            var calContext = context.GetNewContext(new OptionsMaster("CalMaster")
            {
                IsVideoLevels = false,
                SelectedCubeDescription = VersionDataPoints.GetCubeLevelsForVersion(DataStructureVersions.Version2Revision0)
            });

            var calParameters = new CubeCalibrationParameters(calContext.DisplayResponse, calContext.Data.CubeData, calContext.Options, calContext.DisplayResponse.SupportsVirutalLut)
            {
                AdjustWhiteLuminance = true,
                Use10BitStep = false,
                DeltaE_Formula = DeltaEFormulas.dE2000,
                CubeDE_Threshold = 0.5,
                GsDE_Threshold = 0.5,
                DLC_MaxPoints = 2000,
                DLC_Threshold = 1.0,
                IncludeProfielData = false
            };

            // The expected Again and Atime are compared with values read from the meter. A
            // mismatch is only logged, and the values read from the meter are the ones the command
            // uses; when the board has no expected value or there is no meter, the read is skipped
            // and 0 is used.
            if (!TestMeterAgainValue(context.MeterResponse?.Meter, LansaVex.SystemBoardInfo.Again, out int actualAgain))
            {
                AppLogger.WriteDebugMessage(UI_IO_DebugDevice.Sensors, $"Expected AGAIN value does not match with value retrieved from sensor. Expected={LansaVex.SystemBoardInfo.Again}, Actual={actualAgain}");
            }
            if (!TestMeterAtimeValue(context.MeterResponse?.Meter, LansaVex.SystemBoardInfo.Atime, out int actualAtime))
            {
                AppLogger.WriteDebugMessage(UI_IO_DebugDevice.Sensors, $"Expected ATIME value does not match with value retrieved from sensor. Expected={LansaVex.SystemBoardInfo.Atime}, Actual={actualAtime}");
            }

            var measureCommandAMS = new SensorCalibrationCommandAMS(calParameters, "", LansaVex.SystemBoardInfo.FactoryTargets)
            {
                Again = Convert.ToByte(actualAgain),
                Atime = (short)actualAtime
            };

            var command = new ContextIOCommand(measureCommandAMS, calContext, (s) =>
            {
                measurementComplete?.Invoke(measureCommandAMS.GetAMSMeasurementResult());
            }
            , null)
            {
                IsLastCommand = CalCommandOrderPosition.SeriesFinalCommand
            };

            IOManager.Instance.EnqueueSyncCommand(command);
            // Returned so that the caller can hand the context to the controller for cancellation.
            return calContext;
        }

        private static bool TestMeterAgainValue(CalMeter meter, int? againExpected, out int currentAgain)
        {
            currentAgain = 0;
            // Short-circuits: with no meter or no expected value, GetAGAIN is not called and
            // currentAgain stays 0. Returns true only when the read succeeds and equals the
            // expected value; otherwise currentAgain holds whatever the read produced.
            return meter != null && againExpected != null && meter.GetAGAIN(ref currentAgain) && ((int)againExpected == currentAgain);
        }

        private static bool TestMeterAtimeValue(CalMeter meter, int? atimeExpected, out int currentAtime)
        {
            currentAtime = 0;
            // Same rule for ATIME: no meter or no expected value skips the read and leaves
            // currentAtime at 0.
            return meter != null && atimeExpected != null && meter.GetATIME(ref currentAtime) && ((int)atimeExpected == currentAtime);
        }
    }
}
