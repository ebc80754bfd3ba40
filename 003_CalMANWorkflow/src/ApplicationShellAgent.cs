using System;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Handles the APPLICATION_SHELL agent: panels, editors, finders, help and exit of the main window.
    /// All of it touches the UI, so it runs on the UI thread while the queue worker waits.
    /// </summary>
    public class ApplicationShellAgent : ActionBase
    {
        public static void ExecuteApplicationShellCommand(IAppAction action)
        {
            ApplicationShellActions actionType;
            if (!AppUtility.EnumTryParse(action.Command, out actionType))
            {
                return;
            }

            CalAppContext appContext = action.CurrentAppContext;
            CalUISync.Instance.DoSendSync_((object blank) =>
            {
                DoExecuteAction(action, actionType, appContext);
            });
        }

        static void DoExecuteAction(IAppAction action, ApplicationShellActions actionType, CalAppContext appContext)
        {
            string[] args = action.Parameters;
            int intArg;
            bool pin = false;
            if (args.Length != 0)
            {
                Boolean.TryParse(args[0], out pin);
            }

            switch (actionType)
            {
                case ApplicationShellActions.CloseLeftPanel:
                    UI_Provider.MainWindow.CloseLeftPanel();
                    break;
                case ApplicationShellActions.CloseRightPanel:
                    UI_Provider.MainWindow.CloseRightPanel();
                    break;
                case ApplicationShellActions.OpenLeftPanel:
                    UI_Provider.MainWindow.ShowMenuPanel(pin);
                    break;
                case ApplicationShellActions.OpenRightPanel:
                    UI_Provider.MainWindow.ShowPropertiesPanel(pin);
                    break;
                case ApplicationShellActions.OpenPatternWindow:
                    appContext.ShowPatternWindow();
                    break;
                case ApplicationShellActions.OpenPatternWindow_FS_Secondary:
                    appContext.ShowPatternWindowSecondaryScreen();
                    break;
                case ApplicationShellActions.OpenMeterPanel:
                    UI_Provider.HardwareUI.SetFlyOut(HardwareFlyoutType.Meter);
                    break;
                case ApplicationShellActions.OpenMeterInitPanel:
                    UI_Provider.HardwareUI.SetFlyOut(HardwareFlyoutType.MeterCal);
                    break;
                case ApplicationShellActions.OpenSourcePanel:
                    UI_Provider.HardwareUI.SetFlyOut(HardwareFlyoutType.Source);
                    break;
                case ApplicationShellActions.OpenDisplayPanel:
                    UI_Provider.HardwareUI.SetFlyOut(HardwareFlyoutType.Display);
                    break;
                case ApplicationShellActions.OpenDisplayDDCPanel:
                    UI_Provider.HardwareUI.SetFlyOut(HardwareFlyoutType.DDC);
                    break;
                case ApplicationShellActions.EditCalibration:
                    appContext.EditCalibration();
                    break;
                case ApplicationShellActions.EditCurrentIdentity:
                    appContext.EditCurrentIdentity();
                    break;
                case ApplicationShellActions.EditCurrentCalibrator:
                    appContext.EditCurrentCalibrator();
                    break;
                case ApplicationShellActions.EditCurrentClient:
                    appContext.EditCurrentClient();
                    break;
                case ApplicationShellActions.EditCurrentLocation:
                    appContext.EditCurrentLocation();
                    break;
                case ApplicationShellActions.EditCurrentDisplaySystem:
                    appContext.EditCurrentDisplaySystem();
                    break;
                case ApplicationShellActions.EditCurrentDisplay:
                    appContext.EditCurrentDisplay();
                    break;
                case ApplicationShellActions.NewDisplaySystem:
                    appContext.NewDisplaySystem(false);
                    break;
                case ApplicationShellActions.NewDisplaySystemArray:
                    appContext.NewDisplaySystem(true);
                    break;
                case ApplicationShellActions.ShowHelp:
                    CalAppContext.RoboHelp.OpenHelp();
                    break;
                case ApplicationShellActions.OpenHelpTopic:
                    if (args.Length != 0 && int.TryParse(args[0], out intArg))
                    {
                        CalAppContext.RoboHelp.OpenHelpTopic(intArg);
                    }
                    break;
                case ApplicationShellActions.ShowConfig:
                    {
                        PreferencesPanelModes mode;
                        if (args.Length != 0 && AppUtility.EnumTryParse(args[0], out mode))
                        {
                            UI_Provider.MainWindow.ConfigPanel.PanelMode = mode;
                        }
                        // The right panel opens, then shows its settings view.
                        UI_Provider.MainWindow.ShowPropertiesPanel(pin);
                        UI_Provider.MainWindow.RightPanelType = SidePanelType.SETTINGS;
                    }
                    break;
                case ApplicationShellActions.SET_APP_MODE:
                    {
                        // Matched without regard to case: the workflow loader writes
                        // SET_APP_MODE(REPORT).
                        WindowDisplayModes mode;
                        if (args.Length != 0 && Enum.TryParse(args[0], true, out mode))
                        {
                            appContext.CurrentWindowMode = mode;
                        }
                    }
                    break;
                case ApplicationShellActions.Set_App_Start_Mode:
                    {
                        WindowDisplayModes mode;
                        if (args.Length != 0 && Enum.TryParse(args[0], true, out mode))
                        {
                            appContext.CurrentAppSettings.UI_Preferences.StartUpWindowMode = mode;
                        }
                    }
                    break;
                case ApplicationShellActions.Start_Calibration_Session:
                    if (args.Length != 0)
                    {
                        appContext.ShowStartCalibration(System.IO.Path.Combine(appContext.WFLoadSave.WorkflowPath, action.RawParameters[0]));
                    }
                    else
                    {
                        appContext.ShowStartCalibration();
                    }
                    break;
                case ApplicationShellActions.FindMeter:
                    if (args.Length != 0 && int.TryParse(args[0], out intArg))
                    {
                        appContext.ShowFindMeter(intArg);
                    }
                    else
                    {
                        appContext.ShowFindMeter();
                    }
                    break;
                case ApplicationShellActions.FindMeterUSB:
                    appContext.ShowFindMeterUSB();
                    break;
                case ApplicationShellActions.FindSource:
                    if (args.Length != 0 && int.TryParse(args[0], out intArg))
                    {
                        if (args.Length > 1)
                        {
                            appContext.ShowFindSource(intArg, args[1]);
                        }
                        else
                        {
                            appContext.ShowFindSource(intArg);
                        }
                    }
                    else
                    {
                        appContext.ShowFindSource();
                    }
                    break;
                case ApplicationShellActions.FindDisplay:
                    if (args.Length != 0 && int.TryParse(args[0], out intArg))
                    {
                        if (args.Length > 1)
                        {
                            appContext.ShowFindDisplay(intArg, args[1]);
                        }
                        else
                        {
                            appContext.ShowFindDisplay(intArg);
                        }
                    }
                    else
                    {
                        appContext.ShowFindDisplay();
                    }
                    break;
                case ApplicationShellActions.FindClient:
                    appContext.ShowFindClient();
                    break;
                case ApplicationShellActions.ExitApplication:
                    UI_Provider.ShutDownUI();
                    break;
            }
        }
    }
}
