using System;
using System.Windows;
using System.Windows.Forms;
using CalAppPlatform;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace CalUI
{
    /// <summary>
    /// Shows the engine's messages and questions as message boxes on the UI thread, owned by the
    /// application's main window.
    /// </summary>
    public class CalIOPrompt : IUserInteraction
    {
        public void ShowUserMessage(string message, string caption = "", MessageBoxIcon boxIcon = MessageBoxIcon.Information)
        {
            // Queued, so the caller never waits for the box to be dismissed.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                Show(message, caption, MessageBoxButton.OK, boxIcon)));
        }

        public DialogResult GetUserResponse(string message, string caption = "", MessageBoxButtons buttonOptions = MessageBoxButtons.OK, MessageBoxIcon boxIcon = MessageBoxIcon.Information)
        {
            MessageBoxResult result = MessageBoxResult.None;
            Application.Current.Dispatcher.Invoke(new Action(() =>
                result = Show(message, caption, ToWPF(buttonOptions), boxIcon)));
            switch (result)
            {
                case MessageBoxResult.OK: return DialogResult.OK;
                case MessageBoxResult.Yes: return DialogResult.Yes;
                case MessageBoxResult.No: return DialogResult.No;
                default: return DialogResult.Cancel;
            }
        }

        private static MessageBoxResult Show(string message, string caption, MessageBoxButton buttons, MessageBoxIcon boxIcon)
        {
            // The Forms icon values are the Win32 ones, as are WPF's.
            MessageBoxImage icon = (MessageBoxImage)(int)boxIcon;
            Window owner = Application.Current.MainWindow;
            if (owner != null && owner.IsVisible)
                return MessageBox.Show(owner, message, caption, buttons, icon);
            return MessageBox.Show(message, caption, buttons, icon);
        }

        private static MessageBoxButton ToWPF(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel: return MessageBoxButton.OKCancel;
                case MessageBoxButtons.YesNo: return MessageBoxButton.YesNo;
                case MessageBoxButtons.YesNoCancel: return MessageBoxButton.YesNoCancel;
                default: return MessageBoxButton.OK;
            }
        }
    }
}
