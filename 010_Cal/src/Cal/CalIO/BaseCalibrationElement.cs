using System.Linq;
using CalAppPlatform;

namespace Cal.CalIO
{
    /// <summary>
    /// The stages of a point's adjustment: each channel searched on its own, then all channels
    /// held at their best values together, then those values set and read once more.
    /// </summary>
    public enum BalanceStage
    {
        ChannelIndepenent,
        ChannelInterlocked,
        FinalSet,
        FinalGet
    }

    /// <summary>
    /// The adjust-and-measure loop of one calibrated point. Each measured state is checked against
    /// the error threshold; a point that is not yet within it goes on until its channels report
    /// that nothing more can be done (then it tries the channels' best values together) or the
    /// loop limit is reached. Every loop is written to the point's log.
    /// </summary>
    public abstract class BaseCalibrationElement : IComposableCalibrationSingleCommand
    {
        public const int DefaultSafteyValve = 25;

        bool completed;
        bool completedSuccessfully;
        bool interlockedDisabled;
        bool interlockedAsSplit;
        double lastAdjustmentDe = double.NaN;

        /// <summary>
        /// When set, a state without a valid reading of the point is not counted as a loop.
        /// </summary>
        protected bool validateReading = true;

        protected BaseCalibrationElement(MeasureDataPoint dataPoint, IOptionsForIO options, double deltaE_Threshold, DeltaEFormulas deltaE_Formula, AutoCalLog log)
            : this(dataPoint, options, deltaE_Threshold, deltaE_Formula, log, DefaultSafteyValve)
        {
        }

        protected BaseCalibrationElement(MeasureDataPoint dataPoint, IOptionsForIO options, double deltaE_Threshold, DeltaEFormulas deltaE_Formula, AutoCalLog log, int safteyValve)
        {
            DataPoint = dataPoint;
            Options = options;
            DeltaE_Threshold = deltaE_Threshold;
            DeltaE_Formula = deltaE_Formula;
            SafteyValve = safteyValve;
            PointLog = new AutoCalLog_Point(GetType(), dataPoint, deltaE_Formula, deltaE_Threshold);
            log?.CalibrationPoints.Add(PointLog);
        }

        public MeasureDataPoint DataPoint { get; private set; }
        public IOptionsForIO Options { get; private set; }
        public double DeltaE_Threshold { get; protected set; }
        public DeltaEFormulas DeltaE_Formula { get; protected set; }
        public AutoCalLog_Point PointLog { get; private set; }
        public int SafteyValve { get; protected set; }
        public int LoopCount { get; private set; }
        public BalanceStage CurrentStage { get; private set; }
        public string StatusMessage { get; protected set; } = string.Empty;

        public ulong ColorspaceIndex { get { return DataPoint.ColorspaceIndex; } }
        public virtual bool IsInitialized { get { return true; } }
        public bool Completed { get { return completed; } }
        public bool CompletedSuccessfully { get { return completedSuccessfully; } }

        public virtual int[] CurrentReadPositions()
        {
            return new[] { DataPoint.PatternIndex };
        }

        /// <summary>
        /// Takes in the display's state after a read of the point and decides whether the point is
        /// done.
        /// </summary>
        public void SetMeasuredState(CalDisplay display)
        {
            if (completed || (validateReading && !DataPoint.IsSet))
            {
                return;
            }
            LoopCount++;
            DoSetMeasuredState(display);

            double adjustmentTargetDe, absoluteTargetDe;
            bool hit = GetErrorThreshold(out adjustmentTargetDe, out absoluteTargetDe);
            PointLog.SetNewLoop(LoopCount, adjustmentTargetDe, absoluteTargetDe);
            if (adjustmentTargetDe > 2.0 * lastAdjustmentDe)
            {
                UpdateChannelsOnLargeMiss();
            }
            lastAdjustmentDe = adjustmentTargetDe;

            if (CurrentStage == BalanceStage.FinalSet)
            {
                CurrentStage = BalanceStage.FinalGet;
                Complete(hit, hit ? AutoCalPoint_Completion_Reasons.Successful : AutoCalPoint_Completion_Reasons.NoChange);
                return;
            }
            if (hit)
            {
                Complete(true, AutoCalPoint_Completion_Reasons.Successful);
                return;
            }

            bool successfully;
            if (DoCheckLocalHitConditions(out successfully))
            {
                if (!successfully && !interlockedDisabled && CurrentStage == BalanceStage.ChannelIndepenent)
                {
                    if (interlockedAsSplit)
                    {
                        // Controls finer than their step search on by halving instead.
                        interlockedAsSplit = false;
                        foreach (var channel in PointLog.CommandChannels)
                        {
                            channel.SetSplitMode();
                        }
                        return;
                    }
                    CurrentStage = BalanceStage.ChannelInterlocked;
                    return;
                }
                if (!successfully && !interlockedDisabled && CurrentStage == BalanceStage.ChannelInterlocked)
                {
                    CurrentStage = BalanceStage.FinalSet;
                    return;
                }
                Complete(successfully, successfully ? AutoCalPoint_Completion_Reasons.Successful : AutoCalPoint_Completion_Reasons.NoChange);
                return;
            }
            if (LoopCount >= SafteyValve)
            {
                Complete(false, AutoCalPoint_Completion_Reasons.LoopLimit);
            }
        }

        void Complete(bool successfully, AutoCalPoint_Completion_Reasons reason)
        {
            completed = true;
            completedSuccessfully = successfully;
            PointLog.SetFinalVals();
            PointLog.CompletionType = reason;
            PointLog.CompletedSuccessfully = successfully;
            WriteCompletedLogMessage(LoopCount, reason.ToString());
        }

        /// <summary>
        /// Starts the point over, e.g. for another pass.
        /// </summary>
        protected virtual void ClearCompletedState()
        {
            completed = false;
            completedSuccessfully = false;
            LoopCount = 0;
            lastAdjustmentDe = double.NaN;
            CurrentStage = BalanceStage.ChannelIndepenent;
            PointLog.CompletionType = AutoCalPoint_Completion_Reasons.StillActive;
        }

        /// <summary>
        /// Measured states taken for this point.
        /// </summary>
        public int SetMeasuredCount { get { return LoopCount; } }

        public void UpdateDeltaE_Threshold(double val)
        {
            DeltaE_Threshold = val;
        }

        /// <summary>
        /// With multi-pass allowed a finished point is opened again for the next pass.
        /// </summary>
        public void SetMultiPass(bool allow)
        {
            if (allow && completed)
            {
                ClearCompletedState();
            }
        }

        public void ResetMeasurementHistory()
        {
            ResetMeasurementHistory(true);
        }

        /// <summary>
        /// Forgets the channels' steps (and, when asked, the loop count).
        /// </summary>
        protected void ResetMeasurementHistory(bool resetLoopCount)
        {
            foreach (var channel in PointLog.CommandChannels)
            {
                channel.ClearAllSteps();
            }
            if (resetLoopCount)
            {
                LoopCount = 0;
            }
        }

        /// <summary>
        /// For controls whose native step is finer than their step size: when the channels stall,
        /// they first search on by halving before being held together.
        /// </summary>
        protected void SetInterlockedToSplit()
        {
            interlockedAsSplit = true;
        }

        /// <summary>
        /// Channels that can no longer help end the interlocked stages: the point completes at the
        /// next local hit.
        /// </summary>
        protected void DisableInterlocked()
        {
            interlockedDisabled = true;
        }

        #region checks the derived commands refine
        protected virtual void DoSetMeasuredState(CalDisplay display)
        {
        }

        /// <summary>
        /// Called when a step made the error more than twice as large as before.
        /// </summary>
        protected virtual void UpdateChannelsOnLargeMiss()
        {
        }

        /// <summary>
        /// True when the channels can do no more (successfully: all reached their targets).
        /// </summary>
        protected virtual bool DoCheckLocalHitConditions(out bool successfully)
        {
            successfully = false;
            return false;
        }

        /// <summary>
        /// True when the measured colour is within the threshold of its target.
        /// </summary>
        protected virtual bool GetErrorThreshold(out double adjustmentTargetDe, out double absoluteTargetDe)
        {
            bool hit = ErrorControl.Evaluate(GetMeasuredXYZ(), GetTargetXYZ(), Options.GamutCoordinates.White, DeltaE_Threshold, DeltaE_Formula, GetMaxY(), out adjustmentTargetDe);
            absoluteTargetDe = adjustmentTargetDe;
            return hit;
        }

        protected virtual IXnYnZn GetMeasuredXYZ()
        {
            return DataPoint.XnYnZn;
        }

        protected virtual IXnYnZn GetTargetXYZ()
        {
            return DataPoint.Target_XnYnZn;
        }

        protected double GetMaxY()
        {
            return DataPoint.GetMaxY();
        }

        protected virtual void WriteCompletedLogMessage(int loopNum, string completedReason)
        {
            AppLogger.LogMessage(LoggingCategory.DisplayIO, string.Format("{0} at {1} completed - {2}, Successful: {3}, Loops: {4}",
                GetType().Name, DataPoint.Label, completedReason, completedSuccessfully, loopNum));
        }
        #endregion

        #region channel values for the later stages
        /// <summary>
        /// The channel's value closest to its target so far (its minimum before any step).
        /// </summary>
        protected double GetInterlockedVal(ChannelControls channel)
        {
            var best = channel.Steps.OrderBy(step => System.Math.Abs(step.DistanceFromTarget)).FirstOrDefault();
            return best is null ? channel.Min : best.DisplayValue;
        }

        protected double GetFinalInterlockedVal(ChannelControls channel)
        {
            return GetInterlockedVal(channel);
        }

        protected void WriteDebugChannelLogMessage(string message, AutoCalLog_Point_LoopData_ChannelInfo channelLog)
        {
            if (channelLog != null)
            {
                channelLog.AddMessage(message);
            }
            else
            {
                PointLog.WriteMessageLine(message);
            }
        }
        #endregion
    }
}
