using System;
using System.Windows.Documents;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace CalUI
{
    /// <summary>
    /// Represents a control that creates an instance of the default system web browser,
    /// navigating to the link URI set on this control.
    /// </summary>
    public sealed class ExternalHyperlink : Hyperlink
    {
        /// <summary>
        /// Constructs an instance of ExternalHyperlink.
        /// </summary>
        public ExternalHyperlink()
        {
            RequestNavigate += new RequestNavigateEventHandler(NavigateByDefaultProcess);
        }

        private void NavigateByDefaultProcess(object sender, RequestNavigateEventArgs e)
        {
            Uri uri = NavigateUri;
            // Only absolute URIs are opened, through the shell's default handler. Relative or
            // missing links do nothing.
            if (uri != null && uri.IsAbsoluteUri)
            {
                Process.Start(uri.ToString());
            }
        }
    }
}
