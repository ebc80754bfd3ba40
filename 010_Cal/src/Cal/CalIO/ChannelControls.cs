/*
 * Tracks one calibration channel's recorded measurement steps and its adjustment mode, and defines
 * the step type it records. Callers add readings through AddStep or clear them through
 * ClearAllSteps. Both change the private list behind the read-only Steps view, whose change event
 * reruns the threshold check on the newest step. That check moves the channel into or out of the
 * inside-threshold mode through the InsideThreshold setter and writes progress to the application
 * log and any attached loop log. Every mode setter except SetHardwareSupport returns false without
 * acting once the channel is marked as having no hardware, and several flags classify each mode
 * for callers.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Collections.ObjectModel;
using CalAppPlatform;


namespace Cal.CalIO
{
    public abstract class ChannelControls
    {
        /// <summary>
        /// Backing field for CurrentMode; it holds the enum's default value until one of the Set
        /// methods assigns a mode.
        /// </summary>
        private ChannelChangeMethod _Mode;
        private bool? _ErrForLargerThanTarget;
        /// <summary>
        /// Steps wraps InternalSteps, so outside code sees additions as they happen but can change
        /// the list only through AddStep and ClearAllSteps.
        /// </summary>
        private readonly ReadOnlyObservableCollection<ScaleStep> _Steps;
        private readonly ObservableCollection<ScaleStep> InternalSteps = new ObservableCollection<ScaleStep>();
        /// <summary>
        /// A fraction of the target, not a percent: the threshold log multiplies the distance by
        /// 100 only for display. A step counts as inside when its relative distance is below this
        /// value, or its absolute distance when the target is near zero.
        /// </summary>
        public readonly double TerminateThresholdPercentage;
        
        public readonly Cal.CalIO.IAutomatiableControlDescription Channel_LUT_Info;

        /// <summary>
        /// Assigned only by SetIsBitClose, which also sets finalIsLow; the two steps bracket the
        /// target from above and below and feed BitCloseLowHighDistance.
        /// </summary>
        private ScaleStep initialHighStep;
        private ScaleStep initialLowStep;
        private bool finalIsLow;

        public string Name { get; protected set; }

        public ReadOnlyObservableCollection<ScaleStep> Steps
        {
            get { return _Steps; }
        }

        public double TargetPercent { get; private set; }

        public double Min
        {
            get { return Channel_LUT_Info.Min;}
        }

        public double Max
        {
            get { return Channel_LUT_Info.Max; }
        } 

        /// <summary>
        /// Defaults to 1.2 in the constructor and can be changed only by derived classes.
        /// </summary>
        public double ReactivatePercent { get; protected set; }

        public double CorrectionFactor = 1.0;
        
        private bool _UsedSuperStep = true;

        public ChannelControls(string newName, double targetPercent, Cal.CalIO.IAutomatiableControlDescription channelInfo)
        {
            _Steps = new ReadOnlyObservableCollection<ScaleStep>(InternalSteps);    
            ReactivatePercent = 1.2;
            Name = newName;
            TargetPercent = targetPercent;
            ((INotifyCollectionChanged)Steps).CollectionChanged += Steps_CollectionChanged;
            this.Channel_LUT_Info = channelInfo;
            // The default threshold comes from ObservedDisplayStepResponse.GetThreshold, given the
            // target percent and whether the channel's step size is larger than 0.2.
            TerminateThresholdPercentage = ObservedDisplayStepResponse.GetThreshold(targetPercent, (channelInfo.StepSize > 0.2));
        }

        /// <summary>
        /// Runs the three-argument constructor first, then replaces its computed threshold with the
        /// given one; the readonly field can still be assigned because this is construction.
        /// </summary>
        public ChannelControls(string newName, double targetPercent, Cal.CalIO.IAutomatiableControlDescription channelInfo, double threshold)
            : this(newName, targetPercent, channelInfo)
        {
            TerminateThresholdPercentage = threshold;
        }

    
        /// <summary>
        /// Only TargetPercent changes; TerminateThresholdPercentage keeps the value set during
        /// construction.
        /// </summary>
        public void SetMinMaxTarget(double targetPercent)
        {
            TargetPercent = targetPercent;
        }


        /// <summary>
        /// Leaves the inside-threshold mode (back to StepMode) first, then re-enters it only if the
        /// newest step is within threshold and the mode allows it, so the state follows the latest
        /// step. A clear leaves the list empty, so it just leaves that mode.
        /// </summary>
        void Steps_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            InsideThreshold = false;
            if (Steps.Count > 0)
            {
                var lastStep = Steps.Last();
                // A target within 1e-6 of zero would make the relative distance divide by almost
                // nothing, so that case uses the absolute test below instead. Example with the
                // base calculation: measured 102 against target 100 gives 2 / 100 = 0.02, inside a
                // threshold of 0.03 and logged as 2 percent.
                if (Math.Abs(lastStep.TargetValue) > 1e-6)
                {
                    double distancePercent = CalculatePercentDistance(lastStep);
                    if (distancePercent < TerminateThresholdPercentage)
                    {
                        if (CurrentMode != ChannelChangeMethod.InsideThreshold)
                        {
                            string message = string.Format("{0} Channel hit measurement threshold. {1} is {2} percent from {3}.  Threshold at {4}",
                                this.Name, lastStep.MeasuredValue.ToString("0.####"), (distancePercent * 100).ToString("0.####"), lastStep.TargetValue.ToString("0.####"),
                                this.TerminateThresholdPercentage.ToString("0.###"));
                            WriteMessage(message);
                            WriteMessage(string.Format("{0} Channel final value {1}", this.Name, lastStep.DisplayValue));
                        }
                        InsideThreshold = true;
                    }
                }

                else if (Math.Abs(lastStep.DistanceFromTarget) < TerminateThresholdPercentage)
                {
                    if(CurrentMode != ChannelChangeMethod.InsideThreshold)
                        WriteMessage(string.Format("{0} Channel hit measurement threshold {1} from target of 0.  Threshold at {2}",this.Name, lastStep.DistanceFromTarget.ToString("0.####"),  this.TerminateThresholdPercentage.ToString("0.###")));
                    InsideThreshold = true;
                }
                // Checked after the threshold update, so once a step lands inside threshold the
                // channel is no longer Active and this per-step line is skipped.
                if(this.Active)
                    WriteMessage(string.Format("{0} Channel Measure {1}, Target {2}, Value {3}", this.Name, lastStep.MeasuredValue.ToString("0.###"), lastStep.TargetValue.ToString("0.###"), lastStep.DisplayValue.ToString("0.##")));
            }

        }

        /// <summary>
        /// NaN when no step exists. Otherwise it is the newest step's relative distance, with no
        /// near-zero-target check, so in the base calculation a zero target gives infinity, or NaN
        /// when the measurement is also zero.
        /// </summary>
        public double PercentDistanceToTarget
        {
            get
            {
                if (Steps.Count > 0)
                    return CalculatePercentDistance(Steps.Last());
                return double.NaN;
            }
        }

        /// <summary>
        /// Starts true and the setter can only raise it to true, so assigning false has no effect.
        /// </summary>
        public bool UsedSuperStep
        {
            get { return _UsedSuperStep; }
            set
            {
                if (!_UsedSuperStep && value)
                    _UsedSuperStep = true;
            }
        }


        /// <summary>
        /// Positive relative distance of a step from its target. Derived classes can override it,
        /// and both the change handler and PercentDistanceToTarget then use the override.
        /// </summary>
        protected virtual double CalculatePercentDistance(ScaleStep lastStep)
        {
            return Math.Abs(lastStep.DistanceFromTarget / lastStep.TargetValue);
        }
        
        /// <summary>
        /// While this is null, WriteMessage writes only to the application log.
        /// </summary>
        public AutoCalLog_Point_LoopData_ChannelInfo CurrentLoopChannelLogData { get; set; }
        
        /// <summary>
        /// Each message goes to the application log under the Cal category and, when a loop record
        /// is attached, into that record too.
        /// </summary>
        private void WriteMessage(string message)
        {
            CalAppPlatform.AppLogger.LogMessage(CalAppPlatform.LoggingCategory.Cal, message);
            if (CurrentLoopChannelLogData != null)
                CurrentLoopChannelLogData.AddMessage(message);
        }

        /// <summary>
        /// Reading is a mode test. Writing true asks SetInsideThreshold to enter the mode. Writing
        /// false changes the mode to StepMode only when the channel is currently inside threshold,
        /// leaving every other mode untouched.
        /// </summary>
        protected bool InsideThreshold
        {
            get { return CurrentMode == ChannelChangeMethod.InsideThreshold; }
            private set
            {
                if (value)
                    SetInsideThreshold();
                else if (InsideThreshold)
                    SetStepMode();
            }
        }

        /// <summary>
        /// Active is true only for Predicted, SplitValue and StepMode. Any enum value not listed in
        /// these mode switches throws ArgumentOutOfRangeException.
        /// </summary>
        public bool Active
        {
            get
            {
                switch (CurrentMode)
                {
                    case ChannelChangeMethod.Predicted:
                    case ChannelChangeMethod.SplitValue:
                    case ChannelChangeMethod.StepMode:
                        return true;
                    case ChannelChangeMethod.MaxedOut:
                    case ChannelChangeMethod.BottomedOut:
                    case ChannelChangeMethod.IsBitClose:
                    case ChannelChangeMethod.InsideThreshold:
                    case ChannelChangeMethod.NoHardware:
                    case ChannelChangeMethod.Frozen:
                        return false;
                    default:
                        throw new ArgumentOutOfRangeException("Mode", "Case stament omits entry for " + CurrentMode.ToString());
                }

            }
        }

        /// <summary>
        /// True for IsBitClose, InsideThreshold, NoHardware and Frozen, exactly the modes for which
        /// IsAvailableForInterlocked is false.
        /// </summary>
        public bool Successful
        {
            get
            {
                switch (CurrentMode)
                {
                    case ChannelChangeMethod.Predicted:
                    case ChannelChangeMethod.SplitValue:
                    case ChannelChangeMethod.StepMode:
                    case ChannelChangeMethod.MaxedOut:
                    case ChannelChangeMethod.BottomedOut:
                        return false;
                    case ChannelChangeMethod.IsBitClose:
                    case ChannelChangeMethod.InsideThreshold:
                    case ChannelChangeMethod.NoHardware:
                    case ChannelChangeMethod.Frozen:
                        return true;
                    default:
                        throw new ArgumentOutOfRangeException("Mode", "Case stament omits entry for " + CurrentMode.ToString());
                }

            }
        }

        public ChannelChangeMethod CurrentMode
        {
            get { return _Mode; }
            private set
            {
                _Mode = value;
            }
        }

        /// <summary>
        /// Gates SetInsideThreshold: only Predicted, SplitValue, StepMode, MaxedOut and BottomedOut
        /// can move into InsideThreshold.
        /// </summary>
        public bool IsAvailableForInterlocked
        {
            get
            {
                switch (CurrentMode)
                {
                    case ChannelChangeMethod.Predicted:
                    case ChannelChangeMethod.SplitValue:
                    case ChannelChangeMethod.StepMode:
                    case ChannelChangeMethod.MaxedOut:
                    case ChannelChangeMethod.BottomedOut:
                        return true;
                    case ChannelChangeMethod.IsBitClose:
                    case ChannelChangeMethod.InsideThreshold:
                    case ChannelChangeMethod.NoHardware:
                    case ChannelChangeMethod.Frozen:
                        return false;
                    default:
                        throw new ArgumentOutOfRangeException("Mode", "Case stament omits entry for " + CurrentMode.ToString());
                }

            }
        }

        /// <summary>
        /// False only for NoHardware and Frozen. It gates SetStepMode, SetMaxedOut and
        /// SetBottomedOut, so a frozen channel must first be moved by SetThawed, SetPredicted,
        /// SetSplitMode or SetIsBitClose.
        /// </summary>
        public bool IsAdjustable
        {
            get
            {
                switch (CurrentMode)
                {
                    case ChannelChangeMethod.Predicted:
                    case ChannelChangeMethod.SplitValue:
                    case ChannelChangeMethod.StepMode:
                    case ChannelChangeMethod.MaxedOut:
                    case ChannelChangeMethod.BottomedOut:
                    case ChannelChangeMethod.IsBitClose:
                    case ChannelChangeMethod.InsideThreshold:
                        return true;
                    case ChannelChangeMethod.NoHardware:
                    case ChannelChangeMethod.Frozen:
                        return false;
                    default:
                        throw new ArgumentOutOfRangeException("Mode", "Case stament omits entry for " + CurrentMode.ToString());
                }

            }
        }

        public bool? ErrForLargerThanTarget
        {
            get { return _ErrForLargerThanTarget; }
            set { _ErrForLargerThanTarget = value; }
        }

        /// <summary>
        /// False when no step exists; otherwise compares the newest step's display value with the
        /// range limit through AlmostEqual rather than exact equality.
        /// </summary>
        public bool IsChannelMin
        {
            get { return Steps.Count > 0 && Steps.Last().DisplayValue.AlmostEqual(Min) ? true : false; }
        }

        public bool IsChannelMax
        {
            get { return Steps.Count > 0 && Steps.Last().DisplayValue.AlmostEqual(Max) ? true : false; }
        }

        /// <summary>
        /// SetIsBitClose keeps the high distance at or above zero and the low one at or below, so
        /// the gap is never negative. Example: high measuring 101 and low 99.5 against target 100
        /// give 1 - (-0.5) = 1.5. It is 0 until SetIsBitClose has run.
        /// </summary>
        public double BitCloseLowHighDistance
        {
            get 
            {
                if (initialLowStep != null && initialHighStep != null)
                    return initialHighStep.DistanceFromTarget - initialLowStep.DistanceFromTarget;
                return 0.0;
            }
        }

        /// <summary>
        /// False only in NoHardware mode, which every setter except SetHardwareSupport refuses to
        /// leave.
        /// </summary>
        public bool IsHardwareSupported { get { return CurrentMode != ChannelChangeMethod.NoHardware; } }

        /// <summary>
        /// Modes without a label here fall back to the enum name. When steps exist, the newest
        /// step's target, measured and display values are appended.
        /// </summary>
        public string CurrentStatusMessage()
        {
            string messageSub = "";
            switch (CurrentMode)
            {
                case ChannelChangeMethod.MaxedOut:
                    messageSub = "CurrentMode: Maxed out";
                    break;
                case ChannelChangeMethod.BottomedOut:
                    messageSub = "CurrentMode: Bottomed out";
                    break;
                case ChannelChangeMethod.IsBitClose:
                    messageSub = "CurrentMode: Bit Close";
                    break;
                case ChannelChangeMethod.InsideThreshold:
                    messageSub = "CurrentMode: Inside Threshold";
                    break;
                case ChannelChangeMethod.NoHardware:
                    messageSub = "CurrentMode: Not Hardware Supported";
                    break;
                case ChannelChangeMethod.Frozen:
                    messageSub = "CurrentMode: Frozen Channel";
                    break;
                default:
                    messageSub = "CurrentMode: " + CurrentMode.ToString();
                    break;
            }
            if (Steps.Count > 0)
            {
                var lastStep = Steps.Last();
                return string.Format("{0} {1}, Target: {2}, Measured {3}, Value{4}", this.Name, messageSub, lastStep.TargetValue.ToString("0.####"), lastStep.MeasuredValue.ToString("0.####"), lastStep.DisplayValue.ToString("0.##"));
            }
            return string.Format("{0} {1}", this.Name, messageSub);
        }

        /// <summary>
        /// Unlike the other setters it overwrites any mode, including Frozen and InsideThreshold,
        /// and it always returns true; it is the only way out of NoHardware.
        /// </summary>
        public bool SetHardwareSupport(bool Exists)
        {
            if (Exists)
                CurrentMode = ChannelChangeMethod.Predicted;
            else
                CurrentMode = ChannelChangeMethod.NoHardware;
            return true;
        }

        /// <summary>
        /// Adding fires the change handler, which may move the channel into or out of
        /// InsideThreshold before this call returns.
        /// </summary>
        public void AddStep(ScaleStep stepInfo)
        {
            InternalSteps.Add(stepInfo);
        }

        /// <summary>
        /// Clearing also fires the handler, which moves a channel that is inside threshold back to
        /// StepMode.
        /// </summary>
        public void ClearAllSteps()
        {
            InternalSteps.Clear();
        }

        public bool SetFrozen()
        {
            if (IsHardwareSupported)
            {
                CurrentMode = ChannelChangeMethod.Frozen;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The mode changes before the clear, so the handler fired by clearing finds no
        /// inside-threshold mode to leave and the channel stays Predicted.
        /// </summary>
        public bool SetPredicted(bool clearSteps)
        {
            if (IsHardwareSupported)
            {
                CurrentMode = ChannelChangeMethod.Predicted;
                if (clearSteps)
                    ClearAllSteps();
                return true;
            }
            return false;
        }

        public bool SetSplitMode()
        {
            if (IsHardwareSupported)
            {
                CurrentMode = ChannelChangeMethod.SplitValue;
                return true;
            }
            return false;
        }

        public bool SetStepMode()
        {
            if (!IsHardwareSupported)
                return false;
            if (IsAdjustable)
            {
                CurrentMode = ChannelChangeMethod.StepMode;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only a Frozen channel is thawed, and it resumes in StepMode whatever mode it had before
        /// freezing.
        /// </summary>
        public bool SetThawed()
        {
            if (!IsHardwareSupported)
                return false;
            if (CurrentMode == ChannelChangeMethod.Frozen)
            {
                CurrentMode = ChannelChangeMethod.StepMode;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same checks and transition as the parameterless overload.
        /// </summary>
        public bool SetStepMode(bool overrideLocal)
        {
            if (!IsHardwareSupported)
                return false;
            if (IsAdjustable)
            {
                CurrentMode = ChannelChangeMethod.StepMode;
                return true;
            }
            return false;
        }

        /// <summary>
        /// With no hardware it returns false before any argument check. Otherwise lowStep must not
        /// be above the target and highStep not below it, so a step exactly on target passes on
        /// either side. It does not require IsAdjustable, so it can replace Frozen.
        /// </summary>
        public bool SetIsBitClose(ScaleStep highStep, ScaleStep lowStep, bool useLow)
        {
            if (IsHardwareSupported)
            {

                if (highStep == null)
                    throw new ArgumentNullException("highStep");
                if (lowStep == null)
                    throw new ArgumentNullException("lowStep");
                if(lowStep.DistanceFromTarget > 0)
                    throw new ArgumentOutOfRangeException("lowStep", "lowStep has a positive distance to target");
                if(highStep.DistanceFromTarget < 0)
                    throw new ArgumentOutOfRangeException("highStep", "highStep has a negative distance to target");

                initialHighStep = highStep;
                initialLowStep = lowStep;
                finalIsLow = useLow;
                CurrentMode = ChannelChangeMethod.IsBitClose;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Requires IsAdjustable, so it can move a channel out of InsideThreshold or IsBitClose but
        /// not out of Frozen or NoHardware.
        /// </summary>
        public bool SetMaxedOut()
        {
            if (IsAdjustable)
            {
                CurrentMode = ChannelChangeMethod.MaxedOut;
                return true;
            }
            return false;
        }

        public bool SetBottomedOut()
        {
            if (IsAdjustable)
            {
                CurrentMode = ChannelChangeMethod.BottomedOut;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reached only through the InsideThreshold setter, which the step-list change handler
        /// drives.
        /// </summary>
        private bool SetInsideThreshold()
        {
            if (!IsHardwareSupported)
                return false;
            if (IsAvailableForInterlocked)
            {
                CurrentMode = ChannelChangeMethod.InsideThreshold;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Falls back to the default type name when Name is null, empty or whitespace.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrWhiteSpace(Name))
                return Name;
            return base.ToString();
        }
    }

    /// <summary>
    /// One recorded reading. The signed distance is computed once as measured minus target, so a
    /// positive value means above target: measured 98 against target 100 gives -2.
    /// </summary>
    public class ScaleStep
    {
        public readonly double DisplayValue;
        public readonly double DistanceFromTarget;
        public readonly double MeasuredValue;
        public readonly double TargetValue;
        /// <summary>
        /// The only mutable member; it starts false and is left out of equality and hashing.
        /// </summary>
        public bool WasStepChange;
        public ScaleStep(double displayValue, double measuredValue, double targetValue)
        {
            MeasuredValue = measuredValue;
            TargetValue = targetValue;
            DisplayValue = displayValue;
            DistanceFromTarget = MeasuredValue - TargetValue;
            WasStepChange = false;
        }

        public bool IsAboveTarget
        {
            get { return DistanceFromTarget > 0; }
        }
        
        /// <summary>
        /// Equal when both references are null or all four readings match exactly; WasStepChange is
        /// ignored. Exact double comparison means a step holding NaN is not equal even to itself.
        /// </summary>
        public static bool operator ==(ScaleStep lhObj, ScaleStep rhObj)
        {
            if (ReferenceEquals(lhObj, null) || ReferenceEquals(rhObj, null))
                return ReferenceEquals(lhObj, rhObj);

            if (lhObj.DisplayValue == rhObj.DisplayValue
                && lhObj.DistanceFromTarget == rhObj.DistanceFromTarget
                && lhObj.MeasuredValue == rhObj.MeasuredValue
                && lhObj.TargetValue == rhObj.TargetValue)
                return true;
            return false;
        }


        public static bool operator !=(ScaleStep lhObj, ScaleStep rhObj)
        {
            return !(lhObj == rhObj);
        }

        public override bool Equals(object obj)
        {
            return (obj is ScaleStep && (this == (ScaleStep)obj));
        }

        /// <summary>
        /// XORs the hashes of the same four fields that equality compares, so equal steps hash
        /// alike.
        /// </summary>
        public override int GetHashCode()
        {
            return DisplayValue.GetHashCode() ^ DistanceFromTarget.GetHashCode() ^ MeasuredValue.GetHashCode() ^ TargetValue.GetHashCode();
        }

    }
}
