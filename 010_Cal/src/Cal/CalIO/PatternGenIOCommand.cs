/*
 * Pattern-generator commands that move the data-set cursor and then show the current pattern on a
 * CalPatternSource. The subclasses differ only in how the cursor moves: PatternSourceDirectCommand
 * jumps to an absolute position and optionally to a run, and PatternSourceRelativeCommand steps
 * first, previous, next or last. Both take the pattern from the first data set and stamp it with
 * the Y range from GetMinMax. The shared waitHandle is either handed to ShowPattern or set
 * directly when there is nothing to show or an exception occurs, so a waiting caller is not left
 * blocked.
 */
using CalAppPlatform;

using System.Threading;
namespace Cal.CalIO
{
    public abstract class PatternSourceCommand : IIOCommandAction
    {

        protected RunType eRunType;
        protected PatternShowTypes myShowPattern;
        /// <summary>
        /// Implementations must make sure the waitHandle is eventually set, either by passing it on
        /// to ShowPattern or by setting it themselves.
        /// </summary>
        internal abstract void ExecuteSourceCommand(CalPatternSource source, PatternAdaptive3D_Spline patternLUT, CalData[]  data, IOptions options, IUserInteraction prompt, AutoResetEvent waitHandle);
        public PatternSourceCommand(RunType runType, PatternShowTypes showType)
        {
            eRunType = runType;
            myShowPattern = showType;
        }
        public IOCommandTypes CommandType { get { return IOCommandTypes.PatternGenIO; } }
        public PatternShowTypes ShowPattern { get { return myShowPattern; } }

        public RunType RunType { get { return eRunType; } }

        /// <summary>
        /// Falls back to 0..100 when there are no data sets for the run type. Otherwise it uses the
        /// first set's colour-space Y limits.
        /// </summary>
        protected void GetMinMax(CalData[] data, out double minY, out double maxY)
        {
            minY = 0;
            maxY = 100;
            CalDataSet[] dataSets = CalData.GetDataSets(data, eRunType);
            if (dataSets != null)
            {
                minY = dataSets[0].ColorSpace.MinY;
                maxY = dataSets[0].ColorSpace.MaxY;
            }
        }
    }

    public class PatternSourceDirectCommand : PatternSourceCommand
    {
        public PatternSourceDirectCommand(RunType runType, int curPos, PatternShowTypes showPattern) : base(runType, showPattern)
        {
            CurPos = curPos;
            // -1 means no run change; ExecuteSourceCommand then skips GotoRun.
            RunPos = -1;
        }
        public PatternSourceDirectCommand(RunType runType, int curPos, int runVal, PatternShowTypes showPattern) : base(runType, showPattern)
        {
            CurPos = curPos;
            RunPos = runVal;
        }
        public string PatternCommand { get { return ""; } }

        public int CurPos { get; private set; }
        public int RunPos { get; private set; }

        /// <summary>
        /// Sets every data set to CurPos and, for multi-run sets, to RunPos. It then shows the
        /// first set's current pattern.
        /// </summary>
        internal override void ExecuteSourceCommand(CalPatternSource source, PatternAdaptive3D_Spline patternLUT, CalData[] data, IOptions options, IUserInteraction prompt, AutoResetEvent waitHandle)
        {
            try
            {
                CalDataSet[] dataSets = CalData.GetDataSets(data, eRunType);
                if (dataSets != null)
                {
                    CalDataSet.SetPosition(CurPos, dataSets);
                    // The check looks only at the first set's type, then casts every set, so all
                    // sets are assumed to be multi-run.
                    if (dataSets[0] is IMultiRunDataSet && RunPos != -1)
                    {
                        foreach (CalDataSet set in dataSets)
                        {
                            ((IMultiRunDataSet)set).GotoRun(RunPos);
                        }
                    }
                    double minY;
                    double maxY;
                    GetMinMax(data, out minY, out maxY);
                    ISourcePattern pattern = dataSets[0].GetCurrentPattern();
                    pattern.MinY = minY;
                    pattern.MaxY = maxY;
                    source.ShowPattern(pattern, patternLUT, options, prompt, myShowPattern, waitHandle,"");
                }
                else
                {
                    // No data sets for this run type: nothing is shown, but the waiter is
                    // released.
                    waitHandle.Set();
                }
            }
            catch
            {
                // Any failure also releases the waiter, and the exception is not rethrown.
                waitHandle.Set();
            }
        }
    }

    public class PatternSourceRelativeCommand : PatternSourceCommand
    {
        PatternCursorMoveType cursorChange;
        public PatternSourceRelativeCommand(RunType runType, PatternCursorMoveType curPosChange, PatternShowTypes showPattern)
            : base(runType, showPattern)
        {
            cursorChange = curPosChange;
        }

        public PatternCursorMoveType CursorChange { get { return cursorChange; } }

        /// <summary>
        /// Same flow as the direct command, except that the cursor is stepped relative to its
        /// current place.
        /// </summary>
        internal override void ExecuteSourceCommand(CalPatternSource source, PatternAdaptive3D_Spline patternLUT, CalData[] data, IOptions options, IUserInteraction prompt, AutoResetEvent waitHandle)
        {
            try
            {
                CalDataSet[] dataSets = CalData.GetDataSets(data, eRunType);
                if (dataSets != null)
                {
                    // Any move type not listed here leaves the cursor where it is and shows the
                    // current pattern again.
                    switch (CursorChange)
                    {
                        case PatternCursorMoveType.First:
                            CalDataSet.GoToFirstPattern(dataSets);
                            break;
                        case PatternCursorMoveType.Prev:
                            CalDataSet.PrevPattern(dataSets);
                            break;
                        case PatternCursorMoveType.Next:
                            CalDataSet.NextPattern(dataSets);
                            break;
                        case PatternCursorMoveType.Last:
                            CalDataSet.GoToLastPattern(dataSets);
                            break;
                    }
                    ISourcePattern pattern = dataSets[0].GetCurrentPattern();
                    double minY;
                    double maxY;
                    GetMinMax(data, out minY, out maxY);
                    pattern.MinY = minY;
                    pattern.MaxY = maxY;
                    source.ShowPattern(pattern, patternLUT, options, prompt, myShowPattern, waitHandle,"");
                }
                else
                {
                    waitHandle.Set();
                }
            }
            catch
            {
                waitHandle.Set();
            }
        }
    }

}
