/*
 * A modal WPF dialog that binds to its own properties: a list of XML_Layout reports, the one
 * picked, and a flag for whether to import. Each setter raises PropertyChanged only when the value
 * actually changes, which keeps the XAML bindings in step. The constructor fills in defaults and
 * then makes the window its own data context, and ShowDialog converts the WPF result to a Windows
 * Forms DialogResult.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CalMAN_Workflow;
using System.Windows.Threading;
using System.ComponentModel;

namespace CalUI
{
    /// <summary>
    /// Interaction logic for ReportImportWindow.xaml
    /// </summary>
    public partial class ReportImportWindow : Window, INotifyPropertyChanged, IReportImportWindow
    {
        #region Properties

        bool _ImportReport;

        public bool ImportReport
        {
            get { return _ImportReport; }
            set
            {
                if (_ImportReport != value)
                {
                    _ImportReport = value;
                    OnPropertyChanged("ImportReport");
                }
            }
        }

        /// <summary>
        /// Compared by reference, so adding to or clearing the same list raises no notification;
        /// the view only refreshes when a different list is assigned here.
        /// </summary>
        List<XML_Layout> _Reports;

        public List<XML_Layout> Reports
        {
            get
            {
                return _Reports;
            }
            set
            {
                if (_Reports != value)
                {
                    _Reports = value;
                    OnPropertyChanged("Reports");
                }
            }
        }

        XML_Layout _SelectedReport;

        public XML_Layout SelectedReport
        {
            get
            {
                return _SelectedReport;
            }
            set
            {
                if (_SelectedReport != value)
                {
                    _SelectedReport = value;
                    OnPropertyChanged("SelectedReport");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Copies the delegate to a local so that a handler removed on another thread between
            // the null check and the call cannot leave it null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        public ReportImportWindow()
        {
            // initialize the values
            InitializeComponent();

            Owner = Application.Current.MainWindow;
            // show in taskbar
            ShowInTaskbar = true;
            // import the report by default
            ImportReport = true;
            // set the datacontext
            this.DataContext = this;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        // show the dialog
        public new System.Windows.Forms.DialogResult ShowDialog()
        {
            return Util.Convert_WPF_ShowDiaglog(base.ShowDialog());
        }
    }
}
