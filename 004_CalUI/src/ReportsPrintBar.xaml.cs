/*
 * Provides the toolbar for the report view. Most handlers cast the control's DataContext to
 * CalAppContext and pass it print, save-to-PDF, data import, help, properties and report-loading
 * requests. When the DataContext is not a CalAppContext, those handlers do nothing. Goto_Workflow
 * instead expects a Window1VM. AvailableReports is a dependency property whose change callback is
 * routed to the owning instance.
 */
using CalMAN_Workflow;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace CalUI
{
    public partial class ReportsPrintBar : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Registered with a change callback that forwards each change to UpdateSeletedItem on the
        /// ReportsPrintBar that owns the value.
        /// </summary>
        public static readonly DependencyProperty AvailableReportsProperty =
        DependencyProperty.Register("AvailableReports", typeof(ReadOnlyObservableCollection<ReportSource>), typeof(ReportsPrintBar), new PropertyMetadata(UpdateSelectedItemCallback));

        private System.Windows.Data.CompositeCollection tempTry = new System.Windows.Data.CompositeCollection();
        private readonly ComboBoxItem AllReportsSourcesItem = new ComboBoxItem() { Content = "All Report Sources" };

        public ReportsPrintBar()
        {
            InitializeComponent();
        }

        public ReadOnlyObservableCollection<ReportSource> AvailableReports {
            get { return (ReadOnlyObservableCollection<ReportSource>)GetValue(AvailableReportsProperty); }
            set { SetValue(AvailableReportsProperty, value); }
        }

        private static void UpdateSelectedItemCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ReportsPrintBar).UpdateSeletedItem(e);
        }

        private void UpdateSeletedItem(DependencyPropertyChangedEventArgs e)
        {
        }



        /// <summary>
        /// Shows the wait cursor for the duration of the synchronous ImportData call, then restores
        /// the arrow cursor.
        /// </summary>
        private void Pull_Report_Data(object sender, RoutedEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;
            CalAppContext context = this.DataContext as CalAppContext;
            if (context != null)
            {
                context.CurrentWorkflow.ReportsManager.ImportData();
            }
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        private void Save_As_PDF(object sender, RoutedEventArgs e)
        {
            CalAppContext context = this.DataContext as CalAppContext;
            if (context != null)
            {
                context.MakeReportRequest(ReportRequestType.SaveToPDF);
            }
        }

        /// <summary>
        /// When the clicked menu item's DataContext implements IActivate, it becomes the context's
        /// ActiveElement before the help request is made, so the request applies to that item.
        /// Otherwise the current ActiveElement is kept. The request passes null as its first
        /// argument.
        /// </summary>
        private void HelpMenuClick(object sender, RoutedEventArgs e)
        {
            CalAppContext context = this.DataContext as CalAppContext;
            if (context != null)
            {
                FrameworkElement fe_sender = sender as FrameworkElement;
                if (fe_sender != null)
                {
                    IActivate sourceItem = fe_sender.DataContext as IActivate;
                    if (sourceItem != null)
                    {
                        context.ActiveElement = sourceItem;
                    }
                }
                context.MakeChildWindowRequest(null, ChildWindowRequestType.HelpRequest);
            }
        }
        /// <summary>
        /// Performs the same ActiveElement step as HelpMenuClick, followed by a properties request.
        /// </summary>
        private void PropertiesMenuClick(object sender, RoutedEventArgs e)
        {
            CalAppContext context = this.DataContext as CalAppContext;
            if (context != null)
            {
                FrameworkElement fe_sender = sender as FrameworkElement;
                if (fe_sender != null)
                {
                    IActivate sourceItem = fe_sender.DataContext as IActivate;
                    if (sourceItem != null)
                    {
                        context.ActiveElement = sourceItem;
                    }
                }
                context.MakeChildWindowRequest(null, ChildWindowRequestType.PropertiesRequest);
            }
        }

        private void Print_Report(object sender, RoutedEventArgs e)
        {
            CalAppContext context = this.DataContext as CalAppContext;
            if (context != null)
            {
                context.MakeReportRequest(ReportRequestType.Print);
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one expects a Window1VM DataContext and switches its
        /// window mode to Workflow.
        /// </summary>
        private void Goto_Workflow(object sender, RoutedEventArgs e)
        {
            Window1VM context = this.DataContext as Window1VM;
            if(context != null)
            {
                context.CurrentWindowMode = WindowDisplayModes.Workflow;
            }
        }

        /// <summary>
        /// Loads the selected workflow's file only when its path differs from the current report's
        /// OriginalReportFullPath, so selecting the report that is already open does not reload it.
        /// </summary>
        private void workflowSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CalAppContext context = this.DataContext as CalAppContext;
            if (context != null)
            {
                ComboBox source = e.Source as ComboBox;
                if (source != null)
                {
                    WorkflowInfo info = source.SelectedItem as WorkflowInfo;
                    if ((info != null) && (context.CurrentReport.OriginalReportFullPath != info.Path))
                    {
                        context.LoadReportFromFile(info.Path);
                    }
                }
            }
        }
    }
}
