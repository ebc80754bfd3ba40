using System;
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
    }
}
