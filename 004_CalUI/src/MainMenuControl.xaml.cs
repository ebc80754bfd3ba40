/*
 * Routes main-menu clicks to the application context held in the CurrentAppContext dependency
 * property. Assigning that property wraps the context in a new MainMenuControlVM and makes it the
 * control's DataContext, so the menu's bindings follow whichever context is current. Workflow
 * handlers return early while no context is set, but report, tool and calibration-database
 * handlers call the context directly. Both print items raise PrintRequest and leave printing to
 * whoever subscribes. Several report handlers then show the report view by casting the context to
 * Window1VM and setting CurrentWindowMode to Report.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using CalUI;
using CalMAN_Workflow;




namespace CalUI
{
    /// <summary>
    /// Interaction logic for MainMenuControl.xaml
    /// </summary>
    public partial class MainMenuControl : UserControl
    {

        /// <summary>
        /// Rebuilt on every non-null context assignment and used as the control's DataContext.
        /// </summary>
        private MainMenuControlVM menuVM;

        #region Dependency Properties

        /// <summary>
        /// The change callback is what ties a new context to a fresh view model, so the property
        /// must be set before the menu's bindings have anything to show.
        /// </summary>
        public static DependencyProperty CurrentAppContextProperty =
            DependencyProperty.Register("CurrentAppContext", typeof(CalAppContext), typeof(MainMenuControl),
            new PropertyMetadata(new PropertyChangedCallback(SetupAppContext))); 

        public CalAppContext CurrentAppContext
        {
            get { return (CalAppContext)GetValue(CurrentAppContextProperty); }
            set { SetValue(CurrentAppContextProperty, value); }
        }

        /// <summary>
        /// WPF calls this after the value has changed. A null new value, or a sender that is not a
        /// MainMenuControl, leaves the previous view model and DataContext in place.
        /// </summary>
        private static void SetupAppContext(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            MainMenuControl mainMenu = obj as MainMenuControl;
            if (mainMenu != null)
            {
                CalAppContext appContext = e.NewValue as CalAppContext;
                if (appContext != null)
                {
                    mainMenu.menuVM = new MainMenuControlVM(appContext);
                    mainMenu.DataContext = mainMenu.menuVM;
                }
            }
        }

        #endregion

        #region Events

        public event RoutedEventHandler PrintRequest;

        #endregion

        #region Constructor

        public MainMenuControl()
        {
            InitializeComponent();

        }

        #endregion




        # region "Main Menu Handlers"
        void SaveAsWorkflowWithData_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentAppContext == null) { return; }

            CurrentAppContext.SaveAsWorkflowWithData();
        }

        void LoadWorkflow_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentAppContext == null) { return; }

            // LoadWorkflow_Click passes false and LoadWorkflowWithData_Click passes true to the
            // same prompt.
            CurrentAppContext.PromptLoadWorkflow(false);
        }

        void LoadWorkflowWithData_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentAppContext == null) { return; }

            CurrentAppContext.PromptLoadWorkflow(true);
        }

        void NewWorkflow_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentAppContext == null) { return; }

            CurrentAppContext.StartNewWorkFlow();

        }

        void SaveWorkflow_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentAppContext == null) { return; }

            // SaveWorkflow_Click passes true and SaveUnencrypted_Click passes false to the same
            // save call.
            CurrentAppContext.SaveWorkflow(true);

        }

        void SaveUnencrypted_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentAppContext == null) { return; }

            CurrentAppContext.SaveWorkflow(false);

        }

        void PrintDocument_Click(object sender, RoutedEventArgs e)
        {
            OnPrintRequested(e);
        }

        /// <summary>
        /// The handler is copied to a local first, so one that unsubscribes between the null check
        /// and the call cannot turn the call into a null invocation. The original click arguments
        /// are passed through unchanged.
        /// </summary>
        void OnPrintRequested(RoutedEventArgs clickArgs)
        {
            RoutedEventHandler handler = PrintRequest;
            if (handler != null)
            {
                handler(this, clickArgs);
            }
        }

        #endregion

        # region "Load/Save Event Handlers"

        /// <summary>
        /// Each workflow entry carries a WorkflowMenuItemInfo as its DataContext. A browse entry
        /// reuses the prompt path, along with its null-context guard. Any other entry loads
        /// Info.Path directly, and entries with neither are ignored.
        /// </summary>
        private void LoadWorkflowSpecific_Click(object sender, RoutedEventArgs e)
        {

            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                WorkflowMenuItemInfo menuInfo = menuItem.DataContext as WorkflowMenuItemInfo;
                if (menuInfo != null)
                {
                    if (menuInfo.IsBrowse)
                    {
                        LoadWorkflow_Click(sender, e);
                    }
                    else if (menuInfo.Info != null)
                    {
                        CurrentAppContext.LoadWorkFlowFromFile(menuInfo.Info.Path);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same entry scheme as workflows. The file is loaded only when its path differs
        /// from the current report's OriginalReportFullPath, so choosing the report that is already
        /// open just switches to the report view.
        /// </summary>
        private void LoadReportSpecific_Click(object sender, RoutedEventArgs e)
        {

            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                WorkflowMenuItemInfo menuInfo = menuItem.DataContext as WorkflowMenuItemInfo;

                if (menuInfo.IsBrowse)
                {
                    Load_Report(sender, e);
                }
                else if (menuInfo.Info != null)
                {
                    if (menuInfo.Info.Path != CurrentAppContext.CurrentReport.OriginalReportFullPath)
                    {
                        CurrentAppContext.LoadReportFromFile(menuInfo.Info.Path);
                    }
                    (CurrentAppContext as Window1VM).CurrentWindowMode = WindowDisplayModes.Report;
                }
            }
        }

        private void NewWorkflowData_Click(object sender, RoutedEventArgs e)
        {

        }
        

        #endregion



        #region Report Handlers

        /// <summary>
        /// Prompts for a report through the context, then switches the window to the report view.
        /// </summary>
        private void Load_Report(object sender, RoutedEventArgs e)
        {
            CurrentAppContext.LoadReport();
            (CurrentAppContext as Window1VM).CurrentWindowMode = WindowDisplayModes.Report;
        }

        void Save_Report(object sender, RoutedEventArgs e)
        {
            CurrentAppContext.SaveReport(true);

        }

        void Save_Report_Raw(object sender, RoutedEventArgs e)
        {
            CurrentAppContext.SaveReport(false);
        }

        /// <summary>
        /// Replaces the current report with a new ReportWorkflow built on the same context before
        /// showing the report view.
        /// </summary>
        void New_Report(object sender, RoutedEventArgs e)
        {
            CurrentAppContext.CurrentReport = new ReportWorkflow(CurrentAppContext);
            (CurrentAppContext as Window1VM).CurrentWindowMode = WindowDisplayModes.Report;
        }



        #endregion


        #region Tools Handlers
        void MeterProfile_Click(object sender, RoutedEventArgs e)
        {
            CurrentAppContext.ShowMeterProfiler();
        }

        void GamutTarget_Click(object sender, RoutedEventArgs e)
        {
            CurrentAppContext.ShowGamutTargetEditor();
        }

        void About_Click(object sender, RoutedEventArgs e)
        {
            CurrentAppContext.ShowAboutWindow();

        }

        void ShowHelp_Click(object sender, RoutedEventArgs e)
        {
            // Reached through the type rather than the instance, so this call does not depend on
            // CurrentAppContext being set.
            CalAppContext.RoboHelp.OpenHelp();

        }


        void IR_Code_Click(object sender, RoutedEventArgs e)
        {
            CurrentAppContext.ShowDiscIR_Editor();

        }

        void Levels_Click(object sender, RoutedEventArgs e)
        {
            CurrentAppContext.ShowLevelsEditor();

        }

        void Logging_Click(object sender, RoutedEventArgs e)
        {
            CurrentAppContext.ShowLogging();

        }

        void Licensing_Click(object sender, RoutedEventArgs e)
        {
            CurrentAppContext.ShowLicensing();

        }

        void Preferences_Click(object sender, RoutedEventArgs e)
        {
            CurrentAppContext.ShowPreferences();
        }

        #endregion

        #region Class Handlers

        void Exit_Click(object sender, RoutedEventArgs e)
        {
            // Shuts down the whole application, not only the window that hosts the menu.
            Application.Current.Shutdown();

        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            OnPrintRequested(e);
        }

        #endregion


        #region CalDB Handlers

        private void ShowCalibrationDB_Window(object sender, RoutedEventArgs e)
        {
            CurrentAppContext.ShowStartCalibration();
        }

        private void ShowCalibrationDB_Window_Save(object sender, RoutedEventArgs e)
        {
            CurrentAppContext.ShowSaveCalibration();
        }

        private void ShowCalibrationDB_Window_Find(object sender, RoutedEventArgs e)
        {
            CurrentAppContext.ShowFindCalibration();
        }


        #endregion

        #region CalMAN Report

        private void Current_Report(object sender, RoutedEventArgs e)
        {
            // The type check makes this a no-op when no context is set or the context is not a
            // Window1VM.
            if (CurrentAppContext is Window1VM)
            {
                (CurrentAppContext as Window1VM).CurrentWindowMode = WindowDisplayModes.Report;
            }
        }

        #endregion


    }
}
