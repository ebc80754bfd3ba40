using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace Cal.CalIO
{
    /// <summary>
    /// Shows the wait cursor while the UI thread is busy; the cursor is cleared when its dispatcher next goes idle.
    /// </summary>
    internal static class UIServices
    {
        private static bool isBusy;

        public static void SetBusyState()
        {
            var dispatcher = Dispatcher.FromThread(System.Threading.Thread.CurrentThread);
            if (isBusy || dispatcher == null)
                return;
            ShowBusy(dispatcher);
        }

        /// <summary>
        /// Apart from SetBusyState, so that a thread with no dispatcher (no WPF) never loads the cursor types.
        /// </summary>
        static void ShowBusy(Dispatcher dispatcher)
        {
            isBusy = true;
            Mouse.OverrideCursor = Cursors.Wait;
            new DispatcherTimer(TimeSpan.Zero, DispatcherPriority.ApplicationIdle, (sender, e) =>
            {
                isBusy = false;
                Mouse.OverrideCursor = null;
                ((DispatcherTimer)sender).Stop();
            }, dispatcher);
        }
    }
}
