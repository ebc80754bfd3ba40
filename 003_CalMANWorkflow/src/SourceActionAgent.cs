/*
 * Carries out SOURCE actions: moving a pattern cursor; showing a pattern by position, label or
 * specialty key; hiding patterns; setting the HDR metadata mode or a source property; and
 * disconnecting sources. Most cases only build a pattern command. The final step wraps it in a
 * ContextIOCommand for the action's IO context and hands it to IOManager, waiting for completion
 * only for PATTERN_SYNC. Arguments come from Parameters, so data field references are already
 * resolved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cal.CalIO;
using Cal.CalDB;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    public class SourceActionAgent : ActionBase
    {
        public static void ExecuteSourceCommand(IAppAction action)
        {
            SourceActions actionType;
            // The parse result is not checked, so an unrecognised command continues with whatever
            // value the out parameter received.
            AppUtility.EnumTryParse(action.Command, out actionType);

            CalAppContext appContext = action.CurrentAppContext;
            CalContext IO_Context = action.IO_Context;
            PatternSourceCommand patternCommand = null;
            RunType currentRunType = appContext.DataTypeOnlyRunType;

            string positionString = null;
            // A missing or blank first parameter leaves positionString null, which SetupPattern
            // and SetPattern treat as no request.
            if (action.Parameters.Length != 0 && !String.IsNullOrWhiteSpace(action.Parameters[0]))
            {
                positionString = action.Parameters[0];
            }

            bool syncCommand = false;
            switch (actionType)
            {
                case SourceActions.FIRST:
                    // Relative moves work within the current data-only run type.
                    patternCommand = new PatternSourceRelativeCommand(currentRunType, PatternCursorMoveType.FIRST, PatternShowTypes.THIS_AND_PREVIOUS);
                    break;
                case SourceActions.LAST:
                    patternCommand = new PatternSourceRelativeCommand(currentRunType, PatternCursorMoveType.LAST, PatternShowTypes.THIS_AND_PREVIOUS);
                    break;
                case SourceActions.NEXT:
                    patternCommand = new PatternSourceRelativeCommand(currentRunType, PatternCursorMoveType.NEXT, PatternShowTypes.THIS_AND_PREVIOUS);
                    break;
                case SourceActions.PATTERN:
                    patternCommand = SetupPattern(appContext, IO_Context, patternCommand, currentRunType, positionString);

                    break;
                case SourceActions.SET_HDR_MODE:
                    HDRMetadataModes modeValid;
                    // The mode name is matched ignoring case; an unknown name leaves the HDR mode
                    // unchanged.
                    if (action.Parameters.Length != 0 &&
                        Enum.TryParse(action.Parameters[0], ignoreCase: true, result: out modeValid))
                    {
                        IO_Context.SourceResponse.HDRMetaDataMode = modeValid;
                    }

                    break;
                case SourceActions.PATTERN_SYNC:
                    patternCommand = SetupPattern(appContext, IO_Context, patternCommand, currentRunType, positionString);
                    // Uses the same pattern resolution as PATTERN, but the action thread waits
                    // until the source command completes.
                    syncCommand = true;
                    break;
                case SourceActions.PREVIOUS:
                    patternCommand = new PatternSourceRelativeCommand(currentRunType, PatternCursorMoveType.BACK, PatternShowTypes.THIS_AND_PREVIOUS);
                    break;
                case SourceActions.HIDE:
                    // Hiding uses the first specialty pattern the source offers; a null or empty
                    // list produces no command.
                    SpecialtyPattern[] clearTypes = IO_Context.SourceResponse.SpecialtyPatterns;
                    if (clearTypes != null)
                    {
                        SpecialtyPattern clearTypeToUse = clearTypes.FirstOrDefault();
                        if (clearTypeToUse != null)
                        {
                            patternCommand = new PatternSourceSpecialtyCommand(clearTypeToUse.Command, clearTypeToUse.Key, clearTypeToUse.Name, PatternShowTypes.HIDE);
                        }
                    }
                    break;

                case SourceActions.SetProperty:
                    {
                        if (action.Parameters.Length == 2)
                        {
                            IO_Context.SourceResponse.TrySetProperty(action.Parameters[0], action.Parameters[1]);
                        }
                    }
                    break;

                case SourceActions.DisconnectAll:
                    {
                        // The connected sources are copied to a list first, so removing them does
                        // not alter the collection being iterated.
                        List<SourceHardwareResponse> allSources = appContext.TheContextManager.ConnectedSourceResponses.ToList();
                        foreach (SourceHardwareResponse aSource in allSources)
                        {
                            appContext.TheContextManager.RemoveSource(aSource);
                        }
                    }
                    break;
                default:
                    // Any other command is treated as a position or label only; specialty keys and
                    // CCRA_ names are not tried here.
                    patternCommand = SetPattern(appContext, IO_Context, patternCommand, currentRunType, positionString);
                    break;
            }

            if (patternCommand != null)
            {
                if (syncCommand)
                {
                    ICalCommand syncSourceCommand = new ContextIOCommand(patternCommand, IO_Context);
                    IOManager.Instance.ExecuteAsyncCommand(syncSourceCommand);
                    // Blocking here keeps the queue from starting its next action until the
                    // command's wait handle is set.
                    syncSourceCommand.WaitHandle.WaitOne();
                }
                else
                {
                    IOManager.Instance.ExecuteAsyncCommand(new ContextIOCommand(patternCommand, IO_Context));
                }
            }
        }

        /// <summary>
        /// Resolution order is: a specialty pattern key, then a name containing "CCRA_", then a
        /// normal position or label. If the source has no specialty list, only a normal position
        /// or label is resolved.
        /// </summary>
        static PatternSourceCommand SetupPattern(CalAppContext appContext, CalContext IO_Context, PatternSourceCommand patternCommand, RunType currentRunType, string firstArg)
        {
            // patternCommand arrives as null from the caller and is returned unchanged when
            // nothing resolves or firstArg is null.
            if (firstArg != null)
            {
                SpecialtyPattern[] patternList = IO_Context.SourceResponse.SpecialtyPatterns;
                if (patternList != null)
                {
                    // Keys are compared exactly, with case.
                    SpecialtyPattern tmpPattern = patternList.FirstOrDefault(pattern => pattern.Key == firstArg);
                    if (tmpPattern != null)
                    {
                        patternCommand = new PatternSourceSpecialtyCommand(tmpPattern.Command, tmpPattern.Key, tmpPattern.Name, PatternShowTypes.THIS);
                    }
                    else if (firstArg.Contains("CCRA_"))
                    {
                        // Example: "CCRA_Red" splits into two parts, giving the short name "Red",
                        // while "CCRA_A_B" has three parts and keeps the full string as its name.
                        // The full argument serves as both command and key.
                        string[] tmpPArts = firstArg.Split('_');
                        string shortname = firstArg;
                        if (tmpPArts.Length == 2)
                        {
                            shortname = tmpPArts[1];
                        }
                        patternCommand = new PatternSourceSpecialtyCommand(firstArg, firstArg, shortname, PatternShowTypes.THIS);
                    }
                    else
                    {
                        patternCommand = SetPattern(appContext, IO_Context, patternCommand, currentRunType, firstArg);
                    }
                }
                else
                {
                    patternCommand = SetPattern(appContext, IO_Context, patternCommand, currentRunType, firstArg);
                }
            }
            return patternCommand;
        }

        static PatternSourceCommand SetPattern(CalAppContext appContext, CalContext IO_Context, PatternSourceCommand patternCommand, RunType currentRunType, string firstArg)
        {
            if (firstArg != null)
            {
                //Try normal pattern method of finding pattern first
                int requestedPattern = GetPosition(firstArg, appContext, IO_Context);
                // GetPosition returns -1 for any miss or error, in which case no direct command is
                // built.
                if (requestedPattern != -1)
                {
                    patternCommand = new PatternSourceDirectCommand(currentRunType, requestedPattern, PatternShowTypes.THIS_AND_PREVIOUS);
                }
            }
            return patternCommand;
        }
    }
}
