using System.Windows;
using CalMAN_Workflow;

namespace CalUI
{
    /// <summary>
    /// The main window: the main menu, the workflow navigation on the left, the child windows of the
    /// selected page in the middle, and the properties, settings or help panel on the right.
    /// </summary>
    public partial class Window1 : Window, IMainUI, IHardwaresStatusUI
    {
        public Window1(Window1VM mainWindowVM)
        {
            InitializeComponent();
            MainWindowVM = mainWindowVM;
            mainWindowVM.MainWindow = this;
            DataContext = mainWindowVM;
            RightPanelType = SidePanelType.PROPERTIES;
            mainWindowVM.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "CurrentWindowMode")
                    Dispatcher.BeginInvoke(new System.Action(ShowWindowMode));
            };
            ShowWindowMode();
        }

        /// <summary>
        /// In report mode the report bar shows and the canvas holds the selected report page;
        /// otherwise the canvas holds the selected page of the workflow, with the page's buttons.
        /// </summary>
        private void ShowWindowMode()
        {
            bool reportMode = MainWindowVM.CurrentWindowMode == WindowDisplayModes.Report;
            ReportBar.Visibility = reportMode ? Visibility.Visible : Visibility.Collapsed;
            PageButtons.Visibility = reportMode ? Visibility.Collapsed : Visibility.Visible;
            TheWorkflowCanvas.SetBinding(System.Windows.Controls.ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding(reportMode ?
                "CurrentReport.ReportPages.SelectedHistory.ChildWindows" : "CurrentWorkflow.SelectedCategory.SelectedLayout.SelectedHistory.ChildWindows"));
        }

        public Window1VM MainWindowVM { get; private set; }

        public IConfingPanel ConfigPanel
        {
            get { return SettingsPanel; }
        }

        private SidePanelType _RightPanelType;

        /// <summary>
        /// Which of the right panel's three views shows.
        /// </summary>
        public SidePanelType RightPanelType
        {
            get { return _RightPanelType; }
            set
            {
                _RightPanelType = value;
                PropertiesPanel.Visibility = value == SidePanelType.PROPERTIES ? Visibility.Visible : Visibility.Collapsed;
                SettingsPanel.Visibility = value == SidePanelType.SETTINGS ? Visibility.Visible : Visibility.Collapsed;
                HelpPanel.Visibility = value == SidePanelType.HELP ? Visibility.Visible : Visibility.Collapsed;
                HardwarePanel.Visibility = Visibility.Collapsed;
            }
        }

        public void ShowMenuPanel(bool pin)
        {
            LeftPanel.Visibility = Visibility.Visible;
        }

        public void ShowPropertiesPanel(bool pin)
        {
            RightPanelType = SidePanelType.PROPERTIES;
            RightPanel.Visibility = Visibility.Visible;
        }

        public void CloseLeftPanel()
        {
            LeftPanel.Visibility = Visibility.Collapsed;
        }

        public void CloseRightPanel()
        {
            RightPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The hardware fly-out shows the meter (also for meter calibration), source or display
        /// settings of the application's hardware in the right panel; the display-control fly-out
        /// opens the display control window.
        /// </summary>
        public void SetFlyOut(HardwareFlyoutType newFlyOutType)
        {
            if (newFlyOutType == HardwareFlyoutType.DDC)
            {
                MainWindowVM.ShowDDC_Window();
                return;
            }
            (HardwarePanel.Content as System.IDisposable)?.Dispose();
            switch (newFlyOutType)
            {
                case HardwareFlyoutType.Source:
                    HardwarePanel.Content = new SourceSettings(new UI_SourceSettingsVM(MainWindowVM));
                    break;
                case HardwareFlyoutType.Display:
                    HardwarePanel.Content = new DisplaySettings(new UI_DisplaySettingsVM(MainWindowVM));
                    break;
                default:
                    HardwarePanel.Content = new UI_MeterSettings() { DataContext = new UI_MeterSettingsVM(MainWindowVM) };
                    break;
            }
            PropertiesPanel.Visibility = Visibility.Collapsed;
            SettingsPanel.Visibility = Visibility.Collapsed;
            HelpPanel.Visibility = Visibility.Collapsed;
            HardwarePanel.Visibility = Visibility.Visible;
            RightPanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// In report mode the report is printed (as the report bar does); otherwise the page shown
        /// now.
        /// </summary>
        private void MainMenu_PrintRequest(object sender, RoutedEventArgs e)
        {
            if (MainWindowVM.CurrentWindowMode == WindowDisplayModes.Report)
            {
                MainWindowVM.MakeReportRequest(ReportRequestType.Print);
                return;
            }
            DataHistory page = MainWindowVM.CurrentWorkflow.SelectedCategory.SelectedLayout.SelectedHistory as DataHistory;
            if (page != null)
                CalPrintEX.PrintDataHistory(page, MainWindowVM, MainWindowVM.CurrentWorkflow.TitleProp.Title);
        }
    }
}
