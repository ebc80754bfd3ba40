/*
 * Provides a dialog window for editing a ReportSourcesManager's report sources. The window uses
 * itself as DataContext so its XAML can bind to SourcesManager. Its button handlers take the
 * ReportSource from the clicked button's DataContext and pass add, remove and browse requests to
 * the manager or to that source's DataSourceProp.
 */
using System.Windows;
using System.Windows.Controls;
using CalMAN_Workflow;

namespace CalUI
{
    /// <summary>
    /// Interaction logic for ReportSourcesEditor.xaml
    /// </summary>
    public partial class ReportSourcesEditor : Window, IReportSourcesEditor
    {
        public ReportSourcesManager SourcesManager { get; private set; }
        public ReportSourcesEditor(ReportSourcesManager sourcesManager)
        {
            // The owner is set before the window is shown, so the dialog stays above the
            // application's main window.
            Owner = Application.Current.MainWindow;
            SourcesManager = sourcesManager;
            InitializeComponent();
            this.DataContext = this;
        }
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // Removal is skipped while the manager reports that no source may be removed.
            if (SourcesManager.CanRemoveSource)
            {
                SourcesManager.RemoveReportSource((sender as Button).DataContext as ReportSource);
            }
        }

        private void FileBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            if((sender as Button).DataContext is ReportSource)
            {
                ((sender as Button).DataContext as ReportSource).DataSourceProp.PromptNewContext();
            }
        }

        private void Add_ReportSource(object sender, RoutedEventArgs e)
        {
            SourcesManager.AddReportSource();
            
        }

        private void DataSourceBrowse_Button_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as Button).DataContext is ReportSource)
            {
                DataSourceProperty prop = ((sender as Button).DataContext as ReportSource).DataSourceProp;
                if (prop != null)
                {
                    prop.PromptNewContext();
                }
            }
        }

        /// <summary>
        /// Uses the same source lookup as the other browse handlers, but asks the data source to
        /// prompt for a new layout instead of a new context.
        /// </summary>
        private void LayoutDataSourceBrowse_Button_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as Button).DataContext is ReportSource)
            {
                DataSourceProperty prop = ((sender as Button).DataContext as ReportSource).DataSourceProp;
                if (prop != null)
                {
                    prop.PromptNewLayout();
                }
            }
        }

        private void MultiDataSourceBrowse_Button_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as Button).DataContext is ReportSource)
            {
                DataSourceProperty prop = ((sender as Button).DataContext as ReportSource).DataSourceProp;
                if (prop != null)
                {
                    prop.PromptMultiNewContext();
                }
            }
        }

        /// <summary>
        /// Hides Window.ShowDialog so callers get a Windows Forms DialogResult, converted from
        /// WPF's nullable bool result by Util.Convert_WPF_ShowDiaglog.
        /// </summary>
        public new System.Windows.Forms.DialogResult ShowDialog()
        {
            return CalUI.Util.Convert_WPF_ShowDiaglog(base.ShowDialog());
        }

        private void Edit_Datapoint_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
