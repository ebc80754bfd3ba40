using System.Windows;
using System.Windows.Controls;
using CalMAN_Workflow;

namespace CalUI
{
    /// <summary>
    /// Interaction logic for Preferences.xaml
    /// </summary>
    public partial class Prefrences : UserControl
    {
        #region SimpleDataContext
        /// <summary>
        /// Holds the view model so it can sit in DataContext behind IPreferencesDataContext.
        /// </summary>
        private class SimpleDataContext : IPreferencesDataContext
        {
            public OptionsSettingsVM PrefsVM { get; private set; }

            public SimpleDataContext(OptionsSettingsVM vm)
            {
                PrefsVM = vm;
            }//end of Constructor
        }//end of SimpleDataContext
        #endregion SimpleDataContext

        public Prefrences()
        {
            InitializeComponent();
        }//end of Constructor

        /// <summary>
        /// Null when DataContext does not implement IPreferencesDataContext.
        /// </summary>
        private OptionsSettingsVM OptionSettingsVM
        {
            get
            {
                var dataContext = (DataContext as IPreferencesDataContext);

                return (dataContext != null) ? dataContext.PrefsVM : null;
            }//end of get
        }//end of OptionSettingsVM
        
        /// <summary>
        /// Write-only. Each assignment builds a new OptionsSettingsVM, so nothing carries over from
        /// the previous one.
        /// </summary>
        public ChildWindowBaseVM ChildContext
        {
            set
            {
                var vm = new OptionsSettingsVM(value);
                DataContext = new SimpleDataContext(vm);
            }//end of set
        }//end of ChildContext

        private void WorkflowBrowse(object sender, RoutedEventArgs e)
        {
            string selectedWorkflowPath;
            // The path is stored only when the user confirms the prompt. Cancelling keeps the
            // previous path.
            if (OptionSettingsVM.MainAppContext.WFLoadSave.PromptLoadWorkflowFileName(out selectedWorkflowPath))
            {
                OptionSettingsVM.MainAppContext.CurrentAppSettings.UI_Preferences.SpecificWorkflowPath = selectedWorkflowPath;
            }//end of if
        }//end of WorkflowBrowse

        private void ReportBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            string selectedReportPath;
            // As with workflows, cancelling the prompt leaves the stored report path unchanged.
            if (OptionSettingsVM.MainAppContext.WFLoadSave.PromptLoadReportFileName(out selectedReportPath))
            {
                OptionSettingsVM.MainAppContext.CurrentAppSettings.UI_Preferences.SpecificReportPath = selectedReportPath;
            }//end of if
        }//end of ReportBrowseButton_Click
    }//end of UserControl
}//end of Namespace
