/*
 * Builds and holds the workstation's calibration runtime. The constructor reads the loader XML,
 * then sets up the XML database, the localizer, the settings, logging and both bootstrappers. It
 * then attaches the direct-hardware display and source to the context manager and checks factory
 * and GPU requirements. Later calls act on that shared state: restoring factory calibration,
 * backing up or restoring the database file, finding and configuring a meter, and queuing a full
 * calibration command chain on the shared IOManager. The static loaderPaths is set only by the
 * constructor, and FactoryCalData, RebootRebuildOEM and BackupDB all read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ClientPlatform;
using XmlDB;
using Cal.CalIO;
using System.Threading;
using QuadaZo;
using CalAppPlatform;
using ClientPlatform.Windows;
using System.IO.Ports;
using System.Windows.Forms;
using System.Collections;
using Valmenex.LorneBex;

namespace WorkstationUI_Model
{
    public class WorkstationMainContext
    {
        /// <summary>
        /// Delta-E tolerance passed to the white point, default greyscale, CMS and luminance steps;
        /// the greyscale pass for displays without gains uses 1.0 instead.
        /// </summary>
        private const double dETarget = 0.50;

        /// <summary>
        /// Static event raised from the constructor when a dedicated GPU is required but not active
        /// and the OEM table can be read; handlers must be attached before construction or they
        /// miss it.
        /// </summary>
        public static event EventHandler PromptNotDedicated;

        /// <summary>
        /// Static so that the static FactoryCalData getter can find the database folder; each new
        /// instance overwrites it.
        /// </summary>
        private static Cal.CalIO.LoaderInfo loaderPaths;

        /// <summary>
        /// Context of the run started most recently by DoCurrentCalibration;
        /// AbortCurrentCalibaration cancels it and the completion handlers remove it from
        /// CalContextManager.
        /// </summary>
        private CalContext ioContext;

        /// <summary>
        /// Created in CreateStartupLogging and passed to the workstation bootstrapper, so logging
        /// must be set up before WSC_BootStrapper is built.
        /// </summary>
        private FullLogger NativeLogger;

        /// <summary>
        /// Becomes false when the build requires factory mode on a non-factory system; the
        /// constructor still completes, so callers check this before using the context.
        /// </summary>
        public bool IsValid
        {
            get;
            private set;
        }

        /// <summary>
        /// IO Stuff
        /// </summary>
        private XmlDB.XML_ClientDBProvier XML_DB;

        /// <summary>
        /// Static settings read from the file named by the SETTINGS loader node, or defaults when
        /// that file is not found; SavePath keeps that same path in both cases.
        /// </summary>
        public static WorkstationSettings AppSettings
        {
            get;
            private set;
        }
        /// <summary>
        /// Owns the monitor observer from which the calibration, restore and luminance methods read
        /// monitors and profiles.
        /// </summary>
        public ClientPlatform.ClientBootstrapper WSC_BootStrapper
        {
            get;
            private set;
        }

        /// <summary>
        /// Created from CalIO_BootStrapper with the prompt interface; it holds the attached
        /// display, source and meter responses and creates a context for each calibration run.
        /// </summary>
        public ContextManager CalContextManager
        {
            get;
            private set;
        }

        public bool IsDarkThemeSupported
        {
            get
            {
                return LansaVex.SystemBoardInfo.IsDarkThemeSupported;
            }
        }

        public bool IsBuildInSensorSupported
        {
            get
            {
                return LansaVex.SystemBoardInfo.IsBuildInSensorSupported;
            }
        }

        public int[] BrightnessLevels
        {
            get
            {
                // Values of the board's brightness level table, returned as an array.
                return LansaVex.SystemBoardInfo.BrightnessLevels.Values;
            }
        }
        /// <summary>
        /// Instance view of the static loader information.
        /// </summary>
        public LoaderInfo LoaderPaths
        {
            get
            {
                return loaderPaths;
            }
        }

        protected Cal.CalIO.Bootstrapper CalIO_BootStrapper
        {
            get;
            private set;
        }

        /// <summary>
        /// Prompt interface stored for the later dialogs; the constructor itself uses its prompts
        /// argument directly.
        /// </summary>
        CalAppPlatform.IUserInteraction ContextPrompts
        {
            get;
            set;
        }

        readonly object syncLock = new object();


       
        /// <summary>
        /// The order matters here. The brand file must be read before WorkstationFeatures is
        /// tested, and the loader XML before anything derived from it. The logger must exist before
        /// the bootstrapper that takes it, and the context manager before SetDirectHardware
        /// attaches hardware to it.
        /// </summary>
        public WorkstationMainContext(CalAppPlatform.IUserInteraction prompts, string loaderXML_Path, SynchronizationContext syncContext)
        {
            ContextPrompts = prompts;

            ClientPlatform.AppPaths.DisableWrites = true;
            
            // Relative path, resolved against the current directory at construction time, which is
            // before CreateStartupLogging switches it to the executable's folder.
            WorkstationFeatures.UpdateFromBrandInfoFile("Resources" + Path.DirectorySeparatorChar + "BrandInfo.ccfx");
            loaderPaths = new LoaderInfo(loaderXML_Path);

            XML_DB = new XmlDB.XML_ClientDBProvier(loaderPaths.DB_ConnString);
            // Language sets must be loaded before the localizer is obtained, so that later LOC
            // lookups find their strings.
            Cal.CalIO.LanguageManager.LoadLanguageSets(loaderPaths);
            Localizer.LocalizerObj = Cal.CalIO.LanguageSetLocalizer.GetLocalizer();
            FileInfo LoaderFile = new FileInfo(loaderPaths.UsersXmlPath);

            // The ICC, Logs and License folders are all placed beside the users XML file named in
            // the loader.
            string BaseDir = LoaderFile.DirectoryName;
            string iccPath = Path.Combine(BaseDir, "ICC");
            string logPath = Path.Combine(BaseDir, "Logs");
            string licensePath = Path.Combine(BaseDir, "License");
            ClientPlatform.AppPaths appPaths = new ClientPlatform.AppPaths(iccPath, logPath, licensePath);

            string settingsFile = "";
            // When there is no SETTINGS node, or when the file it names does not exist, a new
            // default settings object is used instead.
            if (loaderPaths.AllXmlNodes.ContainsKey("SETTINGS")) settingsFile = loaderPaths.AllXmlNodes["SETTINGS"];
            if (File.Exists(settingsFile))
                AppSettings = CalAppPlatform.CalXML_Writer.GetSerializedData<WorkstationSettings>(settingsFile);
            else
            {
                AppSettings = new WorkstationSettings();
            }

            AppSettings.SavePath = settingsFile;
            // The same level value is given to the startup logger and to the native bootstrapper.
            int loggingLevels = 255;
            CreateStartupLogging(loggingLevels, loaderPaths);

            

            // CMS_Enabled comes from the loaded settings, so the settings must be read before this
            // line.
            WSC_BootStrapper = new ClientPlatform.Windows.WindowsWorkstationBootstrapper(syncContext, XML_DB, NativeLogger, appPaths, AppSettings.CMS_Enabled);
            // Combines the loader paths, the Windows user name and the workstation bootstrapper
            // into the platform bootstrapper that the CalIO bootstrapper is built from.
            WinNative_Bootstrapper boot_strapper = new WinNative_Bootstrapper(loaderPaths, Environment.UserName, WSC_BootStrapper, loggingLevels);

            CalIO_BootStrapper = new Cal.CalIO.Bootstrapper((CalAppPlatform.PlatformBootstrapper)boot_strapper, syncContext);
            CalContextManager = CalIO_BootStrapper.GetNewContextManager(prompts);

           // Depends on CalIO_BootStrapper and CalContextManager, which are both assigned just
           // above.
           SetDirectHardware();

            CalAppPlatform.DllMessages.SetErrorLevel(int.MaxValue);

            // Set valid first; only the factory check below can turn it false, and the GPU check
            // runs only while it is still true.
            IsValid = true;

            // A failure in factory verification is only logged and does not invalidate the
            // context.
            if (WorkstationFeatures.RequiresFactory)
            {
                if (WorkstationFeatures.IsFactory)
                {
                    try
                    {
                        ImportFactoryCals.VerifyFactoryCalibration(loaderPaths.DB_ConnString, WSC_BootStrapper);
                    }
                    catch (Exception ex)
                    {
                        AppLogger.WriteExceptionMessage(ex);
                    }
                }
                else
                {
                    // A factory-required build on a non-factory system shows a message and marks
                    // the context invalid.
                    prompts.GetUserResponse(Localizer.LOC("dc_NotDC"), "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    IsValid = false;
                }
            }

            // If the OEM table can be read, the UI decides through PromptNotDedicated. If it
            // cannot, discrete graphics is set in the BIOS right away and the user is offered a
            // restart.
            if (IsValid && (WorkstationFeatures.RequiresDedicatedGPU && !WorkstationFeatures.IsDedicatedGPU))
            {
                LansaVex.OEM_Table t=LansaVex.DCD_BIOS_IO.GetOEM_Table();
                if (t != null)
                {
                    OnPromptNotDedicated();
                }
                else
                {
                    LansaVex.BiosConfig.SetDiscreteGraphics();
                    DialogResult result = prompts.GetUserResponse(Localizer.LOC("dc_NoOEM1_TableStartup"), "", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
                    if (result == DialogResult.OK)
                        LansaVex.Shutdown.Restart();
                }
                
            }
        }

        /// <summary>
        /// Moves the process's current directory to the entry executable's folder, so relative
        /// paths resolved later use that folder. It then creates the file logger, writes the
        /// executable's name, version and logging level, and makes it the AppLogger writer.
        /// </summary>
        private void CreateStartupLogging(int loggingLevels, LoaderInfo loaderPaths)
        {
            System.Version tmpVersion = new System.Version();
            tmpVersion = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
            System.IO.FileInfo tmpInfo = new System.IO.FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
            System.Environment.CurrentDirectory = tmpInfo.DirectoryName;
            NativeLogger = new FullLogger(loaderPaths.LoggingPath);

            NativeLogger.LogLevel = loggingLevels;
            NativeLogger.WriteDLLMessage(UI_IO_DebugDevice.UIIO.ToString(), tmpInfo.Name + " - " + tmpVersion.ToString(), LoggingLevels.INFO);
            NativeLogger.WriteDLLMessage(UI_IO_DebugDevice.UIIO.ToString(), String.Format("Default Logging Level : {0}", loggingLevels), LoggingLevels.INFO);
            NativeLogger.WriteDLLMessage(UI_IO_DebugDevice.UIIO.ToString(), "Starting platform display detection", LoggingLevels.INFO);
            // AppLogger output elsewhere in this class reaches NativeLogger only after this call.
            AppLogger.SetLogWriter(NativeLogger);

            
        }

        /// <summary>
        /// Finds the DirectHardware entries among the supported displays and sources and attaches
        /// both as platform-attached. First throws if either entry is missing, which stops the
        /// constructor.
        /// </summary>
        private void SetDirectHardware()
        {
            DisplayDeviceInfo display = CalIO_BootStrapper.ConfigManager.SupportedDisplays.First(val => val.Value.Value == (int)DisplayTypes.DirectHardware).Value;
            SourceDeviceInfo source = CalIO_BootStrapper.ConfigManager.SupportedSources.First(val => val.Value.Value == (int)SourceTypes.DirectHardware).Value;

            DisplayHardwareResponse displayResponse = CalContextManager.AddDisplay(new DisplayInitObject(display.Key, (int)AttachType.ATTACHED_TO_PLATFORM, display));
            SourceHardwareResponse sourceResponse = CalContextManager.AddSource(new SourceInitObject(source.Key, (int)AttachType.ATTACHED_TO_PLATFORM, source));
            // Records both responses as the manager's current display and source.
            CalContextManager.DisplayResponse = displayResponse;
            CalContextManager.SourceResponse = sourceResponse;
            CalContextManager.SourceResponse.Delay = 0.75;
            string DisplayName = displayResponse.DisplayName;
        }


     

        /// <summary>
        /// Reselects the current profile of every available monitor whose profile is calibrated;
        /// monitors without a calibrated profile are left alone.
        /// </summary>
        public void RestoreCalibratedLuminance()
        {
            foreach (ClientPlatform.IMonitor mon in this.WSC_BootStrapper.MonitorObserver.AvailableMonitors)
            {
                if (mon.CurrentProfile.IsCalibrated)
                    mon.CurrentProfile.Select(true ,0);
            }
        }

        /// <summary>
        /// The boolean returned by the profile selection is not used.
        /// </summary>
        public void RestorePowerProfile()
        {
            bool val=DC_PowerProfile.SelectRalteRenProfile(true);
        }

        public bool IsDC_PowerProfile()
        {
            return DC_PowerProfile.IsDC_PP_Selected();
        }
        /// <summary>
        /// After the user confirms, copies each factory calibration set onto the built-in monitor's
        /// profile at the same index, then reselects the current profile. Sets past the profile
        /// count, and profiles that are not XML_MonitorProfileDBStore, are skipped; for example,
        /// three sets and two profiles update profiles 0 and 1 only. A missing built-in monitor
        /// makes First throw, which is logged.
        /// </summary>
        public void RestoreFactoryCalibration()
        {
            
            DialogResult result = ContextPrompts.GetUserResponse(Localizer.LOC("mmRestoreFactoryPopupMessage"), Localizer.LOC("mmRestoreFactoryPopupHeader"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (result == DialogResult.OK)
            {
                // FactoryCalData falls back to a new store when no file exists, so this is
                // non-null whenever loaderPaths is set.
                if (FactoryCalData != null)
                {
                    try
                    {
                        ClientPlatform.IMonitor monitor = this.WSC_BootStrapper.MonitorObserver.AvailableMonitors.First(mon => mon.IsBuiltIn);
                        for (int i = 0; i < FactoryCalData.CalibrationData.Count; i++)
                        {
                            XML_CalibrationSet tmpSet = FactoryCalData.CalibrationData[i];

                            if (i < monitor.Profiles.Length)
                            {
                                if (monitor.Profiles[i] is XML_MonitorProfileDBStore)
                                {
                                    (monitor.Profiles[i] as XML_MonitorProfileDBStore).SetFromCal(tmpSet);
                                }
                            }
                        }
                        monitor.CurrentProfile.Select(true,0);
                    }
                    catch (Exception ex)
                    {
                        AppLogger.WriteExceptionMessage(ex);
                    }
                }

            }
           
        }

        /// <summary>
        /// Loaded once and kept for the rest of the process; later changes to Factory.ccfx on disk
        /// are not read again.
        /// </summary>
        static WorkstationUI.XML_FactoryDataStore _FactoryCalData = null;
        public static WorkstationUI.XML_FactoryDataStore FactoryCalData
        {
            get
            {
                // Factory.ccfx is looked for in the folder of the database file. When it is
                // absent, a default store with MaxCalibratedNits 300 is cached instead.
                if (_FactoryCalData == null)
                {
                    FileInfo dbInfo = new FileInfo(loaderPaths.DB_ConnString);
                    DirectoryInfo di = dbInfo.Directory;

                    string factPath = Path.Combine(di.FullName, "Factory.ccfx");
                    if (File.Exists(factPath))
                    {
                        _FactoryCalData = CalAppPlatform.CalXML_Writer.GetSerializedData<WorkstationUI.XML_FactoryDataStore>(factPath);
                    }
                    else _FactoryCalData = new WorkstationUI.XML_FactoryDataStore() { MaxCalibratedNits = 300 };
                }
               
                return _FactoryCalData;
            }
        }

        public bool IsTestSystem
        {
            get
            {
                // Checks for a folder with a fixed test name under the common application data
                // folder, every time the property is read.
                string testFileDir = String.Format(@"{0}\hpRalteRen.test",  Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                                                  
                return Directory.Exists(testFileDir);
            }
        }
        public bool IsTelsalor()
        {
            // True only for these two model numbers, which GetFactoryTargetNameFromSubsysId also
            // maps to Telsalor.
            if ((LansaVex.SystemBoardInfo.ModelNumber == "824C")
                || (LansaVex.SystemBoardInfo.ModelNumber == "824D")) return true;
            else return false;
        }
        public void RebootDiscrete()
        {
            // The BIOS graphics setting is changed before the prompt, so it stays changed even if
            // the user cancels the restart.
            LansaVex.BiosConfig.SetDiscreteGraphics();
            DialogResult result = ContextPrompts.GetUserResponse(Localizer.LOC("mmRebootNowGPU"), Localizer.LOC("mmRebootNowGPUHeader"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (result == DialogResult.OK)
            {
                LansaVex.Shutdown.Restart();

            }
        }

        /// <summary>
        /// Sets discrete graphics and deletes Factory.ccfx beside the database so it is not found
        /// on the next start, then offers a restart. Both changes happen whether or not the user
        /// confirms.
        /// </summary>
        public void RebootRebuildOEM()
        {
           
                
            
             LansaVex.BiosConfig.SetDiscreteGraphics();
            FileInfo dbInfo = new FileInfo(loaderPaths.DB_ConnString);
            DirectoryInfo di = dbInfo.Directory;

            string factPath = Path.Combine(di.FullName, "Factory.ccfx");
            if (File.Exists(factPath))
            {
                File.Delete(factPath);
            }

            DialogResult result = ContextPrompts.GetUserResponse(Localizer.LOC("mmRebootNowTable"), Localizer.LOC("mmRebootNowTableHeader"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (result == DialogResult.OK)
            {
                LansaVex.Shutdown.Restart();

            }
        }

        /// <summary>
        /// Copies the database file named by DB_ConnString to a path the user chooses, overwriting
        /// any file there. The suggested name ends with today's date as yyyyMMdd and the .cwdbf
        /// extension. Any failure, including a failed copy, is only logged.
        /// </summary>
        public void BackupDB(IWin32Window owner)
        {
            try
            { 
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Filter = Localizer.LOC("BackupFileFilter");
                sfd.FileName = Localizer.LOC("BackupFileName") + DateTime.Now.ToString("yyyyMMdd") + ".cwdbf";
                sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                DialogResult result;
                // A null owner shows the dialog without a parent window.
                if (owner != null)
                    result = sfd.ShowDialog(owner);
                else
                    result = sfd.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    File.Copy(loaderPaths.DB_ConnString, sfd.FileName, true);

                }
            }
            catch (Exception ex)
            {
                AppLogger.WriteExceptionMessage(ex);
            }
        }
        /// <summary>
        /// The restore happens in two checked stages. The chosen file must first deserialize as
        /// XML_DataStore, which otherwise shows BadRestoreFile and stops. The user must then
        /// confirm before XML_DB.RestoreDB replaces the data.
        /// </summary>
        public void RestoreDB(IWin32Window owner)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = Localizer.LOC("BackupFileFilter");
            ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            DialogResult result = ofd.ShowDialog(owner);
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                bool isValid = false;
                XML_DataStore restoreData = null;
                try
                {
                    restoreData = CalAppPlatform.CalXML_Writer.GetSerializedData<XmlDB.XML_DataStore>(ofd.FileName);
                    isValid = true;
                }
                catch (Exception lx)
                {
                    AppLogger.WriteExceptionMessage(lx);
                    ContextPrompts.ShowUserMessage(Localizer.LOC("BadRestoreFile"), "", MessageBoxIcon.Asterisk);
                }
                if (isValid)
                {
                    // The {0} placeholder in the confirmation text is replaced with the chosen
                    // file's path.
                    DialogResult rResult = ContextPrompts.GetUserResponse(Localizer.LOC("DoCalibrationRestore").Replace("{0}",ofd.FileName), "", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
                    if (rResult == System.Windows.Forms.DialogResult.OK)
                    {
                        try
                        {
                            XML_DB.RestoreDB(restoreData);
                        }
                        catch (Exception ex)
                        {
                            AppLogger.WriteExceptionMessage(ex);
                            ContextPrompts.ShowUserMessage(Localizer.LOC("RestoreFailed."), "", MessageBoxIcon.Asterisk);
                        }
                    }

                }
            }

        }


        /// <summary>
        /// Returns whether the current meter is real, connected and ready. needsMeterMode becomes
        /// true for such a meter and returns to false only when a matching mode was found and set
        /// for one of the listed meter types. A true value therefore means the caller still has to
        /// choose a mode.
        /// </summary>
        public bool CheckMeter(out bool needsMeterMode)
        {
            needsMeterMode = false;

            // A simulated meter counts as not connected, so the scan below runs.
            bool meterConnected = (!CalContextManager.MeterResponse.IsSimulated && (CalContextManager.MeterResponse.Status == HardwareConnectionStatus.Connected));
            //Only scan for available meters if there isn't a current meter
            if (!meterConnected)
            {
                int gamma = (int) IO_MeterGammaOptions_Values.Gamma_2_2;

                // Each port name has its first three characters removed and the rest parsed; for
                // example, COM4 gives port 4. An unparsable rest leaves port 0, and an exception
                // for one port is logged without stopping the loop.
                string[] portNames = System.IO.Ports.SerialPort.GetPortNames();

                // Each scan overwrites meterResponses; the result is read from
                // ConnectedMeterResponses instead.
                MeterHardwareResponse[] meterResponses = CalContextManager.GetMetersUSB();
                foreach (string portName in portNames)
                {
                    try
                    {
                        string portNumberText = "";
                        portNumberText = portName.Substring(3);
                        int portNum = 0;
                        Int32.TryParse(portNumberText,out portNum);
                        meterResponses = CalContextManager.GetMetersSerial(gamma, portNum);
                    }
                    catch (Exception ex)
                    {
                        AppLogger.WriteExceptionMessage(ex);
                    }

                }

                //Check connected meters and assign to the current meter if it is not simulated and connected
                MeterHardwareResponse connMeter = CalContextManager.ConnectedMeterResponses.FirstOrDefault(meter => !meter.IsSimulated && meter.Status == HardwareConnectionStatus.Connected);
                // Without a real connected meter, the current response is left as it was and the
                // re-check below fails.
                if (connMeter != null)
                {
                    CalContextManager.MeterResponse = connMeter;
                }

                meterConnected = (!CalContextManager.MeterResponse.IsSimulated && (CalContextManager.MeterResponse.Status == HardwareConnectionStatus.Connected));
                //The meter can only be used once it is ready
                meterConnected = meterConnected && CalContextManager.MeterResponse.Meter.IsReady;
            }

            if (meterConnected)
            {
                needsMeterMode = true;
                //If It is an i1Pro or C6 or Spyder II or Spyder III or ColorEyeXL or ColorCAL or Advanced i1Pro2 set the meter mode for the current target
                if (CalContextManager.MeterResponse.Meter.MeterTypeID == ((int)CalAppPlatform.MeterDevices.EyeOneProTi) ||
                    CalContextManager.MeterResponse.Meter.MeterTypeID == (int)CalAppPlatform.MeterDevices.EyeOne2 ||
                    CalContextManager.MeterResponse.Meter.MeterTypeID == (int)CalAppPlatform.MeterDevices.Spyder2 ||
                     CalContextManager.MeterResponse.Meter.MeterTypeID == (int)CalAppPlatform.MeterDevices.Spyder3 ||
                     CalContextManager.MeterResponse.Meter.MeterTypeID == (int)CalAppPlatform.MeterDevices.ColorEyeXL ||
                     CalContextManager.MeterResponse.Meter.MeterTypeID == (int)CalAppPlatform.MeterDevices.ColorCAL ||
                    CalContextManager.MeterResponse.Meter.MeterTypeID == (int)CalAppPlatform.MeterDevices.i1Pro2_Advanced)
                {
                    //Set the meter Mode for the profile based on current target
                    var currentMonitor = WSC_BootStrapper.MonitorObserver.CurrentMonitor;
                    // FactTargetName is refreshed from the board model number before it is
                    // compared.
                    GetFactoryTargetNameFromSubsysId();
                    string tName = FactTargetName;
                    MeterMode meterMode = new MeterMode();
                    // The target name picks the meter mode: Telsalor, ZaneVaughn split by monitor
                    // manufacturer, the ZigZag group, and any other name, including Passthrough,
                    // which falls to the natural 2.2 mode.
                    if (tName.CompareTo("Telsalor") == 0)
                    {
                        meterMode = CalContextManager.MeterResponse.Meter.SupportedMeterModes.FirstOrDefault(mode => mode.Value == (int)LansaVex.MeterModes.Mode_Telsalor_1_2);
                        if (meterMode != null)
                        {
                            CalContextManager.MeterResponse.Meter.MeterMode = meterMode;
                            needsMeterMode = false;
                        }
                    }
                    else if (tName.CompareTo("ZaneVaughn") == 0)
                    {
                        // IndexOf here is case-sensitive; a manufacturer string containing the
                        // fixed substring selects one mode, and any other manufacturer selects the
                        // Sharp mode.
                        int boeIndex = currentMonitor.Manufacturer.IndexOf("BOE");
                        if (boeIndex >= 0)
                        {
                            meterMode = CalContextManager.MeterResponse.Meter.SupportedMeterModes.FirstOrDefault(mode => mode.Value == (int)LansaVex.MeterModes.Mode_ZaneVaughn_3_4);
                            if (meterMode != null)
                            {
                                CalContextManager.MeterResponse.Meter.MeterMode = meterMode;
                                needsMeterMode = false;
                            }
                        }
                        else
                        {
                            meterMode = CalContextManager.MeterResponse.Meter.SupportedMeterModes.FirstOrDefault(mode => mode.Value == (int)LansaVex.MeterModes.Mode_ZaneVaughn_Sharp_3_4);
                            if (meterMode != null)
                            {
                                CalContextManager.MeterResponse.Meter.MeterMode = meterMode;
                                needsMeterMode = false;
                            }
                        }
                    }
                    else if ((tName.CompareTo("ZigZag360") == 0) || (tName.CompareTo("ZigZag") == 0) ||
                        (tName.CompareTo("Vortex") == 0) || (tName.CompareTo("ArmorHide") == 0) ||
                        (tName.CompareTo("Venus") == 0) || (tName.CompareTo("AnchorBay") == 0))
                    {
                        meterMode = CalContextManager.MeterResponse.Meter.SupportedMeterModes.FirstOrDefault(mode => mode.Value == (int)LansaVex.MeterModes.Mode_ZigZag_Sharp_2_8);
                        if (meterMode != null)
                        {
                            CalContextManager.MeterResponse.Meter.MeterMode = meterMode;
                            needsMeterMode = false;
                        }
                    }
                    else
                    {
                        meterMode = CalContextManager.MeterResponse.Meter.SupportedMeterModes.FirstOrDefault(mode => mode.Value == (int)LansaVex.MeterModes.Mode_Natural_2_2);
                        if (meterMode != null)
                        {
                            CalContextManager.MeterResponse.Meter.MeterMode = meterMode;
                            needsMeterMode = false;
                        }
                    }
                }
            }
            return meterConnected;
        }


        /// <summary>
        /// Cancels the context of the most recent run; each command's completion check then sees
        /// IOCancled and rolls the profile back.
        /// </summary>
        public void AbortCurrentCalibaration()
        {
            if (this.ioContext != null)
            {
                IOManager.Instance.Cancel(ioContext);
            }
        }


        /// <summary>
        /// Set by GetFactoryTargetNameFromSubsysId and read only by CheckMeter.
        /// </summary>
        private string FactTargetName;
        /// <summary>
        /// Selects the target profile, creates a context from the target's options and waits for a
        /// full hardware reset. It then queues white point on displays with gains, or else a 1P
        /// greyscale pass, followed by luminance when supported, the default greyscale pass, CMS
        /// when gamut controls exist, and ICC creation. Each command gets a cancel check; only the
        /// ICC command's own handler applies the targets, renames the profile, removes the context
        /// and calls onComplete(null).
        /// </summary>
        public void DoCurrentCalibration(ClientPlatform.ICalibrationTargetSet Targets, Action<object> onComplete)
        {
            // When no profile matches the target's ProfileID, the current profile stays selected
            // and is the one that gets calibrated.
            IMonitorProfileDBStore store = WSC_BootStrapper.MonitorObserver.CurrentMonitor.Profiles.FirstOrDefault(prof => prof.ProfileID == Targets.ProfileID);
            if (store != null)
            {
                WSC_BootStrapper.MonitorObserver.CurrentMonitor.CurrentProfile = store;
            }

            // Create IO context objects
            Cal.CalIO.OptionsMaster calOptions = new OptionsMaster("autoCalOptions") { IsVideoLevels = false};

            // The targets write their settings into the options before the context is created from
            // them.
            Targets.SetOptions(calOptions);
            this.ioContext = CalContextManager.GetNewContext(calOptions);

            List<ICalCommand> commands = new List<ICalCommand>();

            // Blocks until the reset finishes, so the commands built below start from a reset
            // display.
            this.PreCalReset(ioContext);
            if (ioContext.DisplayResponse.SupportsGains)
            {
                commands.Add(this.CalibrateWhitePoint(ioContext, calOptions, dETarget));
            }
            else
            {
                // Greyscale pass on the 1P data point set with a delta-E tolerance of 1.0; First
                // throws if the display lists no such set.
                commands.Add(this.CalibrateGreyscale(ioContext, calOptions, ioContext.DisplayResponse.DataPointsAvailable.First(points => points.Key == "1P"), 1.0d));
            }

            if (ioContext.DisplayResponse.SupportsLuminance)
            {
                commands.Add(this.CalibrateLuminance(ioContext, calOptions, Targets));
            }
            commands.Add(this.CalibrateGreyscale(ioContext, calOptions, ioContext.DisplayResponse.DataPointsAvailable.First(points => points.IsDefault), dETarget));
            if (ioContext.DisplayResponse.Controls.GamutCoords != CMS_ControlPoints.None)
            {
                commands.Add(this.CalibrateCMS(ioContext, calOptions, dETarget));
            }

            // Queued last, so its completion handler runs after the other steps.
            ICalCommand finalCmd = CreateICC(ioContext, calOptions);

            finalCmd.CommandComplete += (sender, e) =>
                                            {
                                                this.CheckFinalLuminance(Targets, ioContext);
                                                WSC_BootStrapper.MonitorObserver.CurrentMonitor.CurrentProfile.CurrentProfileTargets.CopyTargetsFrom(Targets);
                                                WSC_BootStrapper.MonitorObserver.CurrentMonitor.CurrentProfile.Rename(Targets.Name);
                                                CalContextManager.RemoveContext(this.ioContext);
                                                calOptions.Dispose();
                                                onComplete.Invoke(null);
                                            };
            commands.Add(finalCmd);

            // Snapshot of the profile's calibration taken before any command runs;
            // CheckCanceledContext restores it if the run is cancelled.
            XML_CalibrationSet currentCalibrationData = (WSC_BootStrapper.MonitorObserver.CurrentMonitor.CurrentProfile as XML_MonitorProfileDBStore).CopyCurrentCalibration();
            foreach (var command in commands)
            {
                // Null entries are skipped, for example when CalibrateWhitePoint finds fewer than
                // two measurements.
                if (command != null)
                { 
                    command.CommandComplete += (sender, e) =>
                    {
                        CheckCanceledContext(this.ioContext, currentCalibrationData, onComplete);
                    };
                    // Every queued command is marked SeriesFinalCommand.
                    command.IsLastCommand = CalCommandOrderPosition.SeriesFinalCommand;
                    IOManager.Instance.EnqueueSyncCommand(command);
                }

            }
            
        }

        /// <summary>
        /// Runs after each command and does nothing unless the context was cancelled. On cancel it
        /// cancels every IOManager command, removes the context and disposes its options. It then
        /// restores the saved calibration, reselects the profile and calls onComplete(true), unlike
        /// the null passed on success.
        /// </summary>
        private void CheckCanceledContext(CalContext context, XML_CalibrationSet previousCal, Action<object> onComplete)
        {
            if (context.IOCancled)
            {
                IOManager.Instance.CancelAll();
                CalContextManager.RemoveContext(context);
                context.Options.Dispose();
                (WSC_BootStrapper.MonitorObserver.CurrentMonitor.CurrentProfile as XML_MonitorProfileDBStore).RestoreCalibration(previousCal);

                WSC_BootStrapper.MonitorObserver.CurrentMonitor.CurrentProfile.Select(true,0);
                onComplete.Invoke(true);
            }
        }

        /// <summary>
        /// The target id packs the monitor index into the high byte and the profile index into the
        /// low byte; for example, monitor 1 and profile 2 give (1 &lt;&lt; 8) + 2 = 258. If the
        /// display already holds this id, its controls are refreshed instead.
        /// </summary>
        private void PreCalReset(CalContext IO_Context)
        {
            ClientPlatform.IMonitor monitor = WSC_BootStrapper.MonitorObserver.CurrentMonitor;
            //The target id is actually a combination of both monitor and profile
            int monIndex = WSC_BootStrapper.MonitorObserver.AvailableMonitors.IndexOf(monitor);
            int profIndex = Array.IndexOf(monitor.Profiles, monitor.CurrentProfile);
            ushort Targetid = (ushort)((monIndex << 8) + profIndex);
            if (IO_Context.DisplayResponse.MemoryID != Targetid)
            {

                IO_Context.DisplayResponse.MemoryID = Targetid;
            }
            else
            {
                IO_Context.DisplayResponse.UpdateDisplayControls();
            }
            Reset_Full reset = new Reset_Full(IO_Context.DisplayResponse);
            DirectHardwareCommand command = new DirectHardwareCommand(reset);
            // ExecuteAsyncCommand returns at once; waiting on the handle makes the reset
            // synchronous.
            IOManager.Instance.ExecuteAsyncCommand(command);
            command.WaitHandle.WaitOne();
        }

        /// <summary>
        /// After ICC creation, compares the measured peak luminance with the target on DDC-capable
        /// monitors. It may then move TargetNits to the value actually reached and tell the user.
        /// </summary>
        private void CheckFinalLuminance(ClientPlatform.ICalibrationTargetSet targets, CalContext IO_Context)
        {
            ClientPlatform.IMonitorProfileDBStore db = WSC_BootStrapper.MonitorObserver.CurrentMonitor.CurrentProfile;

            double outNits = IO_Context.Data.GrayScaleData.Y_Max;
            double targetNits = targets.TargetNits;

            // Measured over target; for example, 270 measured against 300 gives 0.9, and 330 gives
            // 1.1.
            double ratioTarget = outNits / targetNits;

            //Check the max nits based on ddc ll or fixed override
            if ((db != null) && (WSC_BootStrapper.MonitorObserver.CurrentMonitor.MonitorDDC.DDC_Supported))
            {
                
                //CHECK LL Range
                int ll_key = WSC_BootStrapper.MonitorObserver.CurrentMonitor.MonitorDDC.BacklightKey;
                ushort minValue, increment, defaultValue, current, max;
                minValue = increment = defaultValue = current = max = 0;
                // Reads the backlight control's minimum, maximum, current, increment and default
                // values; all start at 0, so values the call leaves unchanged compare as 0.
                WSC_BootStrapper.MonitorObserver.CurrentMonitor.MonitorDDC.GetLLCapVals((byte)ll_key, ref minValue, ref max, ref current, ref increment, ref defaultValue);

                //Check based on LL caps
                if ((max >= current) && (targets.TargetNits != Double.MaxValue)) //Max is valid and max >= current, otherwise skip
                {
                    // Below 95% of target, TargetNits becomes the measured value rounded to the
                    // nearest ten; for example, 270 against 300 gives 0.9, so Math.Round(27) * 10
                    // = 270.
                    if (ratioTarget < 0.95)
                    { //It is out of range, the min output is somewhat lower than target, adjust and warn
                        targets.TargetNits = (Math.Round(outNits / 10) * 10);

                        AppLogger.WriteDebugMessage(UI_IO_DebugDevice.UI, "Showing nits tool low message");
                        // The message shows the original target, captured in targetNits before the
                        // change, and the measured value.
                        UI_IUserInteraction.Prompt.ShowUserMessage(Localizer.LOC("UserCalLowNits")?.Replace("{0}", targetNits.ToString("0"))?.Replace("{1}", outNits.ToString("0")), "", MessageBoxIcon.Asterisk);
                    }
                }//Check the lower caps and upper caps as the possible max
                else if (!(max > minValue))// Cant be -1 and currentvalue is lowest possible the reported cap is unreliable
                {
                    // Reached only when max is below current or the target is Double.MaxValue, and
                    // max does not exceed minValue. Above 105% of target, TargetNits becomes the
                    // measured value rounded to a whole number; for example, 330 against 300 gives
                    // 330.
                    if (ratioTarget > 1.05)
                    {   //It is out of range, the max output is higher than the target, change and warn
                        targets.TargetNits = Math.Round(outNits);

                        AppLogger.WriteDebugMessage(UI_IO_DebugDevice.UI, "Showing nits too high message");
                        UI_IUserInteraction.Prompt.ShowUserMessage(Localizer.LOC("UserCalHighNits")?.Replace("{0}", targetNits.ToString("0"))?.Replace("{1}", outNits.ToString("0")), "", MessageBoxIcon.Asterisk);
                    }
                }
            }
        }


        /// <summary>
        /// Picks the best grayscale levels for the given data point set, stores them in the
        /// options, and builds an aligned or unaligned full greyscale command using the de_ITP
        /// formula. Each time the options updater runs, it reapplies the points and levels, turns
        /// on measured white, and throws when no levels matched.
        /// </summary>
        private ICalCommand CalibrateGreyscale(CalContext IO_Context, IOptions currentOptions, DatapointSetDescription points, double dETarget)
        {
            IO_Context.DisplayResponse.DataPoints = points;


            CalLevels bestGS_Levels = AvailableLevelsCalculator.CalculateBestLevels(IO_Context.DisplayResponse.DataPoints.DataPoint_8Bit_BitArray, currentOptions.AvailableGrayscaleLevels, currentOptions);
            currentOptions.SelectedGrayscaleLevels = bestGS_Levels;


            DisplayCommandOptionsUpdater displayOptions = new DisplayCommandOptionsUpdater((calOptions) =>
            {

                if (bestGS_Levels != null)
                {
                    IO_Context.DisplayResponse.DataPoints = points;
                    calOptions.SelectedGrayscaleLevels = bestGS_Levels;
                    calOptions.UseMeasuredWhite = true;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Display.DataPoints.DataPoint_8Bit_BitArray", "No matching levels");
                }
            });

            DisplayCommand greyScaleCal;
            if (points.IsAligned)
                greyScaleCal = new GrayscaleFull_Standard_Cal(IO_Context.DisplayResponse, IO_Context.Data.GrayScaleData, IO_Context.Options, dETarget, DeltaEFormulas.de_ITP); 
            else
                greyScaleCal = new GrayscaleFull_UnAligned_Cal(IO_Context.DisplayResponse, IO_Context.Data.GrayScaleData, IO_Context.Options, dETarget, DeltaEFormulas.de_ITP); 

            greyScaleCal.OptionsUpdater = displayOptions;

            return new ContextIOCommand(greyScaleCal, IO_Context);
        }

        /// <summary>
        /// Uses the 2_Point_Ref15 level family, with the first and last existing greyscale
        /// measurements as cut and gain points, for an interactive cuts and gains command using
        /// JNCD delta-E. With fewer than two measurements it shows a mismatch message and returns
        /// null.
        /// </summary>
        private ICalCommand CalibrateWhitePoint(CalContext IO_Context, IOptions currentOptions, double dETarget)
        {
            CalLevels selectedTwoPoint = currentOptions.AvailableGrayscaleLevels.First(fam => fam.LevelFamily.Key == "2_Point_Ref15");
            IO_Context.Options.SelectedGrayscaleLevels = selectedTwoPoint;
            if (IO_Context.Data.GrayScaleData.Measurements.Count < 2)
            {
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("ERROR_INTERACTIVE_MISMATCH"), "", MessageBoxIcon.Asterisk);

                return null;
            }
            MeasureDataPoint cutPoint = IO_Context.Data.GrayScaleData.Measurements.First();
            MeasureDataPoint gainsPoint = IO_Context.Data.GrayScaleData.Measurements.Last();
            DisplayCommand GreyScaleCal = new GrayscaleCutsGains(cutPoint, gainsPoint, IO_Context.DisplayResponse, IO_Context.Options, dETarget, DeltaEFormulas.Delta_E_JNCD, RunType.Interactive);
            GreyScaleCal.OptionsUpdater = new DisplayCommandOptionsUpdater((options) => { options.SelectedGrayscaleLevels = selectedTwoPoint; }); ;

            return new ContextIOCommand(GreyScaleCal, IO_Context);
        }


        /// <summary>
        /// Sets gamut level 100 and the saturation set with key 5. It then builds either a
        /// virtual-CMS gamut command or a saturation gamut command, both using JND delta-E; the
        /// updater keeps the gamut level at 100.
        /// </summary>
        private ICalCommand CalibrateCMS(CalContext IO_Context, IOptions currentOptions, double dETarget)
        {
            IO_Context.Options.GamutLevel = 100;
            IO_Context.Options.SaturationLevels = IO_Context.Options.AvailableSaturationLevels.First(sats => sats.Key == 5);

            DisplayCommand cmsCommand;
            if (IO_Context.DisplayResponse.CMS.IsVirtual)
            {
                cmsCommand = new FullGamutVirtualAutoCal(IO_Context.Data.GamutData, IO_Context.DisplayResponse, IO_Context.Options, dETarget, DeltaEFormulas.dE_JND);
            }
            else
            {
                cmsCommand = new FullGamutSaturationAutoCal(IO_Context.Data.GamutSaturationData, IO_Context.DisplayResponse, IO_Context.Options, dETarget, DeltaEFormulas.dE_JND, 0.75);
            }
            
            cmsCommand.OptionsUpdater = new DisplayCommandOptionsUpdater((options) => options.GamutLevel = 100);

            return new ContextIOCommand(cmsCommand, IO_Context);
        }
        /// <summary>
        /// Chooses the grayscale levels for the ICC command from candidates that include the 0% and
        /// 100% codes and have more than three active patterns. It takes the first candidate over
        /// 20 unless that one exceeds 25 or none exists, then the last over 10, then the first
        /// candidate. For example, candidates with 5, 33 and 11 bits give 33 first, which is over
        /// 25, so the last over 10, 11, is used.
        /// </summary>
        private ICalCommand CreateICC(CalContext IO_Context, IOptions currentOptions)
        {
            int blackLevel = Utility.GetBitFromPercent(0, currentOptions.Is8Bit, currentOptions.IsVideoLevels);
            int whiteLevel = Utility.GetBitFromPercent(100, currentOptions.Is8Bit, currentOptions.IsVideoLevels);
            List<CalLevels> tmpLevels = new List<CalLevels>();
            CalLevels[] candidateLevels = currentOptions.AvailableGrayscaleLevels.Where(level => level.PatternMask[blackLevel] && level.PatternMask[whiteLevel] && level.PatternMask.CountActiveBits()>3).ToArray();
            // Throws while the command chain is still being built, before any command is queued.
            if (candidateLevels.Length == 0) throw new ArgumentException("No grayscale ramps available");
            CalLevels CurrentLevel = candidateLevels.FirstOrDefault(level => level.PatternMask.CountActiveBits() > 20);
            if (CurrentLevel == null || CurrentLevel.PatternMask.CountActiveBits() > 25)
                CurrentLevel = candidateLevels.LastOrDefault(level => level.PatternMask.CountActiveBits() > 10);
            if (CurrentLevel == null)
                CurrentLevel = candidateLevels.First();

            CreateICC_Command command = new CreateICC_Command(4);

            // The updater writes to currentOptions captured here, not to the options object it
            // receives.
            command.OptionsUpdater = new DisplayCommandOptionsUpdater((updaterOptions) =>
                {
                    currentOptions.SelectedGrayscaleLevels = CurrentLevel;
                    currentOptions.GamutLevel = 100;
                });
            return new ContextIOCommand(command, IO_Context);
        }
        /// <summary>
        /// Selects the level set whose pattern contains only the options' white level and builds a
        /// luminance command toward Targets.TargetNits; when no set matches, the selection is left
        /// null.
        /// </summary>
        private ICalCommand CalibrateLuminance(CalContext IO_Context, IOptions currentOptions, ClientPlatform.ICalibrationTargetSet Targets)
        {
            // 256 entries cover the 8-bit codes 0 to 255, and only the white level's bit is set.
            BitArray whiteOnlyArray = new BitArray(256, false);
            whiteOnlyArray[IO_Context.Options.WhiteLevel] = true;
            CalLevels whiteOnly = IO_Context.Options.AvailableGrayscaleLevels.FirstOrDefault(levels => Utility.CompareBitArrays(levels.PatternMask, whiteOnlyArray));


            IO_Context.Options.SelectedGrayscaleLevels = whiteOnly;
            DisplayCommand luminanceCal = new LuminanceCal(IO_Context.DisplayResponse, IO_Context.Data.GrayScaleData, Targets.TargetNits, IO_Context.Options, dETarget, DeltaEFormulas.de_ITP);
            luminanceCal.OptionsUpdater = new DisplayCommandOptionsUpdater((options) => options.SelectedGrayscaleLevels = whiteOnly);

            return new ContextIOCommand(luminanceCal, IO_Context);
        }

        /// <summary>
        /// Raises PromptNotDedicated with this instance as sender when there is a subscriber.
        /// </summary>
        private void OnPromptNotDedicated()
        {
            if (PromptNotDedicated != null)
                PromptNotDedicated(this, new EventArgs());
        }


        /// <summary>
        /// Maps the board model number to the factory target name that CheckMeter compares; any
        /// model not listed gives Passthrough.
        /// </summary>
        private void GetFactoryTargetNameFromSubsysId()
        {
            if (LansaVex.SystemBoardInfo.ModelNumber == "80D6" ||
                LansaVex.SystemBoardInfo.ModelNumber == "8109")
                FactTargetName = "Aria";
            else if ((LansaVex.SystemBoardInfo.ModelNumber == "80D4") ||
                (LansaVex.SystemBoardInfo.ModelNumber == "8108") ||
                (LansaVex.SystemBoardInfo.ModelNumber == "80D5") ||
                LansaVex.SystemBoardInfo.ModelNumber == "810A")
                FactTargetName = "ZoltarVenition";
            else if ((LansaVex.SystemBoardInfo.ModelNumber == "824C") ||
                (LansaVex.SystemBoardInfo.ModelNumber == "824D"))
                FactTargetName = "Telsalor";
            else if (LansaVex.SystemBoardInfo.ModelNumber == "8270")
                FactTargetName = "Affleck";
            else if ((LansaVex.SystemBoardInfo.ModelNumber == "826B") ||
                (LansaVex.SystemBoardInfo.ModelNumber == "8275") ||
                LansaVex.SystemBoardInfo.ModelNumber == "8277")
                FactTargetName = "ZaneVaughn";
            else if ((LansaVex.SystemBoardInfo.ModelNumber == "844F") ||
                LansaVex.SystemBoardInfo.ModelNumber == "8451")
                FactTargetName = "ZigZag360";
            else if ((LansaVex.SystemBoardInfo.ModelNumber == "8427") ||
                LansaVex.SystemBoardInfo.ModelNumber == "8429")
                FactTargetName = "ZigZag";
            else if ((LansaVex.SystemBoardInfo.ModelNumber == "842A") ||
                LansaVex.SystemBoardInfo.ModelNumber == "842C")
                FactTargetName = "Vortex";
            else if ((LansaVex.SystemBoardInfo.ModelNumber == "842D") ||
                LansaVex.SystemBoardInfo.ModelNumber == "842F")
                FactTargetName = "ArmorHide";
            else if ((LansaVex.SystemBoardInfo.ModelNumber == "860F") ||
                LansaVex.SystemBoardInfo.ModelNumber == "8611")
                FactTargetName = "Venus";
            else if ((LansaVex.SystemBoardInfo.ModelNumber == "860C") ||
                LansaVex.SystemBoardInfo.ModelNumber == "860E")
                FactTargetName = "AnchorBay";
            else // Default to passthrough
                FactTargetName = "Passthrough";
        }
        




        
    }
}
