/*
 * Shows report file actions (print, load, save encrypted, save raw and new) and forwards each
 * click to the CalAppContext held in CurrentAppContext. The constructor binds the control's own
 * DataContext to that property, so assigning CurrentAppContext is what lets every handler and XAML
 * binding see the context. Each handler reads DataContext again and does nothing while it is not a
 * CalAppContext. Hovering a file icon copies its icon name into a status text, which is cleared
 * when the pointer leaves.
 */
using CalMAN_Workflow;
using Cal.CalIO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace CalUI
{
    /// <summary>
    /// Interaction logic for ReportLoadSaveControl.xaml
    /// </summary>
    public partial class ReportLoadSaveControl : UserControl
    {

        public ReportLoadSaveControl()
        {
            InitializeComponent();
            // Binding DataContext to our own property, rather than setting it once, keeps it in
            // step whenever CurrentAppContext is reassigned later.
            var appContextBinding = new Binding(CurrentAppContextProperty.Name);
            appContextBinding.Source = this;
            this.SetBinding(ReportLoadSaveControl.DataContextProperty, appContextBinding);
        }

        public static readonly DependencyProperty CurrentAppContextProperty =
            DependencyProperty.Register("CurrentAppContext", typeof(CalAppContext), typeof(ReportLoadSaveControl));

        public CalAppContext CurrentAppContext
        {
            get { return (CalAppContext)GetValue(CurrentAppContextProperty); }
            set { SetValue(CurrentAppContextProperty, value); }
        }


        private void Print_Report(object sender, RoutedEventArgs e)
        {
            CalAppContext appContext = this.DataContext as CalAppContext;
            if (appContext != null)
            {
                appContext.MakeReportRequest(ReportRequestType.UserDefinedWithUI);
            }
        }

        private void Load_Report(object sender, RoutedEventArgs e)
        {
            CalAppContext appContext = this.DataContext as CalAppContext;
            if (appContext != null)
            {
                appContext.LoadReport();
            }
        }

        private void Save_Report(object sender, RoutedEventArgs e)
        {
            CalAppContext appContext = this.DataContext as CalAppContext;
            if (appContext != null)
            {
                // The encrypted save; Save_Report_Raw passes false to the same method for an
                // unencrypted copy.
                appContext.SaveReport(doEncrypt: true);
            }
        }

        private void Save_Report_Raw(object sender, RoutedEventArgs e)
        {
            CalAppContext appContext = this.DataContext as CalAppContext;
            if (appContext != null)
            {
                appContext.SaveReport(doEncrypt: false); // Added Raw Data Save
            }
        }

        private void New_Report(object sender, RoutedEventArgs e)
        {
            CalAppContext appContext = this.DataContext as CalAppContext;
            if (appContext != null)
            {
                // Replaces the current report with a fresh ReportWorkflow built on the same
                // context; nothing is saved first in this handler.
                appContext.CurrentReport = new ReportWorkflow(appContext);
            }
        }

        private void FileOpIcon_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The hover text comes from the ToolIcon.IconName value set on the sender, so each
            // file icon must be a Button carrying a string in that property.
            string tooltipText = (string)((Button)(sender)).GetValue(ToolIcon.IconNameProperty);
            FileOperationStatus.Text = tooltipText;
        }
        private void FileOpIcon_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            FileOperationStatus.Text = "";
        }
    }
}
