namespace hpdca.ux.Extensions
{
    using System;
    using System.Globalization;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;

    public static class ActionExtentions
    {
        /// <summary>
        /// Runs the action on the WPF UI thread: at once when already there or when no WPF
        /// application runs, else queued to the application's dispatcher.
        /// </summary>
        public static void OnUIThread(this Action action)
        {
            Dispatcher dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// Runs the action on the UI thread once the delay has passed, leaving the caller free
        /// to return at once.
        /// </summary>
        public static void DelayExecute(this Action action, TimeSpan delay)
        {
            Task.Delay(delay).ContinueWith(t => action.OnUIThread());
        }
    }

    public static class StringExtentions
    {
        public static string DefaultDecimalSeparator
        {
            get { return CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator; }
        }

        /// <summary>True when the text is the current culture's list separator.</summary>
        public static bool IsListSeparator(this string text)
        {
            return text == CultureInfo.CurrentCulture.TextInfo.ListSeparator;
        }

        /// <summary>True when the text is the current culture's decimal separator.</summary>
        public static bool IsDecimalSeparator(this string text)
        {
            return text == DefaultDecimalSeparator;
        }
    }

    public static class TaskHelper
    {
        /// <summary>
        /// Starts the task and waits for its result while the dispatcher keeps processing
        /// messages, so a UI-thread caller does not freeze the window; the wait ends through a
        /// callback queued at the given priority.
        /// </summary>
        public static T WaitTaskSync<T>(Dispatcher dispatcher, Func<Task<T>> start, DispatcherPriority priority)
        {
            Task<T> task = start();
            DispatcherFrame frame = new DispatcherFrame();
            task.ContinueWith(t => dispatcher.BeginInvoke(priority, new Action(() => frame.Continue = false)));
            Dispatcher.PushFrame(frame);
            return task.Result;
        }
    }
}
