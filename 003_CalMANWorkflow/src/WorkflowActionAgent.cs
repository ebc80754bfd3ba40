/*
 * Carries out WORKFLOW actions: moving between layouts and history tabs, loading workflows and
 * reports, saving or clearing data, and switching the workstation display. The command is parsed
 * on the queue thread and ignored if unknown. The work itself runs through CalUISync's synchronous
 * send, so the queue waits until it finishes. Layout moves only pick a target during the switch
 * and select it at the end, so a missing neighbour or name changes nothing.
 */
using System;
using CalAppPlatform;
using Cal.CalIO;
using Cal.CalDB;
using System.Windows.Forms;


namespace CalMAN_Workflow
{
    public class WorkflowActionAgent : ActionBase
    {
        public static void ExecuteWorkflowCommand(IAppAction action)
        {
            WorkflowActions workflowAction;
            bool parsed = AppUtility.EnumTryParse(action.Command, out workflowAction);
            if (!parsed)
                return;

            CalAppContext theAppContext = action.CurrentAppContext;
            CalUISync.Instance.DoSendSync_((object blank) =>
            {
                DoEexecuteAction(action, workflowAction, theAppContext);
            });
        }

        static void DoEexecuteAction(IAppAction action, WorkflowActions workflowAction, CalAppContext theAppContext)
        {
            // theLayout is the layout selected before this action runs; the tab moves use it.
            Layout theLayout = action.CurrentAppContext.CurrentWorkflow.SelectedCategory.SelectedLayout;
            LayoutReportBase layoutToGo = null;
            switch (workflowAction)
            {
                case WorkflowActions.PREVIOUS:
                    layoutToGo = theAppContext.CurrentWorkflow.GetPreviousLayout(theAppContext.CurrentWorkflow.SelectedCategory.SelectedLayout);
                    break;
                case WorkflowActions.NEXT:
                    layoutToGo = theAppContext.CurrentWorkflow.GetNextLayout(theAppContext.CurrentWorkflow.SelectedCategory.SelectedLayout);
                    break;
                case WorkflowActions.NextTab:
                    // Tab moves change the selected history directly; a null tab is ignored.
                    WorkflowActionAgent.SetHistoryTab(theLayout, theLayout.GetNextDataHistory());
                    break;
                case WorkflowActions.PreviousTab:
                    WorkflowActionAgent.SetHistoryTab(theLayout, theLayout.GetPreviousDataHistory());
                    break;
                case WorkflowActions.NAMED:
                    // NAMED needs exactly two parameters, passed to FindNamedLayout in order.
                    if (action.RawParameters.Length == 2)
                    {
                        layoutToGo = theAppContext.CurrentWorkflow.FindNamedLayout(action.RawParameters[0], action.RawParameters[1]);
                    }
                    break;
                case WorkflowActions.LOAD:
                    if (action.RawParameters.Length != 0)
                    {
                        // The file name is relative to the workflow folder. Because Path.Combine
                        // returns a rooted second argument unchanged, a full path also works.
                        string workflowFullFilePath = System.IO.Path.Combine(theAppContext.WFLoadSave.WorkflowPath, action.RawParameters[0]);
                        theAppContext.LoadWorkFlowFromFile(workflowFullFilePath, WorkflowSaveRestoreTypes.WorkflowOnly);
                    }
                    break;
                case WorkflowActions.Load_Report:
                    if (action.RawParameters.Length != 0)
                    {
                        string workflowFullFilePath = System.IO.Path.Combine(theAppContext.WFLoadSave.ReportPath, action.RawParameters[0]);
                        // A report already loaded from the same path, compared as an exact string,
                        // is not reloaded.
                        if (theAppContext.CurrentReport.OriginalReportFullPath != workflowFullFilePath)
                        {
                            theAppContext.LoadReportFromFile(workflowFullFilePath, WorkflowSaveRestoreTypes.WorkflowOnly);
                        }
                    }
                    break;
                case WorkflowActions.SAVE_DATA:
                    theAppContext.ShowSaveCalibration();
                    break;
                case WorkflowActions.SAVE_DATA_NOPROMPT:
                    theAppContext.SaveActiveCal();
                    break;
                case WorkflowActions.CLEAR_DATA:
                    theAppContext.CurrentWorkflow.ClearData();
                    break;
                case WorkflowActions.GENERATE_REPORT:
                    theAppContext.CurrentWorkflow.ReportsManager.ImportData();
                    break;
                case WorkflowActions.EXPORT_SKY_CDF:
                    BrinoRiaAction.DoExport(theAppContext);
                    break;
                case WorkflowActions.NEXT_WORKSTATION_DISPLAY:
                    IWorkstation theData = theAppContext.ActiveCalibrationSession.Workstation;
                    IDisplays curDisplay = theData.SelectedDisplay;
                    int curIndex = theData.Displays.IndexOf(curDisplay);
                    // There is no wrap-around: at the last display nothing changes. If the
                    // selected display is not in the list, IndexOf gives -1 and the first display
                    // is selected, while an empty list changes nothing.
                    if (curIndex < theData.Displays.Count - 1)
                    {
                        curIndex++;
                        theData.SelectedDisplay = theData.Displays[curIndex];
                        // The session's display is kept in step with the workstation's selection.
                        theAppContext.ActiveCalibrationSession.Display = theData.SelectedDisplay;
                    }
                    break;
                case WorkflowActions.GET_LAYOUT_HELP:
                    // The current layout becomes the active element before the help request is
                    // made.
                    theAppContext.ActiveElement = theAppContext.CurrentWorkflow.SelectedCategory.SelectedLayout;
                    theAppContext.MakeChildWindowRequest(null, ChildWindowRequestType.HelpRequest);
                    break;
                case WorkflowActions.TOGGLE_DESIGN_MODE:
                    theAppContext.DesignMode.IsRequested = !theAppContext.DesignMode.IsRequested;
                    break;

                case WorkflowActions.SetUserField: 
                    {
                        // Exactly two parameters, a field name and its value. RawParameters are
                        // used, so data field references are not resolved here.
                        if (action.RawParameters.Length == 2)
                        {
                            theAppContext.CurrentWorkflow.UserFieldSource.TrySetField(action.RawParameters[0], action.RawParameters[1]); 
                        }
                    } break;
            }

            if (layoutToGo != null)
            {
                layoutToGo._Select();
            }
        }

        static void SetHistoryTab(Layout layout, DataHistoryReportPageBase tab)
        {
            if (tab != null)
            {
                layout.SelectedHistory = tab;
            }
        }
    }
}
