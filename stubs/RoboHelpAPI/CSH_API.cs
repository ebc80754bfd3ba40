// Stands in for RoboHelpAPI.CSH_API, the help system's context-sensitive help call: only RH_ShowWinHelp,
// which opens the help at its address, or at one topic of it, in the program the system opens addresses with.
using System;
using System.Diagnostics;

namespace RoboHelpAPI
{
    public class CSH_API
    {
        /// <summary>Command that opens the topic whose number is given.</summary>
        public const int HH_HELP_CONTEXT = 1;

        /// <summary>
        /// Opens the help at helpURL; with command HH_HELP_CONTEXT, at the topic numbered topicID.
        /// Returns 0 when the address was handed to the system, else -1 (as the help call fails).
        /// </summary>
        public int RH_ShowWinHelp(object hParent, string helpURL, int command, int topicID)
        {
            string address = GetHelpAddress(helpURL, command, topicID);
            if (address == null)
            {
                return -1;
            }
            try
            {
                Process.Start(new ProcessStartInfo(address) { UseShellExecute = true });
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// The address opened: the help address, with the topic number as its fragment for a topic.
        /// </summary>
        public static string GetHelpAddress(string helpURL, int command, int topicID)
        {
            if (string.IsNullOrEmpty(helpURL))
            {
                return null;
            }
            if (command == HH_HELP_CONTEXT)
            {
                return helpURL + "#<id=" + topicID + ">";
            }
            return helpURL;
        }
    }
}
