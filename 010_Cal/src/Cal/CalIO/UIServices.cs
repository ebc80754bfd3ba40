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
            isBusy = true;
            ShowBusyCursor(dispatcher);
        }

        /// <summary>
        /// Kept apart so that a thread without a dispatcher (Mono, no WPF) never loads PresentationCore.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ShowBusyCursor(Dispatcher dispatcher)
        {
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
