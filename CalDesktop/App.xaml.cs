using System.Windows;
using System.Windows.Threading;
using CalUI;

namespace CalDesktop
{
    /// <summary>
    /// The start: the splash screen loads the settings and hardware and builds the main window; the
    /// program runs until that window closes. An unhandled error is shown in the error report.
    /// </summary>
    public partial class App : Application
    {
        private StatusSplashScreen splash;

        private void App_Startup(object sender, StartupEventArgs e)
        {
            Cal.CalIO.UI_IUserInteraction.Prompt = new CalIOPrompt();
            splash = new StatusSplashScreen();
            splash.ShowDialog();
            if (!splash.Success)
            {
                Shutdown();
                return;
            }
            MainWindow = splash.mainWindow;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow.Show();
        }

        /// <summary>
        /// The report needs the application's context, so an error before the main view model
        /// exists stays unhandled.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (splash == null || splash.MainWindowVM == null)
                return;
            e.Handled = true;
            new CalErr.ErrorReport(e.Exception, splash.MainWindowVM).ShowDialog();
            if (MainWindow == null || !MainWindow.IsVisible)
                Shutdown();
        }
    }
}
