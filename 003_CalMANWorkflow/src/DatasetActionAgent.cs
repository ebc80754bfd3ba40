using System;
using System.Linq;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Handles the DATASET agent: the export commands and Clear. Dialogs and the clear run on the UI
    /// thread, and the queue worker waits for them.
    /// </summary>
    public class DatasetActionAgent : ActionBase
    {
        public static void ExecuteDataSetCommand(IAppAction action)
        {
            DataSetActions actionType;
            if (!AppUtility.EnumTryParse(action.Command, out actionType))
            {
                return;
            }

            CalAppContext appContext = action.CurrentAppContext;
            CalContext IO_Context = action.IO_Context;

            switch (actionType)
            {
                case DataSetActions.EXPORT:
                    CalUISync.Instance.DoSendSync_((object blank) =>
                    {
                        DataHistory history = appContext.CurrentWorkflow.SelectedCategory.SelectedLayout.SelectedHistory as DataHistory;
                        UI_Provider.NewDataExportTool(history, appContext).ShowDialog();
                    });
                    break;
                case DataSetActions.EXPORT_DRAPER_DATA:
                    CalUISync.Instance.DoSendSync_((object blank) =>
                    {
                        DraperSave.PromptDraper_Export(appContext.CurrentWorkflow);
                    });
                    break;
                case DataSetActions.EXPORT_ECDIS_MAP:
                    // The first parameter names the file; a relative name goes into the reports
                    // folder.
                    if (action.Parameters.Length != 0)
                    {
                        string path = action.Parameters[0];
                        if (appContext != null && !System.IO.Path.IsPathRooted(path))
                        {
                            path = System.IO.Path.Combine(appContext.WFLoadSave.ReportPath, path);
                        }
                        CalDataSet grayscale = CalData.GetDataSets(IO_Context.Data, RunType.GrayScale);
                        double minY = grayscale != null ? grayscale.ColorSpace.MinY : 0.0;
                        double maxY = grayscale != null ? grayscale.ColorSpace.MaxY : 100.0;
                        System.IO.File.WriteAllText(path, ECDIS_Export.GetECDIS_File(IO_Context.Options.GamutCoordinates, IO_Context.Options.GammaController, minY, maxY));
                    }
                    break;
                case DataSetActions.Clear:
                    // As the history's ClearData: every data set of the action's context.
                    CalUISync.Instance.DoSendSync_((object blank) =>
                    {
                        IO_Context.Data.ClearData();
                    });
                    break;
            }
        }
    }
}
