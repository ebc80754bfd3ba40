using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Handles the METER agent: each read command becomes a meter command on the action's IO
    /// context. The queue worker waits for the read, so the next action sees its result.
    /// </summary>
    public class MeterActionAgent : ActionBase
    {
        public static void ExecuteMeterCommand(IAppAction action)
        {
            MeterActions actionType;
            if (!AppUtility.EnumTryParse(action.Command, out actionType))
            {
                return;
            }

            CalAppContext appContext = action.CurrentAppContext;
            CalContext IO_Context = action.IO_Context;
            RunType currentRunType = appContext != null ? appContext.DataTypeOnlyRunType : RunType.Specialty;
            string positionString = action.Parameters.Length != 0 ? action.Parameters[0] : null;
            MeterCommand meterCommand = null;

            switch (actionType)
            {
                case MeterActions.NOACTION:
                    break;
                case MeterActions.READALL:
                    meterCommand = new MeterCommand(currentRunType, MeterCommandTypes.ReadAll);
                    break;
                case MeterActions.READCONTINUOUS:
                    meterCommand = new MeterCommand(currentRunType, MeterCommandTypes.ReadContinuous);
                    break;
                case MeterActions.READGRAYSCALE:
                    meterCommand = new MeterCommand(RunType.GrayScale, MeterCommandTypes.ReadAll);
                    break;
                case MeterActions.READGAMUT:
                    meterCommand = new MeterCommand(RunType.Gamut, MeterCommandTypes.ReadAll);
                    break;
                case MeterActions.READGAMUTLUMINANCE:
                    meterCommand = new MeterCommand(RunType.GamutLuminanceRamps, MeterCommandTypes.ReadAll);
                    break;
                case MeterActions.READGAMUTSATURATION:
                    meterCommand = new MeterCommand(RunType.GamutSaturationRamps, MeterCommandTypes.ReadAll);
                    break;
                case MeterActions.READCOLORCHECKER:
                    meterCommand = new MeterCommand(RunType.ColorChecker, MeterCommandTypes.ReadAll);
                    break;
                case MeterActions.READSPECTRUM:
                    meterCommand = new MeterCommand(RunType.Spectrum, MeterCommandTypes.ReadAll);
                    break;
                case MeterActions.READCUBEALL:
                    meterCommand = new MeterCommand(RunType.Cube, MeterCommandTypes.ReadAll);
                    break;
                case MeterActions.READCUBERAMP:
                    meterCommand = new MeterCommand(RunType.Cube, MeterCommandTypes.ReadRamp);
                    break;
                case MeterActions.READUNIFORMITYALL:
                    meterCommand = new MeterCommand(RunType.Uniformity, MeterCommandTypes.ReadAll);
                    break;
                case MeterActions.READ_ANSI_ALL:
                    meterCommand = new MeterCommand(currentRunType, MeterCommandTypes.ReadANSI);
                    break;
                case MeterActions.READSINGLE:
                    meterCommand = SingleRead(appContext, IO_Context, currentRunType, positionString);
                    break;
                case MeterActions.READSINGLEGRAYSCALE:
                    meterCommand = SingleRead(appContext, IO_Context, RunType.GrayScale, positionString);
                    break;
                case MeterActions.READSINGLEGAMUT:
                    meterCommand = SingleRead(appContext, IO_Context, RunType.Gamut, positionString);
                    break;
                case MeterActions.READGAMUTLUMINANCESINGLE:
                    meterCommand = SingleRead(appContext, IO_Context, RunType.GamutLuminanceRamps, positionString);
                    break;
                case MeterActions.READGAMUTSATURATIONSINGLE:
                    meterCommand = SingleRead(appContext, IO_Context, RunType.GamutSaturationRamps, positionString);
                    break;
                case MeterActions.READCOLORCHECKERSINGLE:
                    meterCommand = SingleRead(appContext, IO_Context, RunType.ColorChecker, positionString);
                    break;
                case MeterActions.READCUBESINGLE:
                    meterCommand = SingleRead(appContext, IO_Context, RunType.Cube, positionString);
                    break;
                case MeterActions.READUNIFORMITYSINGLE:
                    meterCommand = SingleRead(appContext, IO_Context, RunType.Uniformity, positionString);
                    break;
                case MeterActions.READSINGLESPECTRUM:
                    meterCommand = SingleRead(appContext, IO_Context, RunType.Spectrum, positionString);
                    break;
                case MeterActions.READ_ANSI_Quadrant:
                case MeterActions.ReadUniformityQuadrant:
                    {
                        int quadrant;
                        if (positionString != null && int.TryParse(positionString, out quadrant))
                        {
                            meterCommand = new MeterCommand(actionType == MeterActions.ReadUniformityQuadrant ? RunType.Uniformity : currentRunType, MeterCommandTypes.ReadQuadrant, quadrant);
                        }
                    }
                    break;
                case MeterActions.READAMBIENT:
                    meterCommand = new MeterCommand(currentRunType, MeterCommandTypes.ReadAmbientOffsetFull);
                    break;
                case MeterActions.READAMBIENT_Y_ONLY:
                    meterCommand = new MeterCommand(currentRunType, MeterCommandTypes.ReadAmbientOffsetLumaOnly);
                    break;
                case MeterActions.ReadNativeWhitepoint:
                    meterCommand = new MeterCommand(currentRunType, MeterCommandTypes.ReadNativeWhitepoint);
                    break;
                case MeterActions.READLUMINANCE:
                    meterCommand = new MeterCommand(currentRunType, MeterCommandTypes.ReadY);
                    break;
                case MeterActions.READ_WARMUP:
                    meterCommand = new MeterCommand(currentRunType, MeterCommandTypes.ReadWarmup);
                    break;
                case MeterActions.BLACKREAD:
                    meterCommand = SingleRead(appContext, IO_Context, currentRunType, positionString) ?? new MeterCommand(currentRunType, MeterCommandTypes.ReadOne);
                    meterCommand.ForceBlackAfterRead = true;
                    break;
                case MeterActions.READMULTIPLE_Minutes:
                    {
                        // Reads continuously for the given number of minutes, then stops the read.
                        double minutes;
                        if (positionString != null && double.TryParse(positionString, out minutes) && minutes > 0)
                        {
                            ContextIOCommand continuous = new ContextIOCommand(new MeterCommand(currentRunType, MeterCommandTypes.ReadContinuous), IO_Context);
                            IOManager.Instance.EnqueueSyncCommand(continuous);
                            if (!continuous.WaitHandle.WaitOne(TimeSpan.FromMinutes(minutes)))
                            {
                                IOManager.Instance.Cancel(IO_Context);
                                continuous.WaitHandle.WaitOne();
                            }
                        }
                    }
                    break;
                case MeterActions.WAIT:
                    {
                        int milliseconds;
                        if (positionString != null && int.TryParse(positionString, out milliseconds) && milliseconds > 0)
                        {
                            Thread.Sleep(milliseconds);
                        }
                    }
                    break;
                case MeterActions.STOP:
                    IOManager.Instance.Cancel(IO_Context);
                    break;
                case MeterActions.SetProperty:
                    if (action.Parameters.Length == 2)
                    {
                        IO_Context.MeterResponse.TrySetProperty(action.Parameters[0], action.Parameters[1]);
                    }
                    break;
                case MeterActions.DisconnectAll:
                    {
                        List<MeterHardwareResponse> allMeters = appContext.TheContextManager.ConnectedMeterResponses.ToList();
                        foreach (MeterHardwareResponse aMeter in allMeters)
                        {
                            appContext.TheContextManager.RemoveMeter(aMeter);
                        }
                    }
                    break;
            }

            if (meterCommand != null)
            {
                // The read goes through the IO queue and this worker waits for it, so a following
                // action (for example WORKFLOW.NEXT) runs after the measurement.
                ContextIOCommand ioCommand = new ContextIOCommand(meterCommand, IO_Context);
                IOManager.Instance.EnqueueSyncCommand(ioCommand);
                ioCommand.WaitHandle.WaitOne();
            }
        }

        /// <summary>
        /// A single read at the named position; with no position the current pattern is read.
        /// An unknown position gives no command.
        /// </summary>
        static MeterCommand SingleRead(CalAppContext appContext, CalContext IO_Context, RunType runType, string positionString)
        {
            if (String.IsNullOrWhiteSpace(positionString))
            {
                return new MeterCommand(runType, MeterCommandTypes.ReadOne);
            }

            int position = appContext != null ? GetPosition(positionString, appContext, IO_Context) : -1;
            if (position == -1)
            {
                return null;
            }
            return new MeterCommand(runType, MeterCommandTypes.ReadOne, position);
        }
    }
}
