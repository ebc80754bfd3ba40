/*
 * Serves as the main window's application context. The constructor deletes saved HDR pattern
 * images when saving is off and sends library errors and warnings to in-app handlers. It then
 * loads tool and chart definitions from XML, primes the child-window factory, pre-creates the DDC
 * and calibration database windows, and starts a new workflow and report. The Show and Edit
 * overrides open dialogs. Several of them wrap a short-lived ChildWindowBaseVM in a using block;
 * others reuse the one DB_Window with a CalibrationModeChangeEventArgs naming the mode and target.
 * The right-panel margin follows the preference width through a subscribed handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cal.CalIO;
using CalMAN_Workflow;
using System.Windows.Threading;
using System.Diagnostics;
using System.Windows.Documents;
using CalAppPlatform;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;
using System.ComponentModel;
using System.Reflection;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Media.TextFormatting;
using System.Windows.Controls.Primitives;
using System.Windows.Xps;
using System.Windows.Documents.Serialization;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using System.Windows.Markup;
using System.Windows.Automation.Text;

namespace CalUI
{
    /// <summary>
    /// Supplies the UI-side implementations of CalAppContext's abstract members. An instance is
    /// also the DataContext of the about window and the print preview window.
    /// </summary>
    public class Window1VM : CalAppContext
    {
        /// <summary>
        /// Passes a new CalIOPrompt to the base along with the loader. The order of the steps below
        /// matters: both definition lists must load before ChildWindowFactory.InitFacotry, and the
        /// factory must be initialised before any child window is restored through it. If either
        /// XML file can't be read, the user sees a message and the exception is rethrown, so
        /// construction fails.
        /// </summary>
        public Window1VM(Bootstrapper loader)
            : base(loader, new CalIOPrompt())
        {
            try
            {
                // The whole HDR save folder is deleted recursively, but only when saving is
                // disabled, so images from earlier runs don't pile up; any failure is swallowed by
                // the empty catch below.
                if(!PatternImageProcessor.SaveHDR)
                {
                    if(Directory.Exists(PatternImageProcessor.SaveHDR_Path))
                    {
                        Directory.Delete(PatternImageProcessor.SaveHDR_Path, true);
                    }
                }
            }
            catch // don't want the app crashing because cleaning up a few extra pictures failed
            {
                
            }

            // Times the constructor. The stopwatch is registered in PerformanceCounters.AllTimers
            // under a fixed name before it starts, and it is stopped after the report is created,
            // so the recorded time covers every step in between.
            Stopwatch watch = new Stopwatch();
            PerformanceCounters.AllTimers.Add("Window1VM constructor Timer", watch);
            watch.Start();

            //Initialize the error notifications within app
            //So errors and warnings are presented with the app, rather than through console.
            DllMessages.DllErrorEncountered += new DllErrorEventHandler(DllErrorHandler.DllMessages_DllErrorEncountered);
            DllMessages.DllWarningEncountered += new DllErrorEventHandler(DllErrorHandler.DllMessages_DllWarningEncountered);
           

            try
            {
                // The relative path resolves against the working directory. The bare throw in the
                // catch rethrows the same exception with its original stack.
                ToolProps =
                (List<ChartPropertiesDefinition>)CalXML_Writer.GetSerializedData(typeof(List<ChartPropertiesDefinition>),
                @"Config\ToolProperties.ccfx");
            }
            catch
            {
                UI_IUserInteraction.ShowUserMessage("Unable to open ToolProperties.ccfx", "", System.Windows.Forms.MessageBoxIcon.Asterisk);
                throw;
            }

            // Declared outside the try so the catch can name the path in its message; if
            // Path.Combine itself throws, the message shows an empty path between the quotes.
            String chartsXmlPath = "";
            try
            {
                // The loader's configured charts path is joined to the process's current
                // directory; as with any Path.Combine call, an absolute ChartsXmlPath replaces
                // that directory instead of being appended to it.
                chartsXmlPath = Path.Combine(System.Environment.CurrentDirectory, ConfigManager.LoaderFileInfo.ChartsXmlPath);
                Chartprops = (List<ChartPropertiesDefinition>)CalXML_Writer.GetSerializedData(typeof(List<ChartPropertiesDefinition>),
                    chartsXmlPath
                    );
            }
            catch
            {
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("UI_ERROR_NO_CHARTPROPERTIES_XML") + " '" + chartsXmlPath + "'", "", System.Windows.Forms.MessageBoxIcon.Asterisk);
                throw;
            }
            // Both definition lists are handed to the factory before InitUI_ChildWindows runs;
            // UI_ChildWindowInit later restores windows through the same factory.
            ChildWindowFactory.InitFacotry(Chartprops, ToolProps);
            InitUI_ChildWindows();

            // Subscribes first, then raises RightPanelHiddenMargin once so bindings pick up the
            // starting width.
            CurrentAppSettings.UI_Preferences.PropertyChanged += UI_Preferences_PropertyChanged;
            OnPropertyChanged("RightPanelHiddenMargin");
            // The starting window mode comes from the saved preferences.
            CurrentWindowMode = CurrentAppSettings.UI_Preferences.StartUpWindowMode;

            // Created once here; ShowPatternWindow and ShowPatternWindowSecondaryScreen only show,
            // move and focus this same instance.
            AppPatternWindow = new FloatingPatternWindow(this);

            // The program starts with a new workflow and a new report, as the menu's New Workflow
            // and New Report make them; the error report and the tool windows read both.
            StartNewWorkFlow();
            CurrentReport = new ReportWorkflow(this);

            watch.Stop();

        }

        /// <summary>
        /// These child windows are setup early to allow for quick
        /// response/display when requested.
        /// </summary>
        private void InitUI_ChildWindows()
        {
            // Windows have to be built on the UI thread, so creation goes through the application
            // dispatcher; Invoke blocks, so both fields are set before the constructor continues.
            System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                DDC_Window = new UI_DDC_Window(this);
                DB_Window = new CalibrationDB_Window();
                // Set after construction, giving the database window this context.
                DB_Window.MainAppContext = this;
            }));
        }

        /// <summary>
        /// Only RightPanelWidth matters here because RightPanelHiddenMargin is computed from it;
        /// every other preference name is ignored.
        /// </summary>
        private void UI_Preferences_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "RightPanelWidth":
                    OnPropertyChanged("RightPanelHiddenMargin");
                    break;
                default://Ignore everything else
                    break;
            }
        }

        /// <summary>
        /// Finds the first tool definition whose default item type equals typeToCreate and restores
        /// a window from those defaults with no report page. Width and height are set to NaN, which
        /// WPF treats as auto-size. When no definition matches, targetWindow is left as it was
        /// passed in.
        /// </summary>
        private void UI_ChildWindowInit(ref ChildWindow targetWindow, ChildWindowTypes typeToCreate)
        {
            ChartPropertiesDefinition toolProp = ToolProps.FirstOrDefault(prop => prop.defaults.ItemType == typeToCreate);
            if (toolProp != null)
            {
                targetWindow = ChildWindowFactory.RestoreChildWindowSaved(toolProp.defaults, (DataHistoryReportPageBase)null, this);
                targetWindow.BaseProps.ChildWidth = double.NaN;
                targetWindow.BaseProps.ChildHeight = double.NaN;
            }
        }

        #region Implement CalAppContext Abstract/Required Properties

        /// <summary>
        /// Set once in the constructor from ToolProperties.ccfx; UI_ChildWindowInit searches it by
        /// item type.
        /// </summary>
        public List<ChartPropertiesDefinition> ToolProps
        {
            get;
            private set;
        }

        public List<ChartPropertiesDefinition> Chartprops { get; private set; }

        public FloatingPatternWindow AppPatternWindow { get; private set; }

        public ChildWindow UI_CustomerDB
        {
            get { return _UI_CustomerDB; }
        }

        /// <summary>
        /// Changing the context moves the PropertyChanged subscription from the old object to the
        /// new one, so a replaced context no longer notifies this class. Assigning the same
        /// reference does nothing. LocalHardware, which returns this context, and CurrentPieTimer
        /// are raised along with CurrentIOContext.
        /// </summary>
        public override CalContext CurrentIOContext
        {
            get { return _CurrentIOContext; }
            set
            {
                if (_CurrentIOContext != value)
                {
                    if (_CurrentIOContext != null)
                    { _CurrentIOContext.PropertyChanged -= CurrentContextPropertyChanged; }
                    _CurrentIOContext = value;
                    if (_CurrentIOContext != null)
                    { _CurrentIOContext.PropertyChanged += CurrentContextPropertyChanged; }
                    OnPropertyChanged("CurrentIOContext");
                    OnPropertyChanged("LocalHardware");
                    OnPropertyChanged("CurrentPieTimer");
                }
            }
        }

        /// <summary>
        /// Every property change of the current IO context, whatever its name, is forwarded as a
        /// CurrentPieTimer change.
        /// </summary>
        private void CurrentContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("CurrentPieTimer");
        }

        /// <summary>
        /// Returns this object; RightPanelHiddenMargin reads the settings through it.
        /// </summary>
        public CalAppContext CurrentAppContext
        {
            get { return this; }
        }


        /// <summary>
        /// Holds three modes. AppDisplayModes returns this array itself, so changing one of its
        /// elements changes what every reader sees.
        /// </summary>
        private WindowDisplayModes[] _AppDisplayModes = new WindowDisplayModes[]
            {
                WindowDisplayModes.Workflow,
                WindowDisplayModes.Report,
                WindowDisplayModes.CustomerDB
            }; //Assignment Ordering defines the ComboBox order.

        public WindowDisplayModes[] AppDisplayModes
        {
            get
            {
                return _AppDisplayModes;
            }
        }

        protected string _AboutHeader;
        /// <summary>
        /// Built on first read from the localized ABOUT text and the brand's application name. The
        /// setter can replace it, and setting it to null makes the next read rebuild the default
        /// text.
        /// </summary>
        public string AboutHeader
        {
            get
            {
                if (_AboutHeader == null)
                {
                    _AboutHeader = Localizer.LOC("ABOUT") + " " + Util.GetBrandKey("ApplicationName");
                }
                return _AboutHeader;
            }
            set
            {
                if(_AboutHeader != value)
                {
                    _AboutHeader = value;
                    OnPropertyChanged("AboutHeader");
                }
            }
        }

        private Version _UIVersion;
        /// <summary>
        /// Cached after the first read; it is the version of the assembly holding this class.
        /// </summary>
        public override Version UIVersion
        {
            get
            {
                if (_UIVersion == null)
                { _UIVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version; }
                return _UIVersion;
            }
        }
        private Version _IOVersion;
        /// <summary>
        /// The version of the assembly that defines CalDataSet, cached after the first read.
        /// </summary>
        public override Version IOVersion
        {
            get
            {
                if (_IOVersion == null)
                { _IOVersion = System.Reflection.Assembly.GetAssembly(typeof(CalDataSet)).GetName().Version; }
                return _IOVersion;
            }
        }
        private string _DLLVersion;
        /// <summary>
        /// Read from the bootstrapped loader and cached; if that Version is null it is read again
        /// each time.
        /// </summary>
        public override string DLLVersion
        {
            get
            {
                if (_DLLVersion == null)
                { _DLLVersion = _Bootstrapped.Version; }
                return _DLLVersion;
            }
        }

        /// <summary>
        /// Exposes the current IO context as the hardware consumer, or null when there isn't one.
        /// </summary>
        public IHardwareConsumer LocalHardware { get { if (CurrentIOContext != null) return CurrentIOContext; else return null; } }

        /// <summary>
        /// Starts collapsed; a change is raised only when the new value differs.
        /// </summary>
        private Visibility _RightSettings_Visibility = Visibility.Collapsed;
        public Visibility RightSettings_Visibility
        {
            get { return _RightSettings_Visibility; }
            set
            {
                if (_RightSettings_Visibility != value)
                {
                    _RightSettings_Visibility = value;
                    OnPropertyChanged("RightSettings_Visibility");
                }
            }
        }

        public Window1 MainWindow { get; set; }

        /// <summary>
        /// A new Thickness is built on each read. Its right side is the negative of the preference
        /// width, so a width of 300 gives (0, 0, -300, 0). UI_Preferences_PropertyChanged raises
        /// this property whenever the width changes.
        /// </summary>
        public Thickness RightPanelHiddenMargin
        {
            get
            {
                return new Thickness()
                {
                    Left = 0,
                    Top = 0,
                    Right = -(CurrentAppContext.CurrentAppSettings.UI_Preferences.RightPanelWidth),
                    Bottom = 0
                };
            }
        }

        /// <summary>
        /// Raises FixedDoc only when a different document is assigned.
        /// </summary>
        public FixedDocument FixedDoc
        {
            get { return _FixedDoc; }
            set
            {
                if (_FixedDoc != value)
                {
                    _FixedDoc = value;
                    OnPropertyChanged("FixedDoc");
                }
            }
        }

        #endregion
        #region "Messenger Functions"
        /// <summary>
        /// Opens the meter profiler modally, pointed at the context manager's current meter
        /// response.
        /// </summary>
        public override void ShowMeterProfiler()
        {
            MeterProfileAppWindow appWindow = new MeterProfileAppWindow();
            MeterProfiler profiler = appWindow.GetProfiler();
            profiler.TheAppContext = this;
            profiler.SetTargetMeter(TheContextManager.MeterResponse);
            appWindow.ShowDialog();
        }
        /// <summary>
        /// The temporary view model is disposed when the modal editor closes, so the editor must
        /// not keep using it afterwards; the methods below that wrap a ChildWindowBaseVM in a using
        /// block follow the same rule.
        /// </summary>
        public override void ShowGamutTargetEditor()
        {
            GamutTargetEditorAppWindow appWindow = new GamutTargetEditorAppWindow();
            using (ChildWindowBaseVM vm = new ChildWindowBaseVM(this))
            {
                appWindow.targetEditor.TheAppContext = vm;
                appWindow.ShowDialog();
            }
        }
        public override void ShowDiscIR_Editor()
        {
            DiscIR_AppWindow appWindow = new DiscIR_AppWindow();
            using (ChildWindowBaseVM vm = new ChildWindowBaseVM(this))
            {
                appWindow.targetEditor.TheAppContext = vm;
                appWindow.ShowDialog();
            }
        }

        public override void ShowLevelsEditor()
        {
            // The levels editor takes the loader directly rather than a child view model.
            LevelsEditorAppWindow appWindow = new LevelsEditorAppWindow(Loader);
            appWindow.ShowDialog();
        }

        public override void ShowAboutWindow()
        {
            AboutWindow about = new AboutWindow();
            about.DataContext = this;
            about.ShowDialog();
        }

        public override void ShowPreferences()
        {
            PreferencesAppWindow preferenceWindow = new PreferencesAppWindow();
            using (ChildWindowBaseVM vm = new ChildWindowBaseVM(this))
            {
                preferenceWindow.targetEditor.ChildContext = vm;
                preferenceWindow.ShowDialog();
            }
        }

        public override void ShowLogging()
        {
            LoggingAppWindow loggingWindow = new LoggingAppWindow();
            using (ChildWindowBaseVM vm = new ChildWindowBaseVM(this))
            {
                loggingWindow.targetEditor.ControlContext = vm;
                loggingWindow.ShowDialog();
            }
        }

        public override void ShowLicensing()
        {
            LicensingAppWindow loggingWindow = new LicensingAppWindow();
            using (ChildWindowBaseVM vm = new ChildWindowBaseVM(this))
            {
                loggingWindow.targetEditor.ChildContext = vm;
                loggingWindow.ShowDialog();
            }
        }

        #region "Find Meter"
        /// <summary>
        /// No USB restriction and no serial mask.
        /// </summary>
        public override void ShowFindMeter()
        {
            DoFindMeter(false, -1);
        }
        public override void ShowFindMeter(int serialMask)
        {
            DoFindMeter(false, serialMask);
        }

        /// <summary>
        /// Limits the search to USB meters, with no serial mask.
        /// </summary>
        public override void ShowFindMeterUSB()
        {
            DoFindMeter(true, -1);
        }

        /// <summary>
        /// A serialMask of -1 means no mask; another mask starts the finder's serial search with it.
        /// After the dialog closes, the newest connected meter, the last in the array, becomes the
        /// active one. Nothing changes when no meter is connected.
        /// </summary>
        private void DoFindMeter(bool usbOnly, int serialMask)
        {
            MeterFinder meterFinder = new MeterFinder(this);
            meterFinder.USB_Only = usbOnly;
            meterFinder.CustomSerialFlags = serialMask;
            meterFinder.ShowDialog();
            // force the chart system to apply chartling to this new meter
            int length = TheContextManager.ConnectedMeterResponses.Length;
            if (length > 0)
            {
                // With three connected meters, length is 3 and index 2 becomes the MeterResponse.
                TheContextManager.MeterResponse = TheContextManager.ConnectedMeterResponses[length - 1];
            }
        }
        #endregion //Find Meter

        #region "Find Source"
        /// <summary>
        /// Each finder gets a fresh source settings view model and is disposed once its dialog
        /// closes.
        /// </summary>
        public override void ShowFindSource()
        {
            using (SourceFinder sourceFinder = new SourceFinder(new UI_SourceSettingsVM(this)))
            {
                sourceFinder.ShowDialog();
            }
        }

        /// <summary>
        /// Sets up an automatic connection to the given source and argument before the dialog
        /// opens.
        /// </summary>
        public override void ShowFindSource(int sourceID, string sourceArg)
        {
            using (SourceFinder sourceFinder = new SourceFinder(new UI_SourceSettingsVM(this)))
            {
                sourceFinder.SetAutoConntect(sourceID, sourceArg);
                sourceFinder.ShowDialog();
            }
        }

        /// <summary>
        /// PreSelectDevice reports through okToRun whether the device can proceed; the dialog is
        /// shown only when it can't.
        /// </summary>
        public override void ShowFindSource(int sourceID)
        {
            using (SourceFinder sourceFinder = new SourceFinder(new UI_SourceSettingsVM(this)))
            {
                sourceFinder.PreSelectDevice(sourceID, out bool okToRun);
                if (!okToRun)
                {
                    sourceFinder.ShowDialog();
                }
            }
        }
        public override void ShowFindSource(int sourceID, ConnectionMethod connectType, string sourceArg)
        {
            using (SourceFinder sourceFinder = new SourceFinder(new UI_SourceSettingsVM(this)))
            {
                sourceFinder.SetAutoConntect(sourceID, sourceArg);
                sourceFinder.ShowDialog();
            }
        }
        #endregion //Find Source

        #region "Find Display"
        /// <summary>
        /// Passes true as the second DisplayFinder argument, as the preselect form does; the two
        /// auto-connect forms pass false.
        /// </summary>
        public override void ShowFindDisplay()
        {
            using (DisplayFinder displayFinder = new DisplayFinder(new UI_DisplaySettingsVM(this), true))
            {
                displayFinder.ShowDialog();
            }
        }

        /// <summary>
        /// Same rule as the source version: the dialog appears only when preselection leaves
        /// okToRun false.
        /// </summary>
        public override void ShowFindDisplay(int displayID)
        {
            using (DisplayFinder displayFinder = new DisplayFinder(new UI_DisplaySettingsVM(this), true))
            {
                displayFinder.PreSelectDevice(displayID, out bool okToRun);
                if (!okToRun)
                {
                    displayFinder.ShowDialog();
                }
            }
        }

        public override void ShowFindDisplay(int displayID, string displayArg)
        {
            using (DisplayFinder displayFinder = new DisplayFinder(new UI_DisplaySettingsVM(this), false))
            {
                displayFinder.SetAutoConnect(displayID, displayArg);
                displayFinder.ShowDialog();
            }
        }

        /// <summary>
        /// Hands the connection method, the display id and the argument to SetAutoConnect before
        /// the dialog opens.
        /// </summary>
        public override void ShowFindDisplay(int displayID, ConnectionMethod connectType, string displayArg)
        {
            using (DisplayFinder displayFinder = new DisplayFinder(new UI_DisplaySettingsVM(this), false))
            {
                displayFinder.SetAutoConnect(displayID, connectType, displayArg);
                displayFinder.ShowDialog();
            }
        }
        #endregion //Find Display


        /// <summary>
        /// The client finder gets both a source and a display settings view model, each built
        /// fresh.
        /// </summary>
        public override void ShowFindClient()
        {
            using (ClientFinder clientFinder = new ClientFinder(new UI_SourceSettingsVM(this), new UI_DisplaySettingsVM(this), 26, 38))
            {
                clientFinder.ShowDialog();
            }
        }

        /// <summary>
        /// The shared database window opens only when it isn't already open, so a request made
        /// while it is showing is ignored. It is owned by the main window and opened in
        /// start-session mode.
        /// </summary>
        public override void ShowStartCalibration()
        {
            if (!DB_Window.IsOpen)
            {
                DB_Window.Owner = System.Windows.Application.Current.MainWindow;
                DB_Window.ShowDialog(new CalibrationModeChangeEventArgs(
                    CalibrationDB_Window_Mode.StartSession)); 
            }
                
        }

        /// <summary>
        /// Same as above, but the workflow path travels as the target state object.
        /// </summary>
        public override void ShowStartCalibration(string workflowPath)
        {
            if (!DB_Window.IsOpen)
            {
                DB_Window.Owner = System.Windows.Application.Current.MainWindow;
                DB_Window.ShowDialog(new CalibrationModeChangeEventArgs(
                    CalibrationDB_Window_Mode.StartSession) { TargetStateObj = workflowPath });
            }
        }

        public override void ShowSaveCalibration()
        {
            if (!DB_Window.IsOpen)
            {
                DB_Window.Owner = System.Windows.Application.Current.MainWindow;
                DB_Window.ShowDialog(new CalibrationModeChangeEventArgs(CalibrationDB_Window_Mode.SaveSession));
            }
        }

        public override void ShowFindCalibration()
        {
            if (!DB_Window.IsOpen)
            {
                DB_Window.Owner = System.Windows.Application.Current.MainWindow;
                DB_Window.ShowDialog(new CalibrationModeChangeEventArgs(CalibrationDB_Window_Mode.FindSession));
            }
        }

        /// <summary>
        /// Shows and focuses the single pattern window; it is never recreated here.
        /// </summary>
        public override void ShowPatternWindow()
        {
            AppPatternWindow.Show();
            AppPatternWindow.Focus();
        }

        /// <summary>
        /// Shows the pattern window on a screen other than the one holding the main app,
        /// and maximizes it there so the pattern covers all pixels of that screen.
        /// </summary>
        public override void ShowPatternWindowSecondaryScreen()
        {
            //Show the app.
            AppPatternWindow.Show();
            //Find which screen the main app is on, to make sure the pattern window
            //isn't on the same screen.
            Window mainWindow = System.Windows.Application.Current.MainWindow;
            // Keeps the last screen, in AllScreens order, whose bounds don't contain the main
            // window's top-left corner. With a main screen A and a second screen B, B is chosen;
            // with only one screen, none is.
            System.Windows.Forms.Screen[] screens = System.Windows.Forms.Screen.AllScreens;
            System.Windows.Forms.Screen PatternScreen = null;
            foreach (var screen in screens)
            {
                if (!screen.Bounds.Contains((int)mainWindow.Left, (int)mainWindow.Top))
                {
                    PatternScreen = screen;
                }
            }

            // With no other screen found, the window keeps its position and is not maximized.
            if (PatternScreen != null)
            {
                // The position is set before maximizing, so the window is maximized on the chosen
                // screen.
                AppPatternWindow.Left = PatternScreen.Bounds.X;
                AppPatternWindow.Top = PatternScreen.Bounds.Y;
            }


            AppPatternWindow.Focus();

            if (PatternScreen != null)    // always make the window take up all pixels on the screen for clean patterns
            {
                AppPatternWindow.WindowState = System.Windows.WindowState.Maximized;
            }
        }
        /// <summary>
        /// Does nothing unless the license allows target import and export. Only a full success
        /// returns early with the completion message. A file that is missing, or that fails to
        /// parse or import, falls through to the failure message naming the file.
        /// </summary>
        public override void ImportTargets()
        {
            if (!this.LicensedFeatures.CurrentPermissions.Features.TargetsImportExport)
            {
                return;
            }
            OpenFileDialog OFD = new OpenFileDialog();
            OFD.Filter = "CalMAN Targets File|*.ctfx";

            bool? result = OFD.ShowDialog(System.Windows.Application.Current.MainWindow);
            if (result == true)
            {
                if (File.Exists(OFD.FileName))
                {
                    // This read sits outside the try, so its exceptions are not turned into the
                    // failure message.
                    string xml = CalXML_Writer.GetXmlString(OFD.FileName);
                    try
                    {
                        FullColorspaceTargets_XML targs =
                            (FullColorspaceTargets_XML)CalXML_Writer.XML_StringToObject(typeof(FullColorspaceTargets_XML), xml);
                        ConfigurationManager.ImportTarget(targs, this.CurrentWorkflow.ColorspaceOptions);
                        // The {0} in the localized text is replaced with the imported gamut's
                        // display string.
                        UI_IUserInteraction.ShowUserMessage(
                            Localizer.LOC("TARGET_IMPORT_COMPLETE").Replace("{0}", targs.Gamut.DisplayString),
                            "", System.Windows.Forms.MessageBoxIcon.Asterisk);

                        return;
                    }
                    catch
                    {
                    }
                }
                UI_IUserInteraction.ShowUserMessage(
                                Localizer.LOC("TARGET_IMPORT_FAILED").Replace("{0}", OFD.FileName),
                                "", System.Windows.Forms.MessageBoxIcon.Asterisk);
            }
        }
        /// <summary>
        /// Also gated by the import/export license. Targets are built from the current workflow's
        /// colorspace options before the dialog opens, so they are built even when the user
        /// cancels; the file is written only on OK.
        /// </summary>
        public override void ExportTargets()
        {
            if (!this.LicensedFeatures.CurrentPermissions.Features.TargetsImportExport)
            {
                return;
            }

            FullColorspaceTargets_XML targs = ConfigurationManager.ExportTargets(this.CurrentWorkflow.ColorspaceOptions);

            SaveFileDialog SFD = new SaveFileDialog();
            SFD.Filter = "CalMAN Targets File|*.ctfx";
            bool? result = SFD.ShowDialog(System.Windows.Application.Current.MainWindow);
            if (result == true)
            {
                CalXML_Writer.WriteXMLString(new FileInfo(SFD.FileName), targs, true);
            }
        }


        /// <summary>
        /// Reopens the active calibration session in edit state.
        /// </summary>
        public override void EditCalibration()
        {
            if (!DB_Window.IsOpen)
            {
                DB_Window.Owner = System.Windows.Application.Current.MainWindow;
                DB_Window.ShowDialog(new CalibrationModeChangeEventArgs(
                    CalibrationDB_Window_Mode.StartSession,
                    CalibrationDB_Control_State.Edit,
                    CalibrationDB_Result_Message.DB_NoMessage) { TargetStateObj = ActiveCalibrationSession });
            }
        }

        /// <summary>
        /// Each Edit method from here on also needs its own database permission. It passes the
        /// matching part of the active session, wrapped in an Editable object, as the target state.
        /// </summary>
        public override void EditCurrentIdentity()
        {
            if (!DB_Window.IsOpen && this.LicensedFeatures.CurrentPermissions.DB_Features.EditIdentity)
            {
                DB_Window.Owner = System.Windows.Application.Current.MainWindow;
                DB_Window.ShowDialog(new CalibrationModeChangeEventArgs(
                    CalibrationDB_Window_Mode.IdentityMode,
                    CalibrationDB_Control_State.Edit,
                    CalibrationDB_Result_Message.DB_NoMessage) { TargetStateObj = new EditableIdentity(ActiveCalibrationSession.Identity) });
            }
        }

        public override void EditCurrentCalibrator()
        {
            if (!DB_Window.IsOpen && this.LicensedFeatures.CurrentPermissions.DB_Features.EditCalibrator)
            {
                DB_Window.Owner = System.Windows.Application.Current.MainWindow;
                DB_Window.ShowDialog(new CalibrationModeChangeEventArgs(
                    CalibrationDB_Window_Mode.CalibratorMode,
                    CalibrationDB_Control_State.Edit,
                    CalibrationDB_Result_Message.DB_NoMessage) { TargetStateObj = new EditableCalibrator(ActiveCalibrationSession.Calibrator) });
            }
        }

        public override void EditCurrentClient()
        {
            if (!DB_Window.IsOpen && this.LicensedFeatures.CurrentPermissions.DB_Features.EditClient)
            {
                DB_Window.Owner = System.Windows.Application.Current.MainWindow;
                DB_Window.ShowDialog(new CalibrationModeChangeEventArgs(
                    CalibrationDB_Window_Mode.ClientMode,
                    CalibrationDB_Control_State.Edit,
                    CalibrationDB_Result_Message.DB_NoMessage) { TargetStateObj = new EditableClient(ActiveCalibrationSession.Client) });
            }
        }

        public override void EditCurrentLocation()
        {
            if (!DB_Window.IsOpen && this.LicensedFeatures.CurrentPermissions.DB_Features.EditLocation)
            {
                DB_Window.Owner = System.Windows.Application.Current.MainWindow;
                DB_Window.ShowDialog(new CalibrationModeChangeEventArgs(
                    CalibrationDB_Window_Mode.LocationMode,
                    CalibrationDB_Control_State.Edit,
                    CalibrationDB_Result_Message.DB_NoMessage) { TargetStateObj = new EditableClientLocation(ActiveCalibrationSession.Location) });
            }
        }

        public override void EditCurrentDisplaySystem()
        {
            if (!DB_Window.IsOpen && this.LicensedFeatures.CurrentPermissions.DB_Features.EditWorkstation)
            {
                DB_Window.Owner = System.Windows.Application.Current.MainWindow;
                DB_Window.ShowDialog(new CalibrationModeChangeEventArgs(
                    CalibrationDB_Window_Mode.WorkstationMode,
                    CalibrationDB_Control_State.Edit,
                    CalibrationDB_Result_Message.DB_NoMessage) { TargetStateObj = new EditableWorkstation(ActiveCalibrationSession.Workstation) });
            }
        }

        public override void EditCurrentDisplay()
        {
            if (!DB_Window.IsOpen && this.LicensedFeatures.CurrentPermissions.DB_Features.EditDisplay)
            {
                DB_Window.Owner = System.Windows.Application.Current.MainWindow;
                DB_Window.ShowDialog(new CalibrationModeChangeEventArgs(
                    CalibrationDB_Window_Mode.DisplayMode,
                    CalibrationDB_Control_State.Edit,
                    CalibrationDB_Result_Message.DB_NoMessage) { TargetStateObj = new EditableDisplay(ActiveCalibrationSession.Display) });
            }
        }

        /// <summary>
        /// Opens the workstation editor in the new state with no target object; isArray is passed
        /// on through IsWorkstationArray.
        /// </summary>
        public override void NewDisplaySystem(bool isArray)
        {
            if (!DB_Window.IsOpen && this.LicensedFeatures.CurrentPermissions.DB_Features.EditWorkstation)
            {
                DB_Window.Owner = System.Windows.Application.Current.MainWindow;
                DB_Window.ShowDialog(new CalibrationModeChangeEventArgs(
                    CalibrationDB_Window_Mode.WorkstationMode,
                    CalibrationDB_Control_State.New,
                    CalibrationDB_Result_Message.DB_NoMessage) { IsWorkstationArray = isArray });
            }
        }

        /// <summary>
        /// Uses the DDC window built in InitUI_ChildWindows, shown modelessly and owned by the main
        /// window.
        /// </summary>
        public override void ShowDDC_Window()
        {
            DDC_Window.Owner = System.Windows.Application.Current.MainWindow;
            DDC_Window.Show();//Intialized at Window1VM constructor 
        }

        /// <summary>
        /// Turns the current culture's name into the XmlLanguage that WPF uses for an element's
        /// Language.
        /// </summary>
        public static System.Windows.Markup.XmlLanguage CurrentCultureName
        {
            get
            {
                return XmlLanguage.GetLanguage(CalAppContext.CurrentCulture.Name);
            }
        }

        protected override void ShowLicenseDisplayClient(CalDisplay display)
        {
            // Runs on the UI thread through a blocking Invoke. Nothing is queued unless the
            // license window reports authorization.
            System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                ClientLicenseWindow output = new ClientLicenseWindow(display, this.LicensedFeatures);
                output.ShowDialog();
                if (output.Authorized)
                {
                    DisplayInitObject dInit = display.InitedFrom;
                    // The second argument is the COM port for a serial link, the IP for a socket,
                    // and empty otherwise; for id 5 with neither, the command text is
                    // FindDisplay(5, ).
                    int targID = dInit.DisplayInfo.Value;
                    string targIP = String.Empty;
                    if (dInit.COMM)
                    { targIP = dInit.CommPort.ToString(); }
                    else if (dInit.Socket)
                    { targIP = dInit.IP; }
                    DecodedAppAction act = new DecodedAppAction(
                        string.Format("APPLICATION_SHELL.FindDisplay({0}, {1})", targID, targIP),
                        this, this.CurrentIOContext, null);
                    // The built command is enqueued on the shared action queue as a sync command.
                    AppActionQueue.Instance.EnqueueSyncCommand(act);
                }
            }));
        }

        #endregion //Implement CalAppContext Abstract/Required Properties

        #region "Commands"

        protected override void BuildPrintableReport()
        {
            base.BuildPrintableReport();
        }

        /// <summary>
        /// Prints the open report's pages, or saves them as a PDF.
        /// </summary>
        public override void MakeReportRequest(ReportRequestType request)
        {
            switch (request)
            {
                // UserDefinedWithUI takes the same path as Print; any other request type does
                // nothing.
                case ReportRequestType.Print:
                case ReportRequestType.UserDefinedWithUI:
                    CalPrintEX.PrintReport(CurrentReport.ReportPages, this);
                    break;
                case ReportRequestType.SaveToPDF:
                    CalPrintEX.SaveReportAsPDF(CurrentReport.ReportPages, this);
                    break;
            }
        }

        public override void ShowLoadReportTemplate()
        {
            LoadReportTemplateWindow loadTemplateWindow = new LoadReportTemplateWindow(this);
            loadTemplateWindow.ShowDialog();
        }

        public override System.Drawing.Bitmap[] ScrapeActiveCharts()
        {
            List<System.Drawing.Bitmap> FinalImages = new List<System.Drawing.Bitmap>();
            // Of the images scraped from the workflow canvas, only chart windows are kept; each is
            // converted to a System.Drawing bitmap, and the canvas's order is preserved.
            foreach (Tuple<ChildWindow, BitmapSource> childImage in MainWindow.TheWorkflowCanvas.ScrapeImages())
            {
                if (childImage.Item1 is BaseChartWindow)
                {
                    FinalImages.Add(Util.GetNativeImage(childImage.Item2));
                }
            }
            return FinalImages.ToArray();
        }

        public override void UpdateUILanguage()
        {
            // The language isn't switched in place: the user is asked to restart, and Yes shuts
            // the application down, while No leaves it running.
            if (MessageBox.Show(Localizer.LOC("RESTART_APP_FOR_LANG"),
                "",
                MessageBoxButton.YesNo,
                MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                System.Windows.Application.Current.Shutdown();
            }
        }

        #endregion //Commands

        ChildWindow _UI_CustomerDB;
        /// <summary>
        /// Assigned only by InitUI_ChildWindows during construction; the Show and Edit methods use
        /// them without a null check.
        /// </summary>
        UI_DDC_Window DDC_Window;
        CalibrationDB_Window DB_Window;

        private FixedDocument _FixedDoc;


        /// <summary>
        /// Opens a modal preview bound to this context, which supplies FixedDoc.
        /// </summary>
        public void ShowPrintView()
        {
            CalPrintPreviewWindow appWindow = new CalPrintPreviewWindow();
            appWindow.DataContext = this;
            appWindow.ShowDialog();
        }
    }
}
