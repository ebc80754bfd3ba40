using System.Collections.Generic;
using System.Windows.Forms;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Shows the engine's error and warning messages to the user. Between BeginStartUp and
    /// EndStartUp (the hardware connection at start) they are collected and shown once at the
    /// end.
    /// </summary>
    public static class DllErrorHandler
    {
        static readonly object locker = new object();
        static bool inStartUp = false;
        static List<string> startUpMessages = new List<string>();

        public static string ApplicationName { get; set; }

        public static void BeginStartUp()
        {
            lock (locker)
            {
                inStartUp = true;
            }
        }

        public static void EndStartUp()
        {
            string[] messages;
            lock (locker)
            {
                inStartUp = false;
                messages = startUpMessages.ToArray();
                startUpMessages.Clear();
            }
            if (messages.Length != 0)
            {
                UI_IUserInteraction.ShowUserMessage(string.Join("\n", messages), ApplicationName ?? "", MessageBoxIcon.Hand);
            }
        }

        public static void DllMessages_DllErrorEncountered(object sender, DllErrorEventArgs e)
        {
            ShowMessage(Localizer.GetErrorDescription(e.ErrorValue), MessageBoxIcon.Hand);
        }

        public static void DllMessages_DllWarningEncountered(object sender, DllErrorEventArgs e)
        {
            ShowMessage(Localizer.GetErrorDescription(e.ErrorValue), MessageBoxIcon.Asterisk);
        }

        static void ShowMessage(string message, MessageBoxIcon icon)
        {
            lock (locker)
            {
                if (inStartUp)
                {
                    startUpMessages.Add(message);
                    return;
                }
            }
            UI_IUserInteraction.ShowUserMessage(message, ApplicationName ?? "", icon);
        }
    }
}
