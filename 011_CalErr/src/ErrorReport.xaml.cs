/*
 * Shows a crash-report window for an exception and, on request, sends a plain-text report to a
 * SOAP error-reporting service. The constructor builds three text blocks once: the exception
 * chain, application context details, and machine details read through WMI. It puts them in text
 * boxes. SendReport later reads those boxes back, adds the user's optional email and comments,
 * includes the application and system sections only when their check boxes are ticked, and passes
 * the result with a short subject to ReportError. ReportError calls the generated service client
 * with a custom server-certificate validator and turns any failure into a message box, so the
 * window closes whether or not the send succeeded.
 */
using System;
using System.Globalization;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.Management;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Security;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using CalMAN_Workflow;
using CalErr.CalBugs;

namespace CalErr
{
    public partial class ErrorReport : Window
    {
        /// <summary>
        /// Kept so SendReport can build the subject from the top-level message after construction.
        /// </summary>
        private Exception topLevelException;
        private CalAppContext appContext = null;
        /// <summary>
        /// Unit names used by FormatBytes: index i means 1024 to the power i, so TB is the largest
        /// unit ever shown.
        /// </summary>
        private static string[] orders = {"Bytes", "KB", "MB", "GB", "TB"};
        private const int scale = 1024;

        /// <summary>
        /// Every text box is filled here once. SendReport sends whatever the boxes hold when the
        /// user clicks, not freshly gathered data.
        /// </summary>
        public ErrorReport(Exception err, CalAppContext context)
        {
            InitializeComponent();
            // A resource reference rather than a fixed brush, so the background follows the system
            // control colour if it changes while the window is open.
            TopGrid.SetResourceReference(BackgroundProperty, SystemColors.ControlBrushKey);

            this.topLevelException = err;
            this.appContext = context;

            exceptionTextBox.Text = GetErrorSummarary(this.topLevelException);
            calMANTextBox.Text = GetCalMANInfo(this.appContext);
            systemTextBox.Text = GetSystemInfo();
        }

        /// <summary>
        /// Pins min and max height to the height laid out at load, so the user can resize the
        /// window only horizontally.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.MinHeight = this.ActualHeight;
            this.MaxHeight = this.ActualHeight;
        }

        /// <summary>
        /// Writes the command line, then each exception from the outermost inward along
        /// InnerException. For example, a top exception with two nested causes yields the headers
        /// Top Level Exception, Inner Exception 1 and Inner Exception 2. The err argument must not
        /// be null, because the loop reads its InnerException.
        /// </summary>
        private static string GetErrorSummarary(Exception err)
        {
            int nestCount = 1;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(String.Format(CultureInfo.InvariantCulture, "Executed CommandLine: {0}", Environment.CommandLine));
            sb.AppendLine();

            Exception nextError = err;
            sb.AppendLine("Top Level Exception: ");
            sb.AppendLine();
            sb.Append(GetExceptionGuts(nextError));
            while (nextError.InnerException != null)
            {
                nextError = nextError.InnerException;
                sb.AppendLine();
                sb.AppendLine(string.Format("Inner Exception {0}: ", nestCount));
                sb.AppendLine();
                sb.Append(GetExceptionGuts(nextError));
                ++nestCount;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Formats one exception as message, type, source and stack trace lines. A null exception
        /// gives an empty string.
        /// </summary>
        private static string GetExceptionGuts(Exception err)
        {
            if (err != null)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(String.Format(CultureInfo.InvariantCulture, "-Error Message: {0}", err.Message));
                sb.AppendLine(String.Format(CultureInfo.InvariantCulture, "-Exception Type: {0}", err.GetType().ToString()));
                sb.AppendLine(String.Format(CultureInfo.InvariantCulture, "-Source Message: {0}", err.Source));
                sb.AppendLine("-Stack Trace:");
                // An exception that was never thrown has a null stack trace, which appends only a
                // line break here.
                sb.AppendLine(err.StackTrace);
                return sb.ToString();
            }

            return "";
        }

        private void SendReport(object sender, RoutedEventArgs e)
        {
            StringBuilder fullErrorInfo = new StringBuilder();

            // Optional user fields are added only when they contain non-whitespace text, so blank
            // boxes leave no empty labels in the report.
            if (!string.IsNullOrWhiteSpace(emailBox.Text))
            {
                fullErrorInfo.AppendLine(String.Format(CultureInfo.InvariantCulture, "User Email: {0}", emailBox.Text));
                fullErrorInfo.AppendLine();
            }

            if (!string.IsNullOrWhiteSpace(commentsTextBox.Text))
            {
                fullErrorInfo.AppendLine(String.Format(CultureInfo.InvariantCulture, "User Comments: {0}", commentsTextBox.Text));
                fullErrorInfo.AppendLine();
            }

            // What went wrong
            fullErrorInfo.AppendLine("*************");
            fullErrorInfo.AppendLine("* Exception *");
            fullErrorInfo.AppendLine("*************");
            fullErrorInfo.AppendLine();
            // The exception section is always sent. Only the two sections below depend on their
            // check boxes.
            fullErrorInfo.AppendLine(exceptionTextBox.Text);

            // Calman info
            if (enableCalMANInfoCheck.IsChecked.Value)
            {
                fullErrorInfo.AppendLine("**********************");
                fullErrorInfo.AppendLine("* Calman Information *");
                fullErrorInfo.AppendLine("**********************");
                fullErrorInfo.AppendLine();
                fullErrorInfo.AppendLine(this.calMANTextBox.Text);
            }

            if(enableSystemInfoCheck.IsChecked.Value)
            {
                // System info
                fullErrorInfo.AppendLine("**********************");
                fullErrorInfo.AppendLine("* System Information *");
                fullErrorInfo.AppendLine("**********************");
                fullErrorInfo.AppendLine();
                fullErrorInfo.AppendLine(this.systemTextBox.Text);
            }

            // The subject is the entry assembly version, a dash, and the top exception message. It
            // is cut to its first 78 characters, so a 120-character result keeps only characters 0
            // through 77.
            var fullSubject = String.Format("{0} - {1}", Assembly.GetEntryAssembly().GetName().Version, this.topLevelException.Message);

            if (fullSubject.Length > 78)
            {
                fullSubject = fullSubject.Substring(0, 78);
            }
            // ReportError handles its own failures, so Close below runs even when the send fails.
            ReportError(fullErrorInfo.ToString(), fullSubject);

            this.Close();
        }

        private void CancelReport(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Both the transport SSL check and the message-level certificate check are set to Custom
        /// with the validator below before the call. All of this and the client's disposal sit
        /// inside the try, so any error, including a rejected server certificate, only shows a
        /// message box.
        /// </summary>
        private static void ReportError(string body, string subject)
        {
            try
            {
                using (ErrorReportingSoapClient errorReporting = new ErrorReportingSoapClient())
                {
                    errorReporting.ClientCredentials.ServiceCertificate.SslCertificateAuthentication = new X509ServiceCertificateAuthentication();
                    errorReporting.ClientCredentials.ServiceCertificate.SslCertificateAuthentication.CertificateValidationMode = X509CertificateValidationMode.Custom;
                    errorReporting.ClientCredentials.ServiceCertificate.SslCertificateAuthentication.CustomCertificateValidator = new ErrorReportX509CertificateValidator();
                    errorReporting.ClientCredentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.Custom;
                    errorReporting.ClientCredentials.ServiceCertificate.Authentication.CustomCertificateValidator = new ErrorReportX509CertificateValidator();
                    errorReporting.TakeErrorReport(body, subject);
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show("Service Unavailable: " + ex.Message);
            }
        }


        /// <summary>
        /// The workflow and report blocks appear only when their original path is non-blank. The
        /// license list appears only for a developer license or when the command line contains the
        /// CaaS install path.
        /// </summary>
        private static string GetCalMANInfo(CalAppContext context)
        {
            bool isDeveloper = context.LicensedFeatures.CurrentPermissions.Features.IsDeveloperLicense;
            bool isCaas = Environment.CommandLine.Contains(@"Example Vendor\Calman CaaS");

            var info = new StringBuilder();

            var asm = Assembly.GetEntryAssembly().GetName();
            info.AppendLine(String.Format(CultureInfo.InvariantCulture, "{0} version: {1}", asm.Name, asm.Version));

            if (!string.IsNullOrWhiteSpace(context.CurrentWorkflow.OriginalWorkflowBaseFullPath))
            {
                info.AppendLine();
                info.AppendLine(String.Format(CultureInfo.InvariantCulture, "Workflow: {0}", context.CurrentWorkflow.OriginalWorkflowBaseFullPath));
                info.AppendLine(String.Format(CultureInfo.InvariantCulture, "Workflow version: {0}", context.CurrentWorkflow.WorkflowVersion));
            }
            if (!string.IsNullOrWhiteSpace(context.CurrentReport.OriginalReportFullPath))
            {
                info.AppendLine();
                info.AppendLine(String.Format(CultureInfo.InvariantCulture, "Report: {0}", context.CurrentReport.OriginalReportFullPath));
                info.AppendLine(String.Format(CultureInfo.InvariantCulture, "Report version: {0}", context.CurrentReport.WorkflowVersion));
            }
            if(isDeveloper || isCaas)
            {
                info.AppendLine();
                info.AppendLine("Licenses:");
                foreach(var license in context.LicensedFeatures.Licenses)
                {
                    info.AppendLine(license.Description);
                }
            }
            return info.ToString();
        }

        /// <summary>
        /// Each WMI query keeps the last object it returns. A failed query leaves its object null,
        /// and the lines that depend on it are omitted, while the OS language and CLR version are
        /// always written.
        /// </summary>
        private static string GetSystemInfo()
        {
            ManagementObject operatingSystem = null;
            ManagementObject processor = null;

            StringBuilder info = new StringBuilder();

            try
            {
                using (var searcher = new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_OperatingSystem")))
                {
                    foreach (ManagementObject x in searcher.Get())
                    {
                        operatingSystem = x;
                    }
                }
            }
            catch
            {
                operatingSystem = null;
            }

            try
            {
                using (var searcher = new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_Processor")))
                {
                    foreach (ManagementObject x in searcher.Get())
                    {
                        processor = x;
                    }
                }
            }
            catch
            {
                processor = null;
            }

            if (operatingSystem != null)
            {
                info.AppendLine(String.Format(CultureInfo.InvariantCulture, "OS: {0}", operatingSystem["Name"]));
                info.AppendLine(String.Format(CultureInfo.InvariantCulture, "OS Version: {0}", operatingSystem["Version"]));
            }
            info.AppendLine(String.Format(CultureInfo.InvariantCulture, "OS Language: {0}", CultureInfo.CurrentUICulture.EnglishName));

            if (processor != null)
            {
                info.AppendLine(String.Format(CultureInfo.InvariantCulture, "CPU: {0}", processor["Name"]));
                info.AppendLine(String.Format(CultureInfo.InvariantCulture, "CPU Count: {0}", processor["NumberOfCores"]));
                info.AppendLine(String.Format(CultureInfo.InvariantCulture, "CPU Speed: {0}Mhz", processor["CurrentClockSpeed"]));
            }

            if (operatingSystem != null)
            {
                // WMI reports these memory sizes in kilobytes, so each is multiplied by 1024
                // before formatting. For example, 8388608 KB becomes 8589934592 bytes and formats
                // as 8 GB.
                info.AppendLine(String.Format(CultureInfo.InvariantCulture, "Total Physical Memory: {0}", FormatBytes(Convert.ToUInt64(operatingSystem["TotalVisibleMemorySize"].ToString(), CultureInfo.InvariantCulture) * 1024)));
                info.AppendLine(String.Format(CultureInfo.InvariantCulture, "Total Virtual Memory: {0}", FormatBytes(Convert.ToUInt64(operatingSystem["TotalVirtualMemorySize"].ToString(), CultureInfo.InvariantCulture) * 1024)));
                info.AppendLine(String.Format(CultureInfo.InvariantCulture, "Free Physical Memory: {0}", FormatBytes(Convert.ToUInt64(operatingSystem["FreePhysicalMemory"].ToString(), CultureInfo.InvariantCulture) * 1024)));
                info.AppendLine(String.Format(CultureInfo.InvariantCulture, "Free Virtual Memory: {0}", FormatBytes(Convert.ToUInt64(operatingSystem["FreeVirtualMemory"].ToString(), CultureInfo.InvariantCulture) * 1024)));
            }
            info.AppendLine(String.Format(CultureInfo.InvariantCulture, "CLR Version: {0}", Environment.Version));

            return info.ToString();
        }

        /// <summary>
        /// Divides by successive powers of 1024 until the value is below 1024, then prints at most
        /// two decimals with the unit. For example, 1536 gives 1536 / 1024 = 1.5 and so "1.5 KB".
        /// </summary>
        public static string FormatBytes(ulong bytes)
        {
            decimal bytesDecimal = bytes;
            if (bytesDecimal < scale)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0:##.##} {1}", bytesDecimal, orders[0]);
            }

            for (int i = 1; i < orders.Length; ++i)
            {
                // Math.Pow returns a double, so the division runs in double precision before
                // conversion to decimal.
                bytesDecimal = (decimal)(bytes / Math.Pow(scale, i));
                if (bytesDecimal < scale)
                {
                    return string.Format(CultureInfo.InvariantCulture, "{0:##.##} {1}", bytesDecimal, orders[i]);
                }
            }

            // Reached only when the value is still 1024 or more after dividing by 1024 to the
            // fourth power. It is then printed in TB, for example "2048 TB".
            return string.Format(CultureInfo.InvariantCulture, "{0:##.##} {1}", bytesDecimal, orders[orders.Length - 1]);
        }

        /// <summary>
        /// Loads a certificate file with its password and persists the private key. Any import
        /// failure returns null instead of throwing, so a caller must check for null.
        /// </summary>
        private static X509Certificate2 GetCertificate(string certFile, string certPassword)
        {
            X509Certificate2 certificate;
            try
            {
                certificate = new X509Certificate2();
                certificate.Import(certFile, certPassword, X509KeyStorageFlags.PersistKeySet);
            }
            catch (Exception)
            {
                certificate = null;
            }

            return certificate;
        }

        /// <summary>
        /// Accepts a server certificate only if its chain verifies and either its DNS name equals the
        /// expected host or its issuer contains the expected CN. Anything else throws SecurityTokenValidationException,
        /// which aborts the call.
        /// </summary>
        public class ErrorReportX509CertificateValidator : X509CertificateValidator
        {
            public ErrorReportX509CertificateValidator()
            {
            }

            public override void Validate(X509Certificate2 certificate)
            {
                if (certificate == null)
                {
                    throw new ArgumentNullException("certificate");
                }

                // Verify checks the chain under the default policy, so a chain failure throws
                // before either name check runs.
                if (!certificate.Verify())
                {
                    throw new SecurityTokenValidationException("Certificate was not valid");
                }
                // The host name must match exactly; the issuer is a substring match, so any
                // issuer that contains the text passes.
                if (string.Equals(certificate.GetNameInfo(X509NameType.DnsName, false), "errors.vendor.example", StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                if (certificate.Issuer.Contains("CN=Vendor_Intermediate_Apps_CA_20"))
                {
                    return;
                }
 
                throw new SecurityTokenValidationException("Certificate was not issued by a trusted issuer");
            }
        }
    }
}
