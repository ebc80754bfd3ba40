/*
 * Loads and saves workflow files, report files, single layouts, report pages and data-bearing
 * workflow files, using Windows Forms file dialogs to pick paths and a serializer to read and
 * write the XML. A load runs through a status splash that executes DoLoadWorkflow or DoLoadReport
 * as its work item. That work item reads the file, checks licensing and UI version, builds the
 * live object, and only then swaps it into the application context and starts its restore queue. A
 * save takes the current workflow or report from the context, may prompt for a title, gets its
 * save data and writes it as plain or compressed XML. License checks combine per-GUID entries with
 * the custom-workflow and custom-report feature flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using CalAppPlatform;
using Cal.CalDB;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    public class WorkflowLoadSave
    {
        /// <summary>
        /// Shared application context. Every load and save reads or replaces CurrentWorkflow or
        /// CurrentReport on it, so apart from the three folder paths this class keeps no workflow
        /// state of its own.
        /// </summary>
        private readonly CalAppContext MainAppContext;

        /// <summary>
        /// Static, so all instances share it. It is read only by ValidateLicensing, which returns
        /// at once while it is true and leaves the current workflow and report alone.
        /// </summary>
        public static bool InInitialLicensing { get; set; }

        /// <summary>
        /// Starting folder for the workflow open dialog and for both layout dialogs.
        /// </summary>
        public string WorkflowPath { get; private set; }  
        
        /// <summary>
        /// Starting folder for the report and report-page dialogs. ImportReports also writes an
        /// extracted report here as a .crfx file.
        /// </summary>
        public string ReportPath { get; private set; }

        /// <summary>
        /// Starting folder for the open dialog used when loading a workflow together with its data.
        /// </summary>
        public string CDFX_Path { get; private set; }

        #region Initialization

        /// <summary>
        /// Copies the three folder paths once. Later changes to the user's file configuration do
        /// not reach an existing instance.
        /// </summary>
        public WorkflowLoadSave(CalAppContext mainAppContext)
        {
            this.MainAppContext = mainAppContext;

            CDFX_Path = MainAppContext.ConfigManager.UsersFileInfo.CDFX_DirPath;
            WorkflowPath = MainAppContext.ConfigManager.UsersFileInfo.WorkflowDirPath;
            ReportPath = MainAppContext.ConfigManager.UsersFileInfo.ReportsDirPath;
        }

        #endregion //Initialization

        #region Public Workflow Methods

        /// <summary>
        /// The save prompt comes first: Cancel aborts, while Yes or No (No also comes back from a
        /// failed save) carry on to the file dialog. withData chooses both the dialog (data file or
        /// workflow file) and the restore type. Only a successful workflow-only load records the
        /// path here. DoLoadWorkflow also writes LastWorkflowPath when it succeeds, whichever kind
        /// was loaded.
        /// </summary>
        public void PromptLoadWorkflow(bool withData)
        {
            string workflowPath;

            //Do not load if no response
            if (MainAppContext.PromptSaveWorkflow() == DialogResult.Cancel)
                return;

            //Prompt for file
            if (withData)
            {
                //Return if no file
                if(!PromptCdfxFileName(out workflowPath))
                    return;
            }
            else
            {
                if(!PromptLoadWorkflowFileName(out workflowPath))
                    return;
            }

            
            // The restore type travels through SetWork into e.Argument as
            // splashResults.restoreType and ends up in the Workflow constructor.
            WorkflowSaveRestoreTypes restoreType = WorkflowSaveRestoreTypes.WorkflowOnly;

            if (withData)
                restoreType = WorkflowSaveRestoreTypes.WorkflowAndData;

            if(LoadWorkFlowFromFile(workflowPath, restoreType))
            {
                if(!withData)
                    MainAppContext.CurrentAppSettings.UI_Preferences.LastWorkflowPath = workflowPath;
            }
        }

        /// <summary>
        /// Returns true with the chosen path only when the user presses OK. On any other result
        /// filePath stays empty and false comes back.
        /// </summary>
        public bool PromptLoadWorkflowFileName(out string filePath)
        {
            filePath = "";

            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.InitialDirectory = WorkflowPath;
            fileDialog.Filter = Localizer.LOC("FIND_WORKFLOW_FILTER");

            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                filePath = fileDialog.FileName;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same pattern as PromptLoadWorkflowFileName, but it starts in CDFX_Path and uses the
        /// data-file filter.
        /// </summary>
        public bool PromptCdfxFileName(out string filePath)
        {
            filePath = "";

            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.InitialDirectory = CDFX_Path;
            fileDialog.Filter = Localizer.LOC("FIND_WORKFLOW_DATA_FILTER");

            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                filePath = fileDialog.FileName;
                return true;
            }

            return false;
        }

        /// <summary>
        /// ShowDialog blocks until DoLoadWorkflow finishes on the splash, and success is read from
        /// CompletedSuccessfully. A failure before the work sets ClearedPreviousWorkflow leaves
        /// CurrentWorkflow as it was. A failure after that point calls StartNewWorkFlow, so the
        /// context is not left between the old and the new workflow.
        /// </summary>
        public bool LoadWorkFlowFromFile(string fullPath, WorkflowSaveRestoreTypes restoreType)
        {
            // start splash window
            IWorkflowStatusSplash ui_workflowLoadStatus = UI_Provider.NewWorkflowSplash();
            ui_workflowLoadStatus.SetWork(DoLoadWorkflow, fullPath, restoreType);
            ui_workflowLoadStatus.ShowDialog();

            if (ui_workflowLoadStatus.CompletedSuccessfully == true)
                return true;
            else
            {
                //On failure, make sure the app is in a valid state if success was had in clearing old workflow
                if (ui_workflowLoadStatus.ClearedPreviousWorkflow)
                    MainAppContext.StartNewWorkFlow();
            }

            return false;
        }

        /// <summary>
        /// DoWork handler run by the splash. e.Argument carries the splash, the path and the
        /// restore type. The steps run in a fixed order: existence check, deserialize, null check,
        /// license, UI version, extraction of inline reports, construction, then the swap into the
        /// context. Every failure returns with e.Result false, and nothing touches CurrentWorkflow
        /// until construction has succeeded.
        /// </summary>
        private void DoLoadWorkflow(object sender, DoWorkEventArgs e)
        {
            Stopwatch loadTimer = new Stopwatch();
            loadTimer.Start();
            // Failure is the default, so an early return reports false even where it does not set
            // Result itself.
            e.Result = false;

            WorkflowStatusSplashArg splashResults = (WorkflowStatusSplashArg)e.Argument;
            IWorkflowStatusSplash sender_ = splashResults.sender;
            string fullPath = (string)splashResults.arg;

            // Captured before construction and handed to the Workflow constructor as its file
            // info.
            FileInfo fileInf = new FileInfo(fullPath);


            Workflow loadedWorkflow = null;

            // A missing file is reported to the user and returns before ClearedPreviousWorkflow is
            // set, so the caller leaves the current workflow running.
            if (!File.Exists(fullPath))
            {
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("WORKFLOW_NOT_FOUND").Replace("{0}", fullPath), "", MessageBoxIcon.Information);
                e.Result = false;
                return;
            }

            //Load XML User File Info
            sender_.Status = Localizer.LOC("INIT_READ_WORKFLOW");

            XML_Workflow workflowToLoad;

            try
            {
                // Deserialization errors are only logged with their stack trace. The user sees no
                // message for them.
                workflowToLoad = GetWorkflowXMLFromPath(fullPath);
            }
            catch (Exception ex)
            {
                AppLogger.WriteDebugMessage(UI_IO_DebugDevice.CAL_LOG_FILE, "***Workflow Deserialize Error***");
                AppLogger.WriteDebugMessage(UI_IO_DebugDevice.CAL_LOG_FILE, ex.StackTrace);
                e.Result = false;
                return;
            }

            // Check that there is a workflow
            if (workflowToLoad == null)
            {
                e.Result = false;
                return;
            }

            // check specific licensing
            sender_.Status = Localizer.LOC("INIT_LICENSING_WORKFLOW");

            // false selects the workflow rather than the report custom-permission flag.
            // VerifyWorkflowGUID holds the rules.
            if (!VerifyWorkflowGUID(workflowToLoad.GUID, workflowToLoad.IsDesignModeCustom, false))
            {
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("LICENSE_WORKFLOW_UNLICENSED"), "", MessageBoxIcon.Information);
                e.Result = false;
                return;
            }

            // Refuses files saved by a newer UI. A file version of 5.2 against an application
            // version of 5.1.3 compares 5.1.3 < 5.2, which is true, so the load stops with a
            // message. Equal or older versions pass.
            Version uiVersion = new Version(workflowToLoad.UIVersion);
            if (MainAppContext.UIVersion < uiVersion)
            {
                UI_IUserInteraction.ShowUserMessage(string.Format(Localizer.LOC("WORKFLOW_NEW_THAN_APPLICATION"), uiVersion.ToString()), "", MessageBoxIcon.Information);
                e.Result = false;
                return;
            }

            try
            {
                List<XML_Layout> InlineReports = new List<XML_Layout>();
                // Each layout of type Report is moved out of the workflow. The original goes into
                // InlineReports and its slot is overwritten with an empty layout that takes the
                // workflow's global colorspace options, so each category keeps its layout count
                // and order. If the report has a non-blank title, the placeholder keeps that title
                // and gets a pre-action property whose value is the command
                // APPLICATION_SHELL.SET_APP_MODE(REPORT).
                foreach (XML_LayoutCategory category in workflowToLoad.LayoutCategories)
                {
                    // An index loop is needed because the element is replaced in place, and a
                    // foreach variable cannot be assigned.
                    for (int i = 0; i < category.Layouts.Count; i++)
                    {
                        if (category.Layouts[i].Type == XML_LayoutType.Report)
                        {
                            XML_Layout reportLayout = category.Layouts[i];
                            InlineReports.Add(category.Layouts[i]);
                            category.Layouts[i] = Layout.GetEmptyLayout_XML();
                            category.Layouts[i].LayoutColorspaceOptions = workflowToLoad.GlobalOptions;
                            // A title of only whitespace counts as empty, so the placeholder keeps
                            // its own title and gets no pre-action.
                            if (!string.IsNullOrEmpty(reportLayout.GetBestTitle().Trim()))
                            {
                                category.Layouts[i].Title = reportLayout.GetBestTitle();
                                category.Layouts[i].Properties.Add(new ChildWindowSavedProperty(ActionLogicBaseProperty.PRE_ACTION_KEY, "APPLICATION_SHELL.SET_APP_MODE(REPORT)"));
                            }
                        }
                    }
                }

                // ImportReports runs before the current workflow is touched and may replace
                // CurrentReport. A failure in a later step does not undo that.
                if (InlineReports.Count > 0)
                    ImportReports(InlineReports, workflowToLoad);
            }
            catch (Exception ex)
            {
                AppLogger.WriteDebugMessage(UI_IO_DebugDevice.CAL_LOG_FILE, "***Workflow Deserialize Error***");
                AppLogger.WriteDebugMessage(UI_IO_DebugDevice.CAL_LOG_FILE, ex.StackTrace);
                e.Result = false;
                return;
            }

            // From here on, a failure makes LoadWorkFlowFromFile start a new workflow instead of
            // keeping the old one.
            sender_.ClearedPreviousWorkflow = true;

            //Clear old Workflow
            sender_.Status = Localizer.LOC("INIT_CLEAR_LAST_WORKFLOW");

            

            Workflow lastWorkflow = MainAppContext.CurrentWorkflow;

            try
            {
                // The constructor receives the splash and the restore type. A
                // WorkflowReportNotLicensedException gets its own user message, while any other
                // exception is only logged.
                loadedWorkflow = new Workflow(MainAppContext, fileInf, workflowToLoad, splashResults.restoreType, sender_);  
            }
            catch (WorkflowReportNotLicensedException)
            {             
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("LICENSE_WORKFLOW_REPORTS_UNLICENSED"), "", MessageBoxIcon.Information);
                e.Result = false; 
                return;
            }
            catch (Exception ex)
            {
                AppLogger.WriteDebugMessage(UI_IO_DebugDevice.CAL_LOG_FILE, "***Workflow Constructor Error***");
                AppLogger.WriteDebugMessage(UI_IO_DebugDevice.CAL_LOG_FILE, ex.StackTrace);
                e.Result = false;
                return;
            }

            //Load a new instance of Fileinfo incase it has changed within Workflow()
            FileInfo fi = new FileInfo(fullPath);

            // A workflow still carrying the localized untitled title takes the file name without
            // its extension. For example, Panel Check.cwfx becomes Panel Check.
            if (loadedWorkflow.TitleProp.Title == Localizer.LOC("UNTITLED"))
                loadedWorkflow.TitleProp.Title = Path.GetFileNameWithoutExtension(fi.Name);

            //Select initial Data view history
            sender_.Status = "Workflow load complete";
            // Follows the selected category, then its selected layout, then that layout's selected
            // history, and selects the history before the workflow becomes current.
            loadedWorkflow.SelectedCategory.SelectedLayout.SelectedHistory._Select();

            sender_.Status = "Workflow load complete";

            // Order matters here: the design-mode request is cleared and the workflow becomes
            // current first, and the restore queue starts only once the context already points at
            // the new workflow.
            MainAppContext.DesignMode.IsRequested = false;

            MainAppContext.CurrentWorkflow = loadedWorkflow;

            MainAppContext.CurrentAppSettings.UI_Preferences.LastWorkflowPath = fullPath;

            loadedWorkflow.RestoreQueue.StartQueue();

            e.Result = true;

            loadTimer.Stop();

            // Milliseconds divided by 1000 gives seconds, which are logged with at most one
            // decimal. For example, 2345 ms becomes 2.345 and prints as 2.3.
            float loadSeconds = (float)(loadTimer.Elapsed.TotalMilliseconds / 1000);


            AppLogger.WriteDebugMessage(UI_IO_DebugDevice.CAL_LOG_FILE, loadedWorkflow.TitleProp.Title + " Loaded in " + loadSeconds.ToString("0.#") + " seconds.");
        }

        /// <summary>
        /// Deserializes as XML_Workflow. AddLayout uses it as well, because SaveLayout writes
        /// layout files (.clfx) through the same workflow writer. Exceptions reach the caller.
        /// </summary>
        public XML_Workflow GetWorkflowXMLFromPath(string fullPath)
        {
            return (XML_Workflow)CalXML_Writer.GetSerializedData(typeof(XML_Workflow), fullPath);
        }

        /// <summary>
        /// Same as GetWorkflowXMLFromPath, but reads into the XML_Workflow_AbrLicensing type.
        /// </summary>
        public XML_Workflow_AbrLicensing GetAbr_WorkflowXMLFromPath(string fullPath)
        {
            return (XML_Workflow_AbrLicensing)CalXML_Writer.GetSerializedData(typeof(XML_Workflow_AbrLicensing), fullPath);
        }

        /// <summary>
        /// Called from the load work with a non-empty list. The import window is built and shown
        /// inside DoSendSync_, and ui_import is read straight after that call, so the code relies
        /// on the lambda having finished by the time the call returns.
        /// </summary>
        private void ImportReports(List<XML_Layout> InlineReports, XML_Workflow originWorkflow)
        {
            IReportImportWindow ui_import = null;

            CalUISync.Instance.DoSendSync_((object m) =>
            {
                ui_import = UI_Provider.NewReportImportWindow();
                ui_import.Reports = InlineReports;
                // The first report is preselected. The caller only calls here when Count > 0, so
                // index 0 exists.
                ui_import.SelectedReport = InlineReports[0];
                ui_import.ShowDialog();
            });

            // If the user chose to import, a new empty report workflow gets the selected layout as
            // its pages, that layout's best title, and the images and user fields of the workflow
            // being loaded. It then becomes CurrentReport, bound to a .crfx path in the report
            // folder.
            if (ui_import.ImportReport)
            {
                //Create empty Workflow                
                XML_ReportWorkflow xml_WorkflowReport = ReportWorkflow.GetEmptyReportWorkflow(MainAppContext);
                xml_WorkflowReport.ReportPages = ui_import.SelectedReport;
                xml_WorkflowReport.Title = ui_import.SelectedReport.GetBestTitle();
                xml_WorkflowReport.WorkflowImages = originWorkflow.WorkflowImages;
                xml_WorkflowReport.userfields = originWorkflow.userfields;

                string reportFileName = xml_WorkflowReport.Title ?? "";
                // Strips every character that is invalid in a file name. On Windows, a title of
                // Run: A/B becomes Run AB. A null title gives an empty name, so the path ends in
                // just .crfx.
                foreach (char invalidChar in Path.GetInvalidFileNameChars())
                    reportFileName = reportFileName.Replace(invalidChar.ToString(), "");
                FileInfo fileInf = new FileInfo(Path.Combine(MainAppContext.WFLoadSave.ReportPath, reportFileName + ".crfx"));
                MainAppContext.CurrentReport = new ReportWorkflow(MainAppContext, fileInf, xml_WorkflowReport, WorkflowSaveRestoreTypes.WorkflowOnly, null);

                // The file is written only when no file of that name exists. If one does, it is
                // not overwritten, but CurrentReport is still bound to that path.
                if (!fileInf.Exists)
                    WriteReportXMLFile(true, fileInf, xml_WorkflowReport);
            }

            // Runs whether or not the user imported. If they declined, this starts the restore
            // queue of whatever report was already current.
            MainAppContext.CurrentReport.RestoreQueue.StartQueue();
        }

        #endregion

        #region Public Report Methods

        /// <summary>
        /// Loads the chosen file as report only. There is no save prompt before the current report
        /// is replaced, and the bool result of LoadReportFromFile is not used.
        /// </summary>
        public void LoadReport()
        {
            string reportPath;
            WorkflowSaveRestoreTypes restoreType = WorkflowSaveRestoreTypes.WorkflowOnly;

            //Prompt for file
            if(PromptLoadReportFileName(out reportPath))
                LoadReportFromFile(reportPath, restoreType);

        }

        /// <summary>
        /// Same open-dialog pattern as the workflow prompts, starting in ReportPath with the report
        /// filter.
        /// </summary>
        public bool PromptLoadReportFileName(out string reportPath)
        {
            reportPath = "";
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.InitialDirectory = this.ReportPath;
            fileDialog.Filter = Localizer.LOC("FIND_REPORT_FILTER");

            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                reportPath = fileDialog.FileName;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Mirrors LoadWorkFlowFromFile. Here LastReportPath is recorded on success. A failure
        /// after ClearedPreviousWorkflow replaces CurrentReport with a fresh default
        /// ReportWorkflow.
        /// </summary>
        public bool LoadReportFromFile(string fullPath, WorkflowSaveRestoreTypes restoreType)
        {
            // start splash window
            IWorkflowStatusSplash ui_workflowLoadStatus = UI_Provider.NewWorkflowSplash();
            ui_workflowLoadStatus.SetWork(DoLoadReport, fullPath, restoreType);
            ui_workflowLoadStatus.ShowDialog();

            if (ui_workflowLoadStatus.CompletedSuccessfully == true)
            {
                MainAppContext.CurrentAppSettings.UI_Preferences.LastReportPath = fullPath;
                return true;
            }
            else
            {
                //On failure, make sure the app is in a valid state if success was had in clearing old workflow
                if (ui_workflowLoadStatus.ClearedPreviousWorkflow)
                    MainAppContext.CurrentReport = new ReportWorkflow(MainAppContext);
            }

            return false;
        }

        /// <summary>
        /// Same sequence as DoLoadWorkflow, but without the file-existence check, the inline-report
        /// extraction, the history selection or the design-mode reset. Both catch blocks return
        /// false without logging and without a user message, except for the report-license case.
        /// </summary>
        private void DoLoadReport(object sender, DoWorkEventArgs e)
        {
            Stopwatch loadTimer = new Stopwatch();
            loadTimer.Start();
            e.Result = false;

            WorkflowStatusSplashArg splashResults = (WorkflowStatusSplashArg)e.Argument;
            IWorkflowStatusSplash sender_ = splashResults.sender;
            string fullPath = (string)splashResults.arg;

            FileInfo fileInf = new FileInfo(fullPath);

            //Load XML User File Info
            sender_.Status = Localizer.LOC("INIT_READ_WORKFLOW");

            XML_ReportWorkflow workflowToLoad;

            try
            {
                workflowToLoad = GetReportXMLFromPath(fullPath);
            }
            catch
            {
                e.Result = false;
                return;
            }

            // Check that there is a workflow
            if (workflowToLoad == null)
            {
                e.Result = false;
                return;
            }

            // check specific licensing
            sender_.Status = Localizer.LOC("INIT_LICENSING_WORKFLOW");

            // true selects the AllowCustomReport flag instead of AllowCustomWorkflow. Reports are
            // still looked up in the same LicensedWorkflows table.
            if (!VerifyWorkflowGUID(workflowToLoad.GUID, workflowToLoad.IsDesignModeCustom, true))
            {
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("LICENSE_WORKFLOW_UNLICENSED"), "", MessageBoxIcon.Information);
                e.Result = false;
                return;
            }

            // Same newer-version rule as for workflows, with the report-specific message.
            Version uiVersion = new Version(workflowToLoad.UIVersion);
            if (MainAppContext.UIVersion < uiVersion)
            {
                UI_IUserInteraction.ShowUserMessage(string.Format(Localizer.LOC("REPORT_NEW_THAN_APPLICATION"), uiVersion.ToString()), "", MessageBoxIcon.Information);
                e.Result = false;
                return;
            }

            //Load the report!!!
            sender_.ClearedPreviousWorkflow = true;

            //Clear old Workflow
            sender_.Status = Localizer.LOC("INIT_CLEAR_LAST_WORKFLOW");

            ReportWorkflow lastReport = MainAppContext.CurrentReport;

            ReportWorkflow loadedReport;

            try
            {
                loadedReport = new ReportWorkflow(MainAppContext, fileInf, workflowToLoad, splashResults.restoreType, sender_);
            }
            catch (WorkflowReportNotLicensedException)
            {
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("LICENSE_WORKFLOW_REPORTS_UNLICENSED"), "", MessageBoxIcon.Information);
                e.Result = false;
                return;
            }
            catch
            {
                e.Result = false;
                return;
            }

            //Load a new instance of Fileinfo incase it has changed within Workflow()
            FileInfo fi = new FileInfo(fullPath);
            
            if (loadedReport.TitleProp.Title == Localizer.LOC("UNTITLED"))
                loadedReport.TitleProp.Title = Path.GetFileNameWithoutExtension(fi.Name);

            // The report becomes current before its restore queue starts. The queue is reached
            // through the context rather than the local variable.
            MainAppContext.CurrentReport = loadedReport;
            e.Result = true;

            loadTimer.Stop();
            MainAppContext.CurrentReport.RestoreQueue.StartQueue();
        }

        /// <summary>
        /// Used both for full reports and for report pages (.cpfx), which SaveReportPage writes as
        /// the same type.
        /// </summary>
        public XML_ReportWorkflow GetReportXMLFromPath(string fullPath)
        {
            return (XML_ReportWorkflow)CalXML_Writer.GetSerializedData(typeof(XML_ReportWorkflow), fullPath);
        }
        #endregion //Public Report Methods

        #region Workflow Save/Switch

        //Prompt user for save if not saved
        public DialogResult PromptSaveWorkflow()
        {
            // A clean workflow returns Yes, the same value a successful save gives, so to callers
            // "nothing to save" and "saved" look alike.
            if (MainAppContext.CurrentWorkflow.IsWorkflowDirty() == false)
                return DialogResult.Yes;

            // Yes saves compressed, either back to the original path or, if there is none, through
            // the Save As dialog. No and Cancel are returned unchanged. A failed save returns No,
            // which PromptLoadWorkflow treats like the user declining.
            DialogResult response = UI_IUserInteraction.GetUserResponse(Localizer.LOC("CLOSING_SAVE_WORKFLOW"), Localizer.LOC("CLOSING_SAVE_HEADER"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Information);

            //Save our current workflow
            if (response == DialogResult.Yes)
            {
                if (!string.IsNullOrEmpty(MainAppContext.CurrentWorkflow.OriginalWorkflowFullPath))
                    return SaveWorkflowToFile(MainAppContext.CurrentWorkflow.OriginalWorkflowFullPath, false, true);
                else
                    return SaveWorkflow(true);
            }

            return response;
        }

        /// <summary>
        /// Offers a .cwfx save dialog that starts in the current workflow's folder with its file
        /// name. If setting up or showing that dialog throws, a second dialog without those
        /// defaults is shown instead. Cancel returns Cancel. Otherwise the result of
        /// SaveWorkflowToFile is returned (Yes, or No on failure).
        /// </summary>
        public DialogResult SaveWorkflow(bool encrypted)
        {
            SaveFileDialog fileDialog;
            try
            {
                fileDialog = new SaveFileDialog();
                fileDialog.InitialDirectory = MainAppContext.CurrentWorkflow.WorkflowPath;
                fileDialog.Filter = Localizer.LOC("WORKFLOWS") + " (*.cwfx)|*.cwfx";
                fileDialog.DefaultExt = "cwfx";
                fileDialog.FileName = MainAppContext.CurrentWorkflow.WorkflowFileName; // default name is current workflow title, user can provide any name though
                if (fileDialog.ShowDialog() == DialogResult.Cancel) // Open the SaveFileDialog
                    return DialogResult.Cancel;     // leave if cancelled
                else
                {
                    string filepath = fileDialog.FileName;
                }
            }
            catch
            {
                fileDialog = new SaveFileDialog();
                fileDialog.InitialDirectory = Environment.SpecialFolder.Personal.ToString();
                fileDialog.Filter = Localizer.LOC("WORKFLOWS") + " (*.cwfx)|*.cwfx";
                fileDialog.DefaultExt = "cwfx";
                if (fileDialog.ShowDialog() == DialogResult.Cancel) // Open the SaveFileDialog
                    return DialogResult.Cancel; // leave if cancelled
                else
                {
                    string filepath = fileDialog.FileName;
                }
            }
            // create the new XML file using the users stated name
            // overwrite any existing file
            return SaveWorkflowToFile(fileDialog.FileName, false, encrypted);
        }
      
        /// <summary>
        /// Proposes a .cdfx name in the CDFXS folder. With OverwriteCDFX the proposal is the
        /// workflow's file name. Otherwise it is a date-prefixed title made unique on disk, for
        /// example yyyy_MM_dd-Panel, then yyyy_MM_dd-Panel (2), then (3), and so on until no file
        /// exists. The file is then saved with data and compressed.
        /// </summary>
        public void SaveAsWorkflowWithData()
        {
            SaveFileDialog fileDialog;
            try
            {
                fileDialog = new SaveFileDialog();
                fileDialog.InitialDirectory = MainAppContext.ConfigManager.UsersFileInfo.AllXmlNodes["CDFXS"];

                fileDialog.Filter = Localizer.LOC("CalDataFile") + " (*.cdfx)|*.cdfx";
                fileDialog.DefaultExt = "cdfx";
                if (MainAppContext.CurrentWorkflow.OverwriteCDFX)
                {
                    fileDialog.FileName = MainAppContext.CurrentWorkflow.WorkflowFileName;
                }
                else
                {
                    fileDialog.FileName = DateTime.Now.ToString("yyyy_MM_dd") + "-" + MainAppContext.CurrentWorkflow.TitleProp.Title;
                }

                string tempFilePath = fileDialog.FileName;
                // The existence test needs the full path, so the folder and the extension are
                // added to the bare proposed name.
                string testFilePath = Path.Combine(fileDialog.InitialDirectory, tempFilePath + "." + fileDialog.DefaultExt);

                if (!MainAppContext.CurrentWorkflow.OverwriteCDFX)
                {
                    //If the cdfx we will save already exists, append a number to the filename
                    int appendVal = 2;
                    while (File.Exists(testFilePath))
                    {
                        tempFilePath = fileDialog.FileName + " (" + appendVal + ")";
                        testFilePath = Path.Combine(fileDialog.InitialDirectory, tempFilePath + "." + fileDialog.DefaultExt);
                        appendVal++;
                    }
                    fileDialog.FileName = tempFilePath;
                }

                // Open the FileDialog
                if (fileDialog.ShowDialog() == DialogResult.Cancel)
                    return;     // leave if cancelled
                else
                {
                    string filepath = fileDialog.FileName;
                }
            }
            catch
            {
                // The fallback dialog has no filter and no default extension, so the name is used
                // as typed.
                fileDialog = new SaveFileDialog();
                fileDialog.InitialDirectory = Environment.SpecialFolder.Personal.ToString();
                if (fileDialog.ShowDialog() == DialogResult.Cancel)
                    return;     // leave if cancelled
                else
                {
                    string filepath = fileDialog.FileName;
                }
            }

            // create the new XML file using the users stated name
            // overwrite any existing file
           
            SaveWorkflowToFile(fileDialog.FileName, true, true);
        }

        /// <summary>
        /// Steps: adopt the file name as title when the workflow is untitled, prompt for a title on
        /// the first plain save, then save. Inside the try block, a plain (non-encrypted) save
        /// clears IsCustom. The workflow version goes up only for saves without data. The save data
        /// is written, and then LastWorkflowPath and the saved path are updated only for saves
        /// without data, so a data save leaves the workflow bound to its original file. Both kinds
        /// reset the dirty state. Any exception is logged, shown to the user, and returns No.
        /// </summary>
        private DialogResult SaveWorkflowToFile(string filepath, bool withData, bool encrypted)
        {
            //Use the name of the file as the title if it's null
            var fi = new FileInfo(filepath);
            // Requires a non-blank extension. For example, a save to Panel.cwfx renames an
            // untitled workflow to Panel.
            if (MainAppContext.CurrentWorkflow.TitleProp.Title == Localizer.LOC("UNTITLED") && !string.IsNullOrWhiteSpace(fi.Extension))
                MainAppContext.CurrentWorkflow.TitleProp.Title = fi.Name.Replace(fi.Extension, "");

            //Enter title if it hasn't been changed  from untitled...aka first save
            if (!fi.Exists && !withData)
            {
                // Runs only for a new file without data. The prompt is bound to TitleProp, so it
                // shows the title just taken from the file name and lets the user edit it. It runs
                // outside the try block.
                IPromptTitleConfirm ui_TitlePrompt = UI_Provider.NewPromptTitleConfirm();
                ui_TitlePrompt.DataContext = MainAppContext.CurrentWorkflow.TitleProp;
                ui_TitlePrompt.ShowDialog();
            }

            try
            {
                WorkflowSaveRestoreTypes restoreType = withData ? WorkflowSaveRestoreTypes.WorkflowAndData : WorkflowSaveRestoreTypes.WorkflowOnly;

                //Unmark as custom for regular workflows
                if (!encrypted)
                    MainAppContext.CurrentWorkflow.IsCustom = false;

                //Increment the workflow version if we are regular saving
                if (!withData)
                    MainAppContext.CurrentWorkflow.IncrementWorkflowVersion();

                XML_Workflow savedWorkflow = MainAppContext.CurrentWorkflow.GetSaveData(restoreType);
                
                WriteWorkflowXMLFile(encrypted, fi, savedWorkflow);

                if (!withData)
                    MainAppContext.CurrentAppSettings.UI_Preferences.LastWorkflowPath = filepath;

                //Set all the new filepath info in the workflow
                FileInfo newFileInfo = new FileInfo(filepath);

                if (!withData)
                    MainAppContext.CurrentWorkflow.SetSavedPath(newFileInfo);

                //mark all unchanged
                MainAppContext.CurrentWorkflow.ResetSaveState();

                return DialogResult.Yes;
            }
            catch(Exception e)
            {
                AppLogger.WriteExceptionMessage(e);
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("ERROR_SAVE_WORKFLOW"), Localizer.LOC("ERROR"), MessageBoxIcon.Error);
                return DialogResult.No;
            }
        }

        /// <summary>
        /// A plain write clears both custom flags on the save data, so that file later loads as
        /// non-custom in VerifyWorkflowGUID. The other branch uses the compressed writer and keeps
        /// both flags.
        /// </summary>
        private void WriteWorkflowXMLFile(bool encrypted, FileInfo file, XML_Workflow savedWorkflow)
        {
            if (!encrypted)
            {
                savedWorkflow.IsCustom = false;
                savedWorkflow.IsDesignModeCustom = false;
                CalXML_Writer.WriteXMLString(file, savedWorkflow, encrypted);
            }
            else
                CalXML_Writer.WriteCompressedXMLString(file, savedWorkflow);
        }

        /// <summary>
        /// If GetSingleLayoutSave returns null, nothing happens and no dialog is shown. Otherwise
        /// the layout is written plain to the chosen .clfx file, so its custom flags are cleared.
        /// </summary>
        public void SaveLayout(Layout layoutToSave)
        {
            string currentTitle = layoutToSave.TitleProp.Title;
            string savePath;

            var wfInfo = MainAppContext.CurrentWorkflow.GetSingleLayoutSave(layoutToSave);

            if (wfInfo != null)
            {
                if (PromptSaveLayoutFileName(currentTitle, out savePath))
                {
                    var layoutFileInfo = new FileInfo(savePath);
                    WriteWorkflowXMLFile(false, layoutFileInfo, wfInfo);
                }
            }
        }

        /// <summary>
        /// The layout file is read as a workflow and merged into the given category. There is no
        /// license or version check here, and read exceptions reach the caller.
        /// </summary>
        public void AddLayout(LayoutCategory categoryForLayout)
        {
            string filePath;
            if (PromptLoadLayoutFileName(out filePath))
            {
                XML_Workflow loadedLayout = GetWorkflowXMLFromPath(filePath);
                if (loadedLayout != null)
                    MainAppContext.CurrentWorkflow.AddSingleLayout(loadedLayout, categoryForLayout);
            }

        }

        /// <summary>
        /// The dialog proposes the layout title plus .clfx in WorkflowPath. It returns true and the
        /// path only on OK.
        /// </summary>
        public bool PromptSaveLayoutFileName(string defaultName, out string filePath)
        {
            filePath = "";
            SaveFileDialog fileDialog = new SaveFileDialog();
            fileDialog.InitialDirectory = this.WorkflowPath;
            fileDialog.FileName = defaultName + ".clfx";
            fileDialog.Filter = Localizer.LOC("FIND_LAYOUT_FILTER");

            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                filePath = fileDialog.FileName;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Open-dialog counterpart of PromptSaveLayoutFileName, using the same folder and filter.
        /// </summary>
        public bool PromptLoadLayoutFileName(out string filePath)
        {
            filePath = "";

            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.InitialDirectory = this.WorkflowPath;
            fileDialog.Filter = Localizer.LOC("FIND_LAYOUT_FILTER");

            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                filePath = fileDialog.FileName;
                return true;
            }

            return false;
        }

        #endregion

        #region Report Save/Switch

        /// <summary>
        /// Save-dialog pattern of SaveWorkflow for .crfx files, with the same fallback dialog on an
        /// exception. Cancel just returns, and nothing is returned to the caller.
        /// </summary>
        public void SaveReport(bool encrypted)
        {
            SaveFileDialog fileDialog;
            try
            {
                fileDialog = new SaveFileDialog();
                fileDialog.InitialDirectory = MainAppContext.CurrentReport.ReportPath;
                fileDialog.Filter = Localizer.LOC("REPORTS") + " (*.crfx)|*.crfx";
                fileDialog.DefaultExt = "crfx";
                fileDialog.FileName = MainAppContext.CurrentReport.ReportFileName; 
                if (fileDialog.ShowDialog() == DialogResult.Cancel) // Open the SaveFileDialog
                    return;     // leave if cancelled
                else
                {
                    string filepath = fileDialog.FileName;
                }
            }
            catch
            {
                fileDialog = new SaveFileDialog();
                fileDialog.InitialDirectory = Environment.SpecialFolder.Personal.ToString();
                fileDialog.Filter = Localizer.LOC("REPORTS") + " (*.crfx)|*.crfx";
                fileDialog.DefaultExt = "xml";
                if (fileDialog.ShowDialog() == DialogResult.Cancel) // Open the SaveFileDialog
                    return;     // leave if cancelled
                else
                {
                    string filepath = fileDialog.FileName;
                }
            }
            // create the new XML file using the users stated name
            // overwrite any existing file
            SaveReportToFile(fileDialog.FileName, encrypted);
        }

        /// <summary>
        /// The report counterpart of SaveWorkflowToFile, with three differences. The title prompt
        /// appears whenever the target file does not exist. IsCustom is cleared and the version is
        /// incremented before the try block, so they take effect even if writing fails. The dirty
        /// state is not reset, and the outcome is not returned.
        /// </summary>
        private void SaveReportToFile(string filepath, bool encrypted)
        {
            //Use the name of the file as the title if it's null
            var fi = new FileInfo(filepath);
            // The untitled test compares against two localized strings joined by a space. If those
            // are Untitled and Report, it matches the title Untitled Report.
            if (MainAppContext.CurrentReport.TitleProp.Title == Localizer.LOC("UNTITLED") + " " + Localizer.LOC("REPORT"))
                MainAppContext.CurrentReport.TitleProp.Title = fi.Name.Replace(fi.Extension, "");

            //Enter title if it hasn't been changed  from untitled...aka first save
            if (!fi.Exists)
            {
                IPromptTitleConfirm ui_TitlePrompt = UI_Provider.NewPromptTitleConfirm();
                ui_TitlePrompt.DataContext = MainAppContext.CurrentReport.TitleProp;
                ui_TitlePrompt.ShowDialog();
            }

            //Unmark as custom for regular reports
            if (!encrypted)
                MainAppContext.CurrentReport.IsCustom = false;

            //Increment the report save version
            MainAppContext.CurrentReport.IncrementWorkflowVersion();

            try
            {                
                XML_ReportWorkflow savedWorkflow = MainAppContext.CurrentReport.GetSaveData(WorkflowSaveRestoreTypes.WorkflowOnly);

                // The saved path and LastReportPath are set only after the write returns without
                // throwing.
                WriteReportXMLFile(encrypted, fi, savedWorkflow);               

                //Set all the new filepath info in the workflow
                MainAppContext.CurrentReport.SetSavedPath(fi);
                MainAppContext.CurrentAppSettings.UI_Preferences.LastReportPath = fi.FullName;            
            }
            catch (Exception e)
            {
                AppLogger.WriteExceptionMessage(e);
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("ERROR_SAVE_WORKFLOW"), Localizer.LOC("ERROR"), MessageBoxIcon.Error);
            }            
        }

        /// <summary>
        /// Same rule as WriteWorkflowXMLFile: a plain write clears both custom flags, while a
        /// compressed write keeps them.
        /// </summary>
        private void WriteReportXMLFile(bool encrypted, FileInfo file, XML_ReportWorkflow savedReport)
        {
            if (!encrypted)
            {
                savedReport.IsCustom = false;
                savedReport.IsDesignModeCustom = false;
                CalXML_Writer.WriteXMLString(file, savedReport, encrypted);
            }
            else
                CalXML_Writer.WriteCompressedXMLString(file, savedReport);
        }

        /// <summary>
        /// A report page is always written compressed, so its custom flags are kept. The default
        /// name is the page title plus .cpfx.
        /// </summary>
        public void SaveReportPage(ReportPage pageToSave)
        {
            string savePath;
            if (PromptSaveReportPageFileName(pageToSave.TitleProp.Title, out savePath))
            {
                XML_ReportWorkflow xml_ReportPage_wf = MainAppContext.CurrentReport.GetReportPageSaveData(pageToSave);
                WriteReportXMLFile(true, new FileInfo(savePath), xml_ReportPage_wf);
            }
        }

        /// <summary>
        /// Reads a .cpfx file as a report workflow and passes the result straight to AddReportPage.
        /// </summary>
        public void AddReportPage()
        {
            string filePath;
            if (PromptLoadReportPageFileName(out filePath))
            {
                XML_ReportWorkflow xml_ReportPage_wf = GetReportXMLFromPath(filePath);
                MainAppContext.CurrentReport.AddReportPage(xml_ReportPage_wf);
            }
        }

        /// <summary>
        /// Save dialog in ReportPath that proposes fileName plus .cpfx. It returns the path only on
        /// OK.
        /// </summary>
        public bool PromptSaveReportPageFileName(string fileName, out string filePath)
        {
            filePath = "";
            SaveFileDialog fileDialog = new SaveFileDialog();
            fileDialog.FileName = fileName + ".cpfx";
            fileDialog.InitialDirectory = this.ReportPath;
            fileDialog.Filter = Localizer.LOC("FIND_REPORTPAGE_FILTER");

            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                filePath = fileDialog.FileName;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Open-dialog counterpart for report pages, using the same folder and filter.
        /// </summary>
        public bool PromptLoadReportPageFileName(out string filePath)
        {
            filePath = "";

            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.InitialDirectory = this.ReportPath;
            fileDialog.Filter = Localizer.LOC("FIND_REPORTPAGE_FILTER");

            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                filePath = fileDialog.FileName;
                return true;
            }

            return false;
        }


        #endregion //Report Save/Switch

        #region Save To CDFX

        /// <summary>
        /// Saves the current workflow with data, compressed, to a freshly numbered path built from
        /// the session name. The method returns true after the save call with savePath set, and the
        /// DialogResult of the save is not examined.
        /// </summary>
        public bool SaveToDefaultDBLocation(TemporaryCalibration session, out string savePath)
        {
            //Make the save path
            savePath = MakeUniquieCDFXPath(session.Name);

            //Perform the save
            SaveWorkflowToFile(savePath, true, true);

            return true;
        }

        /// <summary>
        /// Removes characters that are invalid in a file name, then always adds a numeric suffix
        /// starting at 1. For example, Run/1 becomes Run1, and the first candidate is Run1_1.cdfx
        /// in the CDFXS folder. If that file exists, Run1_2.cdfx is tried, and so on, until a free
        /// name is found.
        /// </summary>
        public string MakeUniquieCDFXPath(string name)
        {
            //Make sure file name has only valid characters
            var invalidChars = Path.GetInvalidFileNameChars();
            foreach (var invalidChar in invalidChars)
                name = name.Replace(invalidChar.ToString(), "");

            //Make the save path
            string saveDirectory = MainAppContext.ConfigManager.UsersFileInfo.AllXmlNodes["CDFXS"];
            int fileNumber = 1;
            string fileName = string.Format(name + "_{0}.cdfx", fileNumber);
            string filePath = Path.Combine(saveDirectory, fileName);
            while (File.Exists(filePath))
            {
                fileNumber++;
                fileName = string.Format(name + "_{0}.cdfx", fileNumber);
                filePath = Path.Combine(saveDirectory, fileName);
            }

            return filePath;
        }


        #endregion

        #region Licensing Verification Methods

        /// <summary>
        /// Re-checks the current workflow and the current report independently. Either one that is
        /// no longer licensed is replaced by a fresh default instance before its message is shown.
        /// </summary>
        public void ValidateLicensing()
        {
            if (WorkflowLoadSave.InInitialLicensing) return;

            if(!VerifyWorkflowGUID(MainAppContext.CurrentWorkflow.GUID, MainAppContext.CurrentWorkflow.IsDesignModeCustom, false))
            {
                MainAppContext.CurrentWorkflow = new Workflow(MainAppContext);
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("LICENSE_WORKFLOW_UNLICENSED"), "", MessageBoxIcon.Information);
            }

            if (!VerifyWorkflowGUID(MainAppContext.CurrentReport.GUID, MainAppContext.CurrentReport.IsDesignModeCustom, true))
            {
                MainAppContext.CurrentReport = new ReportWorkflow(MainAppContext);
                UI_IUserInteraction.ShowUserMessage(Localizer.LOC("LICENSE_REPORT_UNLICENSED"), "", MessageBoxIcon.Information);
            }    
        }

        /// <summary>
        /// A blank GUID or a custom flag requires the matching feature: AllowCustomWorkflow for
        /// workflows, or AllowCustomReport when isReport is true. A non-blank GUID must also be
        /// present and enabled in LicensedWorkflows. A custom file with a GUID must pass both
        /// checks. For example, a non-custom workflow with GUID "" passes only if custom workflows
        /// are allowed, and one whose GUID is listed but disabled fails.
        /// </summary>
        internal bool VerifyWorkflowGUID(string guid, bool isCustom, bool isReport)
        {
            bool needsGuidLicensing = !String.IsNullOrWhiteSpace(guid);

            //Check License For Custom Workflows
            if (isCustom || !needsGuidLicensing)
            {
                if (!isReport && !MainAppContext.LicensedFeatures.CurrentPermissions.Features.AllowCustomWorkflow)
                    return false;
                else if (isReport && !MainAppContext.LicensedFeatures.CurrentPermissions.Features.AllowCustomReport)
                    return false;
            }

            //Check If Workflow/Report Is Licensed
            if (needsGuidLicensing)
            {
                if (MainAppContext.LicensedFeatures.CurrentPermissions.Workflows.LicensedWorkflows.Keys.Contains(guid))
                {
                    if (!MainAppContext.LicensedFeatures.CurrentPermissions.Workflows.LicensedWorkflows[guid].Enabled)
                        return false;
                }
                else
                    return false;
            }

            return true;
        }

        #endregion //Licensing Verification Methods

    }
}
