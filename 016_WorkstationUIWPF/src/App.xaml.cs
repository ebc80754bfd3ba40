/*
 * Starts the program as one instance per session. DoStartup takes a named mutex, optionally after
 * a pause, and then calls StartupApp. StartupApp moves the working directory to the executable's
 * folder, hooks the DLL error and warning events, and builds the main context from the calibration
 * file. It then creates the tray window and its view model. A static not-dedicated event may set a
 * flag while the context is built, and that flag is read once at the end of StartupApp. On exit
 * the mutex is released only if this process acquired it.
 */
namespace WorkstationUI_WPF
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using System.Windows.Markup;
    using System.Windows.Threading;

    using CalAppPlatform;
    using WorkstationUI_Model;

    using LansaVex;

    public partial class App : Application
    {
        /// <summary>
        /// Wraps the current thread culture's name, for example "en-US", as an XmlLanguage.
        /// </summary>
        public static XmlLanguage CurrentCultureName { get { return XmlLanguage.GetLanguage(App.CurrentCulture.Name); } }

        public static System.Globalization.CultureInfo CurrentCulture { get { return System.Threading.Thread.CurrentThread.CurrentCulture; } }

        CalIOPrompt prompts = new CalIOPrompt();
        /// <summary>
        /// The Local\ prefix scopes the named mutex to the current logon session.
        /// </summary>
        const string mutex_id = @"Local\{52F46F71-53CF-463E-81F6-E85F53FBAEE4}";

        Mutex mutex = null;
        /// <summary>
        /// Becomes true only when WaitOne grants ownership. Application_Exit relies on it before
        /// calling ReleaseMutex.
        /// </summary>
        bool hasHandle = false;

        private WorkstationMainContext mainContext;
        TrayWindow widget;
        private static string lastDllMessage = "";
        /// <summary>
        /// Set by the PromptNotDedicated handler and read once after the tray window exists.
        /// </summary>
        private bool needsNotDeditectedPrompt;


        private void ShowMessage(string message)
        {
            prompts.GetUserResponse(message, "",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Asterisk);
        }

        private void DoStartup(object sender, StartupEventArgs e)
        {
            mutex = new Mutex(false, mutex_id);

            // The restart path in CalibrateWizardWindow passes "delay". The 3 second sleep gives
            // the exiting process time to release the mutex before WaitOne runs.
            if (e.Args.Count() > 0 && e.Args.Contains(@"delay"))
            {
                Thread.Sleep(3000);
            }

            try
            {
                try
                {
                    // Waits at most 50 ms. False means another process holds the mutex.
                    hasHandle = mutex.WaitOne(50, false);

                    if (!hasHandle)
                    {
                        MessageBox.Show("Contoso RalteRen Assistant is already running.");
                        this.Shutdown();
                        return;
                    }
                }

                catch (AbandonedMutexException)
                {

                }

                // Also reached after an AbandonedMutexException. In that case hasHandle stays
                // false, because the assignment never ran.
                this.StartupApp();
            }
            catch (Exception ex)
            {
                AppLogger.WriteExceptionMessage(ex);
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
                this.Shutdown();
                return;
            }
        }

        private void StartupApp()
        {
            var WMICs = new WMI_Win32_ComputerSystem();
            
            // Change our executing directory to where the executable lives.
            var fileInfo = new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // Relative paths, such as the calibration filename below, resolve against this
            // directory.
            System.Environment.CurrentDirectory = fileInfo.DirectoryName;

            // register for the errors and messages
            DllMessages.DllErrorEncountered += new DllErrorEventHandler(DllMessages_DllErrorEncountered);
            DllMessages.DllWarningEncountered += new DllErrorEventHandler(DllMessages_DllWarningEncountered);

            Cal.CalIO.UI_IUserInteraction.Prompt = new CalIOPrompt();

            try
            {
                // determine the factory calibration file (.ccfx).
                // This file, MUST be in the application directory
                string calibrationFilename = @"HPL.ccfx";

                // Subscribed before the context is constructed, so an event raised during
                // construction still sets the flag.
                WorkstationUI_Model.WorkstationMainContext.PromptNotDedicated += WorkstationMainContext_PromptNotDedicated;

                // create the main context, responsible for communicating to the back end objects.
                this.mainContext = new WorkstationUI_Model.WorkstationMainContext(prompts, calibrationFilename, new DispatcherSynchronizationContext());
            }
            catch (Exception exc)
            {
                AppLogger.WriteExceptionMessage(exc);
                this.ShowErrorMessage(exc);
                // your done, shut the app down
                this.Shutdown();
                return;
            }

            // An invalid context ends the program without showing any message.
            if (this.mainContext.IsValid == false)
            {
                Application.Current.Shutdown();
                return;
            }

            // create the view model. this class encapsulates all binding UI elements
            var trayWindowVM = new TrayWindowVM(mainContext);

            // create the view.
            this.widget = new TrayWindow(trayWindowVM);

            // Prompts use the tray window as their owner until the wizard window becomes visible.
            CalIOPrompt.MainWindow = this.widget;

            // need to wait until the initialization workflow has completed before showing this window
            this.widget.Show();
            // Show followed at once by Hide realizes the window without leaving it on screen.
            this.widget.Hide();

                // Shown only if the not-dedicated event fired and the settings still allow the
                // message. ShowDialog blocks until the dialog closes.
                if (needsNotDeditectedPrompt && WorkstationMainContext.AppSettings.ShowMessageAgain)
                {
                    var wnd = new TelsalorMessageWithCheckBox(WorkstationMainContext.AppSettings);
                    
                    wnd.ShowDialog();
                }
        }

        private void WorkstationMainContext_PromptNotDedicated(object sender, EventArgs e)
        {
            this.needsNotDeditectedPrompt = true;
        }

        private void DllMessages_DllWarningEncountered(object sender, DllErrorEventArgs e)
        {
            // The warning and error handlers do the same thing: look up the localized text, keep
            // it in the static field, and show it.
            App.lastDllMessage = Localizer.GetErrorDescription(e.ErrorValue);

            this.ShowMessage(App.lastDllMessage);
        }

        private void DllMessages_DllErrorEncountered(object sender, DllErrorEventArgs e)
        {
            App.lastDllMessage = Localizer.GetErrorDescription(e.ErrorValue);

            this.ShowMessage(App.lastDllMessage);
        }
        private void ShowErrorMessage(Exception exception)
        {
            // Used as the text when the exception is null.
            string message = "Unkown Error";

            if (exception != null)
            {
                message = exception.Message + "\n";
                message += exception.StackTrace;
            }

            this.ShowMessage(message);
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {

            // due to annoying issues with Mutex's, have to do the 'hasHandle' to make sure it was ours
            if (this.hasHandle == true && this.mutex != null)
            {
                // Release runs only when this process owns the mutex, and the mutex is disposed
                // afterwards.
                this.mutex.ReleaseMutex();
                this.mutex.Dispose();
            }
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            AppLogger.WriteExceptionMessage(e.Exception);
            // The exception is only logged, not shown, and the program then shuts down.
            this.Shutdown();
        }

    }
}
