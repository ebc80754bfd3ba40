/*
 * Runs the startup splash window: it loads languages and brand settings, then builds the
 * application model and reconnects hardware while showing progress text. The constructor does the
 * synchronous setup: loader paths, the localizer, the brand XML used by the lookups that follow,
 * canvas defaults, the UI provider and the splash text styling. When the window loads, a
 * BackgroundWorker runs InitApplication. That method creates the loader and Window1VM on the UI
 * thread through Dispatcher.Invoke, then connects meters, a source and a display in that order,
 * updating Status between steps. InitApplicationCompleted either closes on error or builds
 * Window1, hands it to the UI provider and sets Success before closing.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

using System.Drawing;

using System.Windows.Shapes;
using System.Windows.Threading;
using System.ComponentModel;
using Cal.CalIO;
using System.Xml;
using System.Threading;
namespace CalUI
{
    /// <summary>
    /// Interaction logic for StatusSplashScreen.xaml
    /// </summary>
    public partial class StatusSplashScreen : System.Windows.Window,INotifyPropertyChanged
    {
        /// <summary>
        /// Milliseconds (2000, so two seconds) the app-context error path waits after showing the
        /// error status, before it closes the splash.
        /// </summary>
        protected const int SplashScreenErrorSleep = 2000;
        /// <summary>
        /// Set true only by InitApplicationCompleted, after mainWindow has been built; every error
        /// path leaves it false.
        /// </summary>
        public bool Success = false;


        /// <summary>
        /// Text shown until the first Status assignment replaces it.
        /// </summary>
        private string _Status = "Loading...";
        private System.Windows.Visibility _ShowText = System.Windows.Visibility.Visible;
        private System.Windows.Media.SolidColorBrush _TextColor = new SolidColorBrush(System.Windows.Media.Colors.White);
        
        /// <summary>
        /// Filled on the UI thread inside InitApplication; it stays null if that creation fails.
        /// </summary>
        public Window1VM MainWindowVM { get; private set; }
        public Window1 mainWindow { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;
        public System.Version CurrentAppVer { get; protected set; }
        public CalAppPlatform.ILoaderPaths LoaderPaths { get; private set; }

        public StatusSplashScreen()
        {
            InitializeComponent();
            CurrentAppVer = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // LoaderPaths is built first because LoadLanguageSets and, later, CreateLoader both
            // take it.
            this.LoaderPaths = new LoaderInfo("Loader.ccfx");
            Cal.CalIO.LanguageManager.LoadLanguageSets(LoaderPaths);
            // The localizer is installed here, so every LOC call later in this window resolves
            // against the loaded language sets.
            CalAppPlatform.Localizer.LocalizerObj = Cal.CalIO.LanguageSetLocalizer.GetLocalizer();
            ResourceDictionary translationsResourceDictionary = Application.Current.Resources;
            XmlDocument xdoc = null;
            // A brand file that is missing or malformed stops construction: the error is rethrown
            // with the file's full path and the original exception as the inner exception.
            try
            {
                xdoc = new XmlDocument();
                xdoc.Load("Config\\BrandInfo.ccfx");
                
            }
            catch (Exception err)
            {
                System.IO.FileInfo f = new System.IO.FileInfo("Config\\BrandInfo.ccfx");
                throw new Exception("Could not load \"" + f.FullName +"\"", err);
            }
            // The navigator is stored before the brand lookups below and the XPath reads in the
            // styling block.
            Util.navBrandInfo = xdoc.CreateNavigator();

            // These conversions sit outside any try, so a non-numeric brand value throws from the
            // constructor. Convert.ToInt32 turns a null string into 0.
            CalMAN_Workflow.WorkflowBase.DefaultCanvasWidth = Convert.ToInt32(Util.GetBrandKey("CanvasWidth"));
            CalMAN_Workflow.WorkflowBase.DefaultCanvasHeight = Convert.ToInt32(Util.GetBrandKey("CanvasHeight"));
            CalMAN_Workflow.UI_Provider.Provider = new WPF_UI_Provider();
            CalMAN_Workflow.DllErrorHandler.ApplicationName = Util.GetBrandKey("ApplicationName");
            this.DataContext = this;
            this.BackgroundImage.Source = new BitmapImage(new Uri(Util.GetBrandImage("SplashScreen"), UriKind.RelativeOrAbsolute));
            // The styling is optional: any failure here is swallowed, keeping the defaults of
            // visible, white text. If the colour read fails, a ShowText change already made stays
            // in place.
            try
            {
                bool showtext;
                // Only a parseable "true" or "false" changes ShowText. A false value hides the
                // text but keeps its layout space, and a missing attribute leaves the default.
                if(bool.TryParse((string)Util.navBrandInfo.Evaluate("string(//Config/@TextOnSplash)"),out showtext))
                {
                    this.ShowText = showtext ? Visibility.Visible : Visibility.Hidden;
                }

                System.Windows.Media.Color convertedcolor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString((string)Util.navBrandInfo.Evaluate("string(//Colors/@SplashScreenTextColor)"));

                this.TextColor = new SolidColorBrush(convertedcolor);

                
            }
            catch
            {

            }
        }

        /// <summary>
        /// The setter is called from the worker thread during startup. After raising the change, it
        /// pumps pending draw events so the new text is painted while work continues.
        /// </summary>
        public string Status
        {
            get
            {
                return _Status;
            }
            set
            {
                if (_Status != value)
                {
                    _Status = value;
                    NotifyPropertyChanged("Status");
                    Util.DoAllDrawEvents(this.Dispatcher);
                }

            }
        }

        public Visibility ShowText
        {
            get
            {
                return _ShowText;
            }
            set
            {
                if (_ShowText != value)
                {
                    _ShowText = value;
                    NotifyPropertyChanged("ShowText");
                }

            }
        }

        public SolidColorBrush TextColor
        {
            get
            {
                return _TextColor;
            }
            set
            {
                if (_TextColor != value)
                {
                    _TextColor = value;
                    NotifyPropertyChanged("TextColor");
                }

            }
        }

        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #region Background initialization

        /// <summary>
        /// Starting the work on a BackgroundWorker lets the splash render and update Status while
        /// initialization runs.
        /// </summary>
        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            {
                BackgroundWorker worker = new BackgroundWorker();

                worker.DoWork += new DoWorkEventHandler(this.InitApplication);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(InitApplicationCompleted);

                worker.RunWorkerAsync(new DispatcherSynchronizationContext());
            }
        }

        /// <summary>
        /// Runs on the worker thread. Objects tied to the UI thread are created inside
        /// Dispatcher.Invoke, which blocks until the delegate finishes, so their results are ready
        /// on the next line.
        /// </summary>
        private void InitApplication(object sender, DoWorkEventArgs e)
        {
            try
            {
                Status = CalAppPlatform.Localizer.LOC("INIT_LOADER");
                Cal.CalIO.Bootstrapper calLoader = null;
                // CreateLoader runs on the UI thread, and its result reaches calLoader through the
                // closure.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    calLoader = CreateLoader();
                }));



                Status = CalAppPlatform.Localizer.LOC("INIT_IOENGINE");

                // This counter brackets only the Window1VM creation below.
                Cal.CalIO.PerformanceCounters.AppContextCreate.Start();
                // The delegate is queued at Background priority, yet Invoke still waits for it to
                // finish before the counter stops.
                this.Dispatcher.Invoke(new Action(() =>
                {


                    
                    try
                    {
                        this.MainWindowVM = new Window1VM(calLoader);
                    }
                    catch (Exception createAppContextExeption)
                    {
                        // The error is logged, shown and reported in Status; then, after the
                        // pause, the splash is closed and the exception rethrown into the outer
                        // catch.
                        CalAppPlatform.AppLogger.WriteExceptionMessage(createAppContextExeption);
                        System.Windows.MessageBox.Show("Error Creating Application\n" + createAppContextExeption.Message);
                        Status = CalAppPlatform.Localizer.LOC("INIT_ERROR");
                        System.Threading.Thread.Sleep(SplashScreenErrorSleep);


                        CloseMe();
                        throw;
                    }
                    
                }), System.Windows.Threading.DispatcherPriority.Background);
                Cal.CalIO.PerformanceCounters.AppContextCreate.Stop();

                // Sound files are given as relative paths under a Sounds folder.
                Sounds.ReadOnePath = "Sounds\\Read.wav";
                Sounds.SeriesCompletePath = "Sounds\\Rewind.wav";
                Sounds.ReadIncreasePath = "Sounds\\High.wav";
                Sounds.ReadDecreasePath = "Sounds\\Low.wav";
                
                // Util.contextmanager is set before ConnectLastHardware and everything after
                // startup uses the context manager.
                Util.contextmanager = this.MainWindowVM.TheContextManager;
                Status = CalAppPlatform.Localizer.LOC("INIT_LOADSETTINGS");
                ConnectLastHardware();


                Status = CalAppPlatform.Localizer.LOC("INIT_UI");
                System.Threading.Thread.Sleep(10);

            }
            catch (Exception err)
            {
                // Any startup failure is logged, then rethrown wrapped from within a dispatcher
                // call; when DoWork fails, InitApplicationCompleted receives a non-null e.Error.
                CalAppPlatform.AppLogger.WriteExceptionMessage(err);
                this.Dispatcher.Invoke(new Action(() =>
                {
                    throw new Exception("threaded exccption", err);
                }));
            }
        }

        /// <summary>
        /// Builds the Bootstrapper from Loader.ccfx in the current directory. It is called on the
        /// UI thread, so its own Dispatcher.Invoke calls run directly.
        /// </summary>
        private Bootstrapper CreateLoader()
        {
            string loaderPath= "";
            try
            {
                string workingdir = System.IO.Directory.GetCurrentDirectory();
                loaderPath = System.IO.Path.Combine(workingdir, "Loader.ccfx");
                if (!System.IO.File.Exists(loaderPath))
                {
                    // A missing loader file is reported and the splash closed; the construction
                    // below still runs afterwards.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        Cal.CalIO.UI_IUserInteraction.ShowUserMessage("File not found: " + loaderPath, "Error", System.Windows.Forms.MessageBoxIcon.Hand);
                        Close();
                    }));
                }
                // The bootstrapper receives a synchronization context bound to the application's
                // dispatcher, along with the loader paths and the current user name.
                Cal.CalIO.Bootstrapper _theApp = new Cal.CalIO.Bootstrapper(new CalWinCOM.WinCOM_Bootstrapper(LoaderPaths, Environment.UserName), new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                
                if (_theApp != null)
                {
                    return _theApp;
                }
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                // A missing directory is reported with the loader path appended to the localized
                // message, then rethrown to InitApplication.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    Cal.CalIO.UI_IUserInteraction.ShowUserMessage(CalAppPlatform.Localizer.LOC("UI_ERROR_NO_LOADER_XML")+ loaderPath, Environment.UserName, System.Windows.Forms.MessageBoxIcon.Asterisk);
                }));
                
                throw;
            }
            throw new Exception("CalLoader creation failed, object is null");
        }

        /// <summary>
        /// Raised on the UI thread, because the worker was started from the Loaded handler there.
        /// </summary>
        private void InitApplicationCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            
            
                // On a worker error the splash just closes, leaving Success false and mainWindow
                // null.
                if (e.Error != null)
                {
                    this.Close();
                    return;
                }

                //Should only be null if a general failure happenes before MainWindowVM creation
                if (MainWindowVM == null)
                {
                    throw new Exception("Failed to create MainWindowVM.");
                }


                Cal.CalIO.PerformanceCounters.WindowNew.Start();
                // The main window is built from the finished view model. The provider cast holds
                // because the constructor installed a WPF_UI_Provider.
                mainWindow = new Window1(MainWindowVM);
                Cal.CalIO.PerformanceCounters.WindowNew.Stop();
                (CalMAN_Workflow.UI_Provider.Provider as WPF_UI_Provider).SetMainUI(mainWindow);

                // Success is set before Close, so it is already true when the window finishes
                // closing.
                this.Success = true;
                this.Close();
            
        }

        /// <summary>
        /// Reconnects hardware between BeginStartUp and EndStartUp, in the order meters, source,
        /// display, each timed by its own counter. An exception skips EndStartUp and the remaining
        /// steps.
        /// </summary>
        private void ConnectLastHardware()
        {
            CalMAN_Workflow.DllErrorHandler.BeginStartUp();
            Status = CalAppPlatform.Localizer.LOC("INIT_CONNECTING_METERS"); 
            Cal.CalIO.PerformanceCounters.MeterConnect.Start();
            // An initial meter, built from SupportedMeters entry 11, becomes the current
            // MeterResponse before any restored meters are tried.
            MeterInitObject meterInitRequest = new MeterInitObject(11, "12345678", MainWindowVM.ConfigManager.SupportedMeters[11]);
            MeterHardwareResponse meterHardwareResponse = MainWindowVM.TheContextManager.AddMeter(meterInitRequest);
            MainWindowVM.TheContextManager.MeterResponse = meterHardwareResponse;
            bool hasHardwareConnection = false;
            bool firstvalid = false;
            // Restored meters are tried only when the settings hold a list and the
            // reconnect-on-startup preference is on.
            if (MainWindowVM.CurrentAppSettings.RestoredMeters != null && MainWindowVM.CurrentAppSettings.UI_Preferences.ReconnectHardwareOnStartup)
            {
                foreach(XML_MeterInit restoredmeter in MainWindowVM.CurrentAppSettings.RestoredMeters)
                {
                    MeterInitObject initObj = restoredmeter.GetMeterInitObj();
                    meterHardwareResponse = MainWindowVM.TheContextManager.AddMeter(initObj);
                    // Any non-simulated response sets hasHardwareConnection, whatever its status.
                    // Each Connected response replaces MeterResponse, so the last connected meter
                    // in the list stays current. A Fail response is removed from the context
                    // manager.
                    if (meterHardwareResponse != null)
                    {
                        if (!meterHardwareResponse.IsSimulated)
                        {
                            hasHardwareConnection = true;
                        }
                        if (meterHardwareResponse.Status == HardwareConnectionStatus.Connected)
                        {
                            firstvalid = true;
                            MainWindowVM.TheContextManager.MeterResponse = meterHardwareResponse;
                        }
                        else if (meterHardwareResponse.Status == HardwareConnectionStatus.Fail)
                        {
                            MainWindowVM.TheContextManager.RemoveMeter(meterHardwareResponse);
                        }
                    }
                }
            }
            // A USB scan follows when no real hardware answered or no restored meter connected.
            // For example, a single simulated restored meter that connects still leads to a scan.
            if (!hasHardwareConnection || !firstvalid)
            {
                // The preference is checked again here, so with reconnect off no scan happens even
                // when the meter list was empty.
                if (MainWindowVM.CurrentAppSettings.UI_Preferences.ReconnectHardwareOnStartup)
                {
                    MeterHardwareResponse[] responses = MainWindowVM.TheContextManager.GetMetersUSB();
                    if (responses.Length > 0)
                    {
                        // Scanned from the end, so the last connected entry in the returned array
                        // is chosen. An empty result aborts startup only when no meter, not even
                        // the virtual one, is connected.
                        for (int i = responses.Length - 1; i >= 0; i--)
                        {
                            if (responses[i].Status == HardwareConnectionStatus.Connected)
                            {

                                MainWindowVM.TheContextManager.MeterResponse = responses[i];
                                break;
                            }
                        }
                    }
                    else if (MainWindowVM.TheContextManager.MeterResponse == null)
                    {
                        Status = "Could not connect to simulated meter";
                        throw new Exception("Could not connect to simulated meter");
                    }
                }
            }
            Cal.CalIO.PerformanceCounters.MeterConnect.Stop();
            Status = CalAppPlatform.Localizer.LOC("INIT_CONNECTING_SOURCES");
            Cal.CalIO.PerformanceCounters.SourceConnect.Start();
            // The source is connected only when a restored source exists, reconnect is on and its
            // setup does not ask to wait for connection. The response is stored as SourceResponse,
            // and a Fail response is also removed from the context manager.
            if (MainWindowVM.CurrentAppSettings.RestoredSource != null && MainWindowVM.CurrentAppSettings.UI_Preferences.ReconnectHardwareOnStartup)
            {
                var sourceInitObj = MainWindowVM.CurrentAppSettings.RestoredSource.GetSourceInitObject();
                if (!MainWindowVM.CurrentAppSettings.RestoredSource.SourceInfo.Setup.WaitConnect)
                {
                    SourceHardwareResponse sourceHardwareResponse = MainWindowVM.TheContextManager.AddSource(sourceInitObj);
                    MainWindowVM.TheContextManager.SourceResponse = sourceHardwareResponse;
                    if (sourceHardwareResponse.Status == HardwareConnectionStatus.Fail)
                    {
                        MainWindowVM.TheContextManager.RemoveSource(sourceHardwareResponse);
                    }
                }
            }
            Cal.CalIO.PerformanceCounters.SourceConnect.Stop();


            Status = CalAppPlatform.Localizer.LOC("INIT_CONNECTING_DISPLAY");
            Cal.CalIO.PerformanceCounters.DisplayConnect.Start();
            // Only a Connected display becomes DisplayResponse, and only a Fail one is removed;
            // any other status leaves both untouched.
            if (MainWindowVM.CurrentAppSettings.RestoredDisplay != null && MainWindowVM.CurrentAppSettings.UI_Preferences.ReconnectHardwareOnStartup)
            {
                var displayInitObj = MainWindowVM.CurrentAppSettings.RestoredDisplay.GetDisplayInitObject();
                DisplayHardwareResponse displayHardwareResponse = MainWindowVM.TheContextManager.AddDisplay(displayInitObj);
                if (displayHardwareResponse != null)
                {
                    if (displayHardwareResponse.Status == HardwareConnectionStatus.Connected)
                    {
                        MainWindowVM.TheContextManager.DisplayResponse = displayHardwareResponse;
                    }
                    if (displayHardwareResponse.Status == HardwareConnectionStatus.Fail)
                    {
                        MainWindowVM.TheContextManager.RemoveDisplay(displayHardwareResponse);
                    }

                }
            }
            // The startup bracket closes before the display counter stops.
            CalMAN_Workflow.DllErrorHandler.EndStartUp();
            Cal.CalIO.PerformanceCounters.DisplayConnect.Stop();
        }

        /// <summary>
        /// Marshals Close to the window's dispatcher. When called from a delegate already running
        /// on that dispatcher, as in the app-context error path, it runs directly.
        /// </summary>
        private void CloseMe()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                Close();
            }));
        }


        #endregion
    }
}
