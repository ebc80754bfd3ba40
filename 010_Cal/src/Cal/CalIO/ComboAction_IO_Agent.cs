/*
 * Runs a combined action chosen by its ComboActionType; only pattern delay optimization is
 * handled, on exactly one context with a non-simulated meter, inside a blocking-IO session that is
 * closed even on failure.
 */
using System;

namespace Cal.CalIO
{
    internal static class ComboAction_IO_Agent
    {
        #region Internal Methods
        public static void DoComboAction(IComboAction theCommand, CalContext[] theContexts, ref bool setToBlack)
        {
            switch (theCommand.ComboActionType)
            {
            case ComboActionTypes.PatternDelayOptimization:
                if (theContexts.Length != 1)
                {
                    throw new ArgumentOutOfRangeException("theContexts", "Pattern Delay can only operate on 1 context.");
                }
                // Simulated meters are rejected with ArgumentException; an empty or multi-element
                // context array has already been rejected above.
                if (!theContexts[0].Meter.IsSimulated)
                {
                    IOManager.Instance.StartBlockingIO(theContexts[0],
                    new BlockingIOEventArg(theContexts[0].Source.Name));
                    // The finally ends the blocking session even if the cast or the optimization
                    // throws, and setToBlack is set only after optimization returns normally.
                    try
                    {
                    ((OptimziePatternDelayCommand) theCommand).OptimizePatternDelay(theContexts[0]);
                    setToBlack = true;
                    }
                    finally
                    {
                    IOManager.Instance.EndBlockingIO(theContexts[0],
                    new BlockingIOEventArg(""));
                    }
                    break;
                }
                else
                {
                    throw new ArgumentException("Cannot optimize pattern delay with simulated meter.", "theContexts[0].Meter.IsSimulated");
                }
            }
        }
        #endregion


    }
}
