using System;
using System.Linq;
using System.Windows.Forms;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Handles the DISPLAYACTION agent: resets, commits and data pushes on the action's display.
    /// It returns false when the command could not be sent or failed, which cancels the rest of
    /// the action's container.
    /// </summary>
    public class DisplayActionAgent : ActionBase
    {
        public static bool ExecuteDisplayCommand(IAppAction action)
        {
            DisplayActions actionType;
            if (!AppUtility.EnumTryParse(action.Command, out actionType))
            {
                return true;
            }

            CalAppContext appContext = action.CurrentAppContext;
            CalContext IO_Context = action.IO_Context;
            DisplayHardwareResponse display = IO_Context != null ? IO_Context.DisplayResponse : null;

            switch (actionType)
            {
                case DisplayActions.NOACTION:
                    return true;
                case DisplayActions.FullReset:
                    return display != null && RunHardwareAction(new Reset_Full(display));
                case DisplayActions.RESET_1D:
                    return display != null && RunHardwareAction(new Reset_1D_LUTs(display));
                case DisplayActions.RESET_3D:
                    return display != null && RunHardwareAction(new Reset_3D_LUT_Direct(display));
                case DisplayActions.RESET_ICC:
                    return display != null && RunHardwareAction(new Reset_ICC(display));
                case DisplayActions.COMMITDISPLAYCONTROLS:
                    return display != null && RunHardwareAction(new DoDisplayUpdateFull(display));
                case DisplayActions.SENDGRAYSCALEDATA:
                    return SendDataSet(IO_Context, RunType.GrayScale);
                case DisplayActions.SENDGAMUTDATA:
                    return SendDataSet(IO_Context, RunType.Gamut);
                case DisplayActions.SetClientProfileID:
                    {
                        ushort memoryID;
                        if (display == null || action.Parameters.Length == 0 || !ushort.TryParse(action.Parameters[0], out memoryID))
                        {
                            return false;
                        }
                        display.MemoryID = memoryID;
                    }
                    return true;
                case DisplayActions.SetProperty:
                    return display != null && action.Parameters.Length == 2 && display.TrySetProperty(action.Parameters[0], action.Parameters[1]);
                case DisplayActions.DisconnectAll:
                    if (appContext != null && appContext.TheContextManager.DisplayResponse != null)
                    {
                        appContext.TheContextManager.RemoveDisplay(appContext.TheContextManager.DisplayResponse);
                    }
                    return true;
                case DisplayActions.SETALLGRAYSCALE:
                    return display != null && RunAutoCal(new AutoCalSetting(AutoCalTypes.Grayscale, display), appContext, IO_Context);
                case DisplayActions.SET_CUTS_AND_GAINS:
                    return display != null && RunAutoCal(new AutoCalSetting(AutoCalTypes.CutsAndGains, display), appContext, IO_Context);
                case DisplayActions.SETALLGAMUT:
                    return display != null && RunAutoCal(new AutoCalSetting(AutoCalTypes.Gamut, display), appContext, IO_Context);
                case DisplayActions.SETALLGAMUT_SAT:
                    return display != null && RunAutoCal(new AutoCalSetting(AutoCalTypes.GamutSaturation, display), appContext, IO_Context);
                case DisplayActions.SETALLCUBE:
                    return display != null && RunAutoCal(new AutoCalSetting(AutoCalTypes.Cube, display), appContext, IO_Context);
                case DisplayActions.SETALLCUBE_LIGHTING:
                    return display != null && RunAutoCal(new AutoCalSetting(AutoCalTypes.Cube, display) { CubeType = CubeCalibrationTypes.Lighting_LUT }, appContext, IO_Context);
                case DisplayActions.SET_LUMINANCE:
                    return display != null && display.SupportsLuminance && RunCommand(new ContextIOCommand(new LuminanceCal(display, IO_Context.Data.GrayScaleData, IO_Context.Options.WhiteLevelTarget, IO_Context.Options, 1.0, DeltaEFormulas.de_ITP), IO_Context));
                case DisplayActions.AUTO_CAL_CURRENT:
                    return display != null && RunCurrentAutoCal(appContext, IO_Context);
                case DisplayActions.AUTO_CAL_SET:
                    return display != null && RunAutoCalSetup(appContext, IO_Context);
                case DisplayActions.CREATE_ICC:
                    return display != null && RunCommand(new ContextIOCommand(new CreateICC_Command(4), IO_Context));
                case DisplayActions.SetDatapointsByKey:
                    {
                        DatapointSetDescription points = display != null && action.Parameters.Length != 0 ? display.DataPointsAvailable.FirstOrDefault(set => set.Key == action.Parameters[0]) : null;
                        if (points == null)
                        {
                            return false;
                        }
                        display.DataPoints = points;
                    }
                    return true;
            }

            return true;
        }

        /// <summary>
        /// Runs the hardware action on the engine and waits for it, so the next queued action sees
        /// the display in its new state; false when the action failed.
        /// </summary>
        static bool RunHardwareAction(IIOHardwareAction hardwareAction)
        {
            DirectHardwareCommand command = new DirectHardwareCommand(hardwareAction);
            IOManager.Instance.ExecuteAsyncCommand(command);
            command.WaitHandle.WaitOne();
            return !command.WasCancled;
        }

        static bool SendDataSet(CalContext IO_Context, RunType runType)
        {
            if (IO_Context == null || IO_Context.DisplayResponse == null)
            {
                return false;
            }
            CalDataSet data = CalData.GetDataSets(IO_Context.Data, runType);
            if (data == null)
            {
                return false;
            }
            ContextIOCommand command = new ContextIOCommand(new SendData(data, IO_Context.Options), IO_Context);
            IOManager.Instance.EnqueueSyncCommand(command);
            command.WaitHandle.WaitOne();
            return true;
        }

        /// <summary>
        /// Runs the setting's calibration on the IO queue and waits for it; false when the display
        /// lacks what it adjusts or the calibration did not complete.
        /// </summary>
        static bool RunAutoCal(IAutoCalSetting setting, CalAppContext appContext, CalContext IO_Context)
        {
            return setting.IsValidHardware && RunCommand(setting.GetCommand(appContext, IO_Context));
        }

        static bool RunCommand(ICalCommand command)
        {
            ContextIOCommand ioCommand = (ContextIOCommand)command;
            IOManager.Instance.EnqueueSyncCommand(ioCommand);
            ioCommand.WaitHandle.WaitOne();
            return ((DisplayCommand)ioCommand.CommandAction).Completed;
        }

        /// <summary>
        /// The auto calibration of the data the current layout shows; false for data that has none.
        /// </summary>
        static bool RunCurrentAutoCal(CalAppContext appContext, CalContext IO_Context)
        {
            AutoCalTypes calType;
            switch (appContext.CurrentWorkflow.SelectedCategory.SelectedLayout.RunTypeProp.CurrentRunType)
            {
                case RunType.GrayScale:
                    calType = AutoCalTypes.Grayscale;
                    break;
                case RunType.Gamut:
                    calType = AutoCalTypes.Gamut;
                    break;
                case RunType.GamutSaturationRamps:
                    calType = AutoCalTypes.GamutSaturation;
                    break;
                case RunType.Cube:
                    calType = AutoCalTypes.Cube;
                    break;
                default:
                    return false;
            }
            return RunAutoCal(new AutoCalSetting(calType, IO_Context.DisplayResponse), appContext, IO_Context);
        }

        /// <summary>
        /// Shows the auto calibration setup window on the UI thread over one setting per
        /// calibration type, then runs in order each setting left on that the display supports.
        /// </summary>
        static bool RunAutoCalSetup(CalAppContext appContext, CalContext IO_Context)
        {
            MasterAutoCalSetting settings = new MasterAutoCalSetting();
            foreach (AutoCalTypes calType in Enum.GetValues(typeof(AutoCalTypes)))
            {
                settings.Settings.Add(new AutoCalSetting(calType, IO_Context.DisplayResponse));
            }
            IAutoCalSetupWindow window = null;
            DialogResult result = DialogResult.Cancel;
            CalUISync.Instance.DoSendSync_((object blank) =>
            {
                window = UI_Provider.NewAutoCalSetupWindow(settings);
                result = window.ShowDialog();
            });
            return result == DialogResult.OK
                && window.AutoCalSettings.Settings.Where(setting => !setting.IsCancled && setting.IsValidHardware).All(setting => RunAutoCal(setting, appContext, IO_Context));
        }
    }
}
