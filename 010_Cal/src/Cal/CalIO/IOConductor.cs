/*
 * Runs calibration commands either on the caller's thread or on a BackgroundWorker, sending
 * context commands to the meter, pattern-source, display or combo agents, and direct hardware
 * commands to their action's Execute. Both paths end in FinishIOContexts, which raises the
 * completion callback, sets the command's wait handle and clears the in-IO flag on the contexts,
 * so a waiting caller is released even after an exception. Before dispatch, CheckAndPrepContexts
 * flags each context as in IO, uncancelled and forcing patterns, and rejects multi-context
 * commands whose source, display or options differ. Cancellation is a per-context flag that
 * CancelIO sets and ContextIOCancled reads, and each command's run time is logged as a benchmark.
 */
using CalAppPlatform;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

namespace Cal.CalIO
{
    internal static class IOConductor
    {
        /// <summary>
        /// With runAsync true this returns as soon as the work is queued, and completion is
        /// signalled only through the command's WaitHandle. Otherwise the whole command runs on the
        /// calling thread before this returns.
        /// </summary>
        public static void ProcessCommand(ICalCommand currentCommand, bool runAsync)
        {
            if (runAsync)
            {
                // The using block disposes the worker right after RunWorkerAsync queues the work,
                // and the DoWork handler still runs on a pool thread.
                using (BackgroundWorker backgroundWorker = new BackgroundWorker())
                {
                    backgroundWorker.DoWork += new DoWorkEventHandler(IOConductor.DoProcessCommand);
                    backgroundWorker.RunWorkerAsync(currentCommand);
                }
            }
            else
            {
                try
                {
                    // WasCancled is the inverse of the hardware action's result, so a false return
                    // from Execute, or any exception it throws, reads as cancelled.
                    if (currentCommand.CalCommandType == CalCommandTypes.IOContextCommand)
                        IOConductor.DoProcessCommand((ContextIOCommand)currentCommand);
                    else
                        (currentCommand as DirectHardwareCommand).WasCancled = !IOConductor.DoProcessHardwareCommand(currentCommand as DirectHardwareCommand);
                }
                finally
                {
                    // Runs even if dispatch throws, so a caller blocked on the wait handle is
                    // still released.
                    IOConductor.FinishIOContexts(currentCommand);
                }
            }
        }

        /// <summary>
        /// DoWork handler for the async path; it repeats the synchronous branch after naming the
        /// worker thread.
        /// </summary>
        private static void DoProcessCommand(object sender, DoWorkEventArgs e)
        {
            ICalCommand iCalCommand = (ICalCommand)e.Argument;
            string threadName;
            if (iCalCommand.CalCommandType == CalCommandTypes.IOContextCommand)
            {
                // The name joins each context's meter and source qualified names, e.g. two
                // contexts give "Sequencer M1-S1 And M2-S2".
                threadName = "Sequencer " + (iCalCommand as ContextIOCommand).Contexts[0].Meter.QualifiedName + "-" + (iCalCommand as ContextIOCommand).Contexts[0].Source.QualifiedName;
                for (int index = 1; index < (iCalCommand as ContextIOCommand).Contexts.Length; ++index)
                    threadName = threadName + " And " + (iCalCommand as ContextIOCommand).Contexts[index].Meter.QualifiedName + "-" + (iCalCommand as ContextIOCommand).Contexts[index].Source.QualifiedName;
            }
            else
                threadName = "Direct Hardware Command";
            // A pool thread reused from an earlier command may already carry a name, and in that
            // case the first name is kept.
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = threadName;
            try
            {
                if (iCalCommand.CalCommandType == CalCommandTypes.IOContextCommand)
                    IOConductor.DoProcessCommand((ContextIOCommand)iCalCommand);
                else
                    (iCalCommand as DirectHardwareCommand).WasCancled = !IOConductor.DoProcessHardwareCommand(iCalCommand as DirectHardwareCommand);
            }
            finally
            {
                IOConductor.FinishIOContexts(iCalCommand);
            }
        }

        /// <summary>
        /// Returns Execute's result, and any exception from the action is swallowed and returned as
        /// false. The finally block logs the elapsed time whether or not the action succeeded.
        /// </summary>
        private static bool DoProcessHardwareCommand(
          DirectHardwareCommand currentCommand)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                return currentCommand.CommandAction.Execute();
            }
            catch
            {
                return false;
            }
            finally
            {
                stopwatch.Stop();
                string commandLabel = "";
                if (currentCommand != null)
                    commandLabel = currentCommand.CalCommandType.ToString() + "." + currentCommand.CommandAction.ToString() + " - ";
                // Milliseconds become seconds with two decimals, e.g. 1234 ms gives "Ran 1.23".
                string messageBody = commandLabel + "Ran " + ((float)stopwatch.ElapsedMilliseconds / 1000f).ToString("0.00");
                AppLogger.LogMessage(LoggingCategory.Benchmark, messageBody);
            }
        }

        /// <summary>
        /// Checks and flags the contexts, dispatches on the action's CommandType, then blacks out
        /// the sources when the action reported display behaviour and AllowSetBlack permits it. On
        /// any exception the contexts are marked cancelled and blacked out under the same rule,
        /// error 215 or 300 is reported and the exception is logged; nothing is rethrown.
        /// </summary>
        private static void DoProcessCommand(ContextIOCommand currentCommand)
        {
            IIOCommandAction ioCommandAction = null;
            // Declared outside the try so catch and finally can use them; they stay null if the
            // failure happens before assignment, as when CheckAndPrepContexts returns false.
            CalContext[] calContextArray = null;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                if (!IOConductor.CheckAndPrepContexts(currentCommand.Contexts))
                    throw new ApplicationException("Cannot Process a MultiContextCommand with different sources");
                calContextArray = currentCommand.Contexts;
                ioCommandAction = currentCommand.CommandAction;
                // Passed by ref so the meter and combo agents can ask for a blackout after they
                // finish; display IO always asks for one.
                bool hasDisplayBehavior = false;
                switch (ioCommandAction.CommandType)
                {
                    case IOCommandTypes.MeterIO:
                        Meter_IO_Agent.DoMeterIO((MeterCommand)ioCommandAction, calContextArray, ref hasDisplayBehavior);
                        break;
                    case IOCommandTypes.PatternGenIO:
                        Source_IO_Agent.DoSourceIO((PatternSourceCommand)ioCommandAction, calContextArray);
                        break;
                    case IOCommandTypes.DisplayIO:
                        // Display IO takes exactly one context; more contexts throw and go to the
                        // catch block.
                        if (calContextArray.Length == 1)
                            Display_IO_Agent.ProcessDisplayIO((DisplayCommand)ioCommandAction, currentCommand.IsLastCommand, calContextArray[0]);
                        else
                            throw new Exception("Cannot Process a MultiContextCommand for display IO");
                        hasDisplayBehavior = true;
                        break;
                    case IOCommandTypes.ComboIO:
                        ComboAction_IO_Agent.DoComboAction((IComboAction)ioCommandAction, calContextArray, ref hasDisplayBehavior);
                        break;
                }
                if (hasDisplayBehavior && IOConductor.AllowSetBlack(calContextArray))
                {
                    foreach (CalContext theContext in calContextArray)
                    {
                        if (theContext != null)
                            Source_IO_Agent.GoDark(theContext);
                    }
                }
            }
            catch (Exception ex)
            {
                if (calContextArray != null)
                {
                    IOConductor.CancelIO(calContextArray);
                    if (IOConductor.AllowSetBlack(calContextArray))
                    {
                        foreach (CalContext theContext in calContextArray)
                        {
                            if (theContext != null)
                                Source_IO_Agent.GoDark(theContext);
                        }
                    }
                }
                // The match is on message text, so code 215 is chosen only when the thrower used
                // the same localized READ_FAILURE string.
                if (ex.Message == Localizer.LOC("READ_FAILURE"))
                    DllMessages.ReportErrorAsync(null, 215);
                else
                    DllMessages.ReportErrorAsync(null, 300);
                AppLogger.WriteExceptionMessage(ex);
            }
            finally
            {
                stopwatch.Stop();
                string commandLabel = "";
                if (ioCommandAction != null)
                    commandLabel = ioCommandAction.CommandType.ToString() + " - ";
                string messageBody = commandLabel + "Ran " + ((float)stopwatch.ElapsedMilliseconds / 1000f).ToString("0.00");
                AppLogger.LogMessage(LoggingCategory.Benchmark, messageBody);
            }
        }

        /// <summary>
        /// Builds a gray pattern with red, green and blue all at the level for 10 percent, taken
        /// from the first context's 8-bit and video-level options.
        /// </summary>
        private static PatternSourceSpecialtyRGBCommand Get10PercentPattern(
          CalContext[] theContexts)
        {
            int bitFromPercent = Utility.GetBitFromPercent(10.0, theContexts[0].Options.Is8Bit, theContexts[0].Options.IsVideoLevels);
            return new PatternSourceSpecialtyRGBCommand(new RGB_SourcePattern()
            {
                RedLevel = bitFromPercent,
                GreenLevel = bitFromPercent,
                BlueLevel = bitFromPercent,
                Is8Bit = theContexts[0].Options.Is8Bit,
                CommandWindowSize = 100
            }, PatternShowTypes.DisplayExceptLocal);
        }

        /// <summary>
        /// True only for a non-empty array whose first context's source is automated and not IR, or
        /// is simulated, and whose device setup does not respect fullscreen. Only the first context
        /// is checked, which relies on CheckAndPrepContexts having required one shared source.
        /// </summary>
        private static bool AllowSetBlack(CalContext[] theContexts) => theContexts != null && theContexts.Length != 0 && (theContexts[0].Source.IsAutomated && !theContexts[0].Source.IsIR || theContexts[0].Source.IsSimulated) && !theContexts[0].Source.DeviceInfo.Setup.RespectsFullscreen;

        /// <summary>
        /// Picks the CalDataSet in allData that matches the command's RunType. For grayscale and
        /// gamut it also moves the set to the command's level or colour when the command implements
        /// the matching interface; run types not listed throw ArgumentOutOfRangeException.
        /// </summary>
        public static CalDataSet GetInitializedData(
          DisplayCommand currentCommand,
          CalData allData)
        {
            CalDataSet calDataSet = null;
            switch (currentCommand.RunType)
            {
                case RunType.GrayScale:
                    calDataSet = allData.GrayScaleData;
                    if (currentCommand is IDisplayLevelCommand displayLevelCommand)
                    {
                        calDataSet.SetPosition(displayLevelCommand.Level);
                        break;
                    }
                    break;
                case RunType.Gamut:
                    calDataSet = allData.GamutData;
                    if (currentCommand is IGamutSingleCommand gamutSingleCommand)
                    {
                        // The colour enum value is used directly as the position.
                        calDataSet.SetPosition((int)gamutSingleCommand.CommandColor);
                        break;
                    }
                    break;
                case RunType.Cube:
                    calDataSet = allData.CubeData;
                    break;
                case RunType.GamutSaturationRamps:
                    calDataSet = allData.GamutSaturationData;
                    break;
                case RunType.Uniformity:
                    calDataSet = allData.UniformityData;
                    break;
                case RunType.ColorChecker:
                    calDataSet = allData.ColorCheckerData;
                    break;
                case RunType.CGT:
                    calDataSet = allData.CGTData;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("currentCommand.RunType", currentCommand.RunType.ToString() + " not supported");
            }
            return calDataSet;
        }

        /// <summary>
        /// A single context is flagged and accepted at once, and an empty array throws. For
        /// several, each is flagged and then compared with the first by Source and Display with !=
        /// and by Options with Equals. The first mismatch returns false and leaves later contexts
        /// unflagged, e.g. with three contexts where the second differs, contexts 0 and 1 are in IO
        /// and 2 is untouched.
        /// </summary>
        private static bool CheckAndPrepContexts(CalContext[] myContexts)
        {
            CalContext firstContext = null;
            if (myContexts.Length == 1)
            {
                myContexts[0].IOCancled = false;
                myContexts[0].SetInIO(true);
                myContexts[0].Source.ForcePattern = true;
                return true;
            }
            if (myContexts.Length == 0)
                throw new ArgumentNullException("Context Array is not populated");
            firstContext = myContexts[0];
            myContexts[0].IOCancled = false;
            myContexts[0].SetInIO(true);
            myContexts[0].Source.ForcePattern = true;
            for (int index = 1; index < myContexts.Length; ++index)
            {
                myContexts[index].IOCancled = false;
                myContexts[index].SetInIO(true);
                myContexts[index].Source.ForcePattern = true;
                if (firstContext.Source != myContexts[index].Source || firstContext.Display != myContexts[index].Display || !firstContext.Options.Equals(myContexts[index].Options))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Order is completion callback, then wait-handle signal, then clearing the in-IO flag on
        /// each context; hardware commands stop after the signal.
        /// </summary>
        private static void FinishIOContexts(ICalCommand currentCommand)
        {
            currentCommand.OnCommandComplete();
            currentCommand.WaitHandle.Set();
            if (currentCommand.CalCommandType != CalCommandTypes.IOContextCommand)
                return;
            CalContext[] calContextArray = (currentCommand as ContextIOCommand).Contexts;
            for (int index = 0; index < calContextArray.Length; ++index)
                calContextArray[index].SetInIO(false);
        }

        /// <summary>
        /// Marks every context cancelled, so ContextIOCancled then returns true for the same array.
        /// </summary>
        public static void CancelIO(CalContext[] myContexts)
        {
            foreach (CalContext theContext in myContexts)
                theContext.IOCancled = true;
        }

        /// <summary>
        /// True when any context is flagged cancelled; an empty array gives false.
        /// </summary>
        public static bool ContextIOCancled(CalContext[] myContexts)
        {
            for (int index = 0; index < myContexts.Length; ++index)
            {
                if (myContexts[index].IOCancled)
                    return true;
            }
            return false;
        }
    }
}
