/*
 * Computes the next LUT value for one display control channel during an iterative calibration
 * loop. FindNextValue dispatches on the balance stage. In the channel-independent stage,
 * FindNextValueIndependent picks a strategy from the channel's current mode, then clamps and snaps
 * the resulting change and flags saturation. The strategies read the channel's recorded ScaleStep
 * history and switch the channel's mode as they go, so each call can change which strategy the
 * next call uses. Derived commands such as SetGamutLuminanceCommand record the measured steps and
 * supply the raw increment; the gamma helpers convert luminance differences into step-space
 * changes.
 */
using CalAppPlatform;
using MathNet.Numerics;
using System;
using System.Linq;

namespace Cal.CalIO
{
	public abstract class DisplayStepCommand : BaseCalibrationElement
	{
		/// <summary>
		/// Gamma exponent used by the four-argument GetBasicChange overload, which passes no gamma
		/// of its own.
		/// </summary>
		protected const double DefaultGammaForAdjCalc = 2.2;

		#region .ctors

		public DisplayStepCommand(MeasureDataPoint dataPoint,
			IOptionsForIO options,
			double deltaE_Threshold,
			DeltaEFormulas deltaE_Formula,
			AutoCalLog log)
			: base(dataPoint,options, deltaE_Threshold, deltaE_Formula, log)
		{
		}

		public DisplayStepCommand(MeasureDataPoint dataPoint,
			IOptionsForIO options,
			double deltaE_Threshold,
			DeltaEFormulas deltaE_Formula,
			AutoCalLog log,
			int safteyValve)
			: base(dataPoint, options, deltaE_Threshold, deltaE_Formula, log, safteyValve)
		{
		}

		#endregion .ctors

		/// <summary>
		/// Channels without hardware support keep their original value. The independent stage runs
		/// the mode strategies, the interlocked and final stages delegate to GetInterlockedVal and
		/// GetFinalInterlockedVal, and any other stage throws.
		/// </summary>
		protected double FindNextValue(double increment, double originalLutVal, ChannelControls currentChannel)
		{
			if (!currentChannel.IsHardwareSupported)
				return originalLutVal;

			switch (CurrentStage)
			{
				case (BalanceStage.ChannelIndepenent):
					return FindNextValueIndependent(increment, originalLutVal, currentChannel);
				case (BalanceStage.ChannelInterlocked):
					return GetInterlockedVal(currentChannel);
				case (BalanceStage.FinalSet):
				case (BalanceStage.FinalGet):
					return GetFinalInterlockedVal(currentChannel);
				default:
					throw new ArgumentOutOfRangeException("CurrentStage", "No FindNextValue entry for BalanceStage value: " + CurrentStage.ToString());
			}
		}

		private double FindNextValueIndependent(double increment, double originalLutVal, ChannelControls currentChannel)
		{
			// Non-adjustable channels return their value unchanged, so no mode switch, clamp or
			// log happens for them.
			if (!currentChannel.IsAdjustable)
				return originalLutVal;

			double finalDistance = 0.0;
			// distance is used only in the log message; it stays zero when the channel has no step
			// history yet.
			double distance = 0.0;

			if (currentChannel.Steps.Count > 0)
				distance = currentChannel.Steps.Last().DistanceFromTarget;

			switch (currentChannel.CurrentMode)
			{
				case (ChannelChangeMethod.Predicted):
					finalDistance = GetFromPredicted(increment, originalLutVal, currentChannel);
					break;
				case (ChannelChangeMethod.SplitValue):
					finalDistance = GetFromSplitMode(increment, originalLutVal, currentChannel);
					break;
				case (ChannelChangeMethod.StepMode):
					finalDistance = GetFromStepMode(increment, originalLutVal, currentChannel);
					break;
				case (ChannelChangeMethod.IsBitClose):
					finalDistance = GetFromBitClose(increment, originalLutVal, currentChannel);
					break;
				// MaxedOut allows only decreases and BottomedOut allows only increases; a push
				// further past the limit leaves finalDistance at zero, so the value stays where it
				// is.
				case (ChannelChangeMethod.MaxedOut):
					if (increment < 0.0)
						finalDistance = GetFromStepMode(increment, originalLutVal, currentChannel);
					break;
				case (ChannelChangeMethod.BottomedOut):
					if (increment > 0.0)
						finalDistance = GetFromStepMode(increment, originalLutVal, currentChannel);
					break;
			}

			double newLut;
			var lutStepD = currentChannel.Channel_LUT_Info.StepSize;
			var nativeStep = currentChannel.Channel_LUT_Info.StepNative;

			// Caps any single move at about a third of the channel range. Example: Min 0, Max 100,
			// StepSize 1 gives Round(33.33)/1 = 33, so a requested change of 50 is cut to 33 and
			// -50 to -33.
			var maxAdjStep = Math.Round((currentChannel.Max - currentChannel.Min) / 3.0 * lutStepD) / lutStepD;

			if (finalDistance > maxAdjStep)
				finalDistance = maxAdjStep;
			if (finalDistance < -maxAdjStep)
				finalDistance = -maxAdjStep;

			newLut = originalLutVal + finalDistance;

			//round off the update to it snaps to the next LUT step. 
			newLut = Math.Round(newLut / lutStepD) * lutStepD;

			// Clamping runs after snapping, so the result stays within Min..Max even when rounding
			// pushed it past a limit.
			if (newLut > currentChannel.Max)
				newLut = currentChannel.Max;
			if (newLut < currentChannel.Min)
				newLut = currentChannel.Min;

			bool increasing = finalDistance > 0.0;
			bool decreasing = finalDistance < 0.0;

			// Saturation is judged from the original value, not the new one. Already at Max
			// (within nativeStep/(4*Max)) and still asked to increase switches the channel to
			// MaxedOut. At Min (within a quarter native step) and asked to decrease switches it to
			// BottomedOut.
			if ((originalLutVal > currentChannel.Max || Precision.AlmostEqual(originalLutVal, currentChannel.Max, nativeStep / (4.0 * currentChannel.Max))) && increasing)
				currentChannel.SetMaxedOut();
			if ((originalLutVal <= currentChannel.Min || Precision.AlmostEqual(originalLutVal, currentChannel.Min, nativeStep / 4.0)) && decreasing)
				currentChannel.SetBottomedOut();

			// Only active channels log. Each call logs the mode, change and new value, then the
			// full step history as value:distance pairs.
			if (currentChannel.Active)
			{
				var newMessage = string.Format("{0} in mode {1}, distance from target {2} change {3} to value {4}",
					currentChannel.Name,
					currentChannel.CurrentMode,
					distance.ToString("0.#####"),
					(newLut - originalLutVal).ToString("0.00"),
					newLut.ToString("0.00"));

				WriteDebugChannelLogMessage(newMessage, currentChannel.CurrentLoopChannelLogData);

				newMessage = "Current StepInfo: ";
				foreach (var step in currentChannel.Steps)
					newMessage += step.DisplayValue.ToString("0.0#") + ":" + step.DistanceFromTarget.ToString("0.000") + ", ";

				WriteDebugChannelLogMessage(newMessage, currentChannel.CurrentLoopChannelLogData);
			}

			return newLut;
		}

		#region GetFromPredicted

		/// <summary>
		/// If the increment is under one LUT step, the move is handed to step mode. Otherwise, once
		/// the history holds at least one step above target and one below, it switches to split
		/// mode. With one-sided history the raw increment is returned as the change.
		/// </summary>
		protected double GetFromPredicted(double increment, double currentLutVal, ChannelControls currentChannel)
		{
			//if last error was equal to a bit or less, then jump to step mode
			if (Math.Abs(increment) < currentChannel.Channel_LUT_Info.StepSize)
				return GetFromStepMode(increment, currentLutVal, currentChannel);
			else
			{
				var steps = currentChannel.Steps.ToList();

				bool aboveTarget = false;
				bool belowTarget = false;

				foreach (var step in steps)
				{
					if (step.IsAboveTarget)
						aboveTarget = true;
					if (!step.IsAboveTarget)
						belowTarget = true;

					if (aboveTarget && belowTarget)
						return GetFromSplitMode(increment, currentLutVal, currentChannel);
				}
			}
			return increment;
		}

		#endregion GetFromPredicted

		#region GetFromSplitMode

		/// <summary>
		/// Sets split mode and linearly interpolates between the last step and the latest step on
		/// the other side of target. Example: last step value 50 at distance +0.4, below step value
		/// 46 at -0.6, gives delta 4, total 1.0 and newVal = -0.4/1.0*4 = -1.6, aiming at 48.4. A
		/// result under 1.5 LUT steps falls back to step mode, where only its sign matters.
		/// </summary>
		protected double GetFromSplitMode(double increment, double currentLutVal, ChannelControls currentChannel)
		{
			currentChannel.SetSplitMode();
			var lastStep = currentChannel.Steps.Last();
			ScaleStep belowTargetStep = null;
			ScaleStep aboveTargetStep = null;

			// Later steps overwrite earlier ones, so each variable ends as the most recent step on
			// its side; a zero distance counts as above.
			foreach (var currentStep in currentChannel.Steps)
			{
				if (currentStep.DistanceFromTarget < 0)
					belowTargetStep = currentStep;
				else
					aboveTargetStep = currentStep;
			}

			// Entering directly from SplitValue mode requires the history to still contain both
			// sides, otherwise this throws.
			if (belowTargetStep == null || aboveTargetStep == null)
				throw new Exception("Could not find a point above and below target");

			double newVal;
			double delta;
			double totalDistance;

			if (lastStep.IsAboveTarget)
			{
				delta = Math.Abs(lastStep.DisplayValue - belowTargetStep.DisplayValue);

				totalDistance = Math.Abs(lastStep.DistanceFromTarget - belowTargetStep.DistanceFromTarget);
				newVal = (-lastStep.DistanceFromTarget / totalDistance) * delta;
			}
			else
			{
				delta = Math.Abs(aboveTargetStep.DisplayValue - lastStep.DisplayValue);

				totalDistance = Math.Abs(aboveTargetStep.DistanceFromTarget - lastStep.DistanceFromTarget);
				newVal = (-lastStep.DistanceFromTarget / totalDistance) * delta;
			}

			if (Math.Abs(newVal) < currentChannel.Channel_LUT_Info.StepSize * 1.5)
				return GetFromStepMode(newVal, currentLutVal, currentChannel);

			return newVal;
		}

		#endregion GetFromSplitMode

		#region GetFromStepMode

		/// <summary>
		/// Moves one LUT step in the increment's direction, or settles to bit-close when the last
		/// two steps straddle target. performedSplitMode starts true if the channel was already in
		/// step mode. It also becomes true when the last two display values differ by between 0.2
		/// and 1.2 LUT steps.
		/// </summary>
		protected double GetFromStepMode(double increment, double currentLutVal, ChannelControls currentChannel)
		{
			bool performedSplitMode = currentChannel.CurrentMode == ChannelChangeMethod.StepMode;
			currentChannel.SetStepMode();

			var steps = currentChannel.Steps.ToList();

			bool setBitClose = false;
			bool incrementAbove = increment > 0;

			ScaleStep lastStep = null;
			ScaleStep currentStep = null;

			bool havePreviousStep = false;

			double newVal;
			bool incrementAdjustment;

			if (steps.Count > 1)
			{
				havePreviousStep = true;
				lastStep = steps[steps.Count - 2];
				currentStep = steps[steps.Count - 1];

				var lastStepDistance = Math.Abs(lastStep.DisplayValue - currentStep.DisplayValue);
				if (lastStepDistance < (1.2 * currentChannel.Channel_LUT_Info.StepSize) && lastStepDistance > (currentChannel.Channel_LUT_Info.StepSize * 0.2))
					performedSplitMode = true;

				// This test is false only when both distances are strictly negative or both
				// strictly positive. A sign change or a zero distance therefore counts as
				// straddling target.
				if ((lastStep.DistanceFromTarget < 0) == (currentStep.DistanceFromTarget > 0) || (lastStep.DistanceFromTarget > 0) == (currentStep.DistanceFromTarget < 0))
				{
					if (performedSplitMode)
						setBitClose = true;
				}

				if (setBitClose)
				{
					double lowStep;
					// GetBitClosetSetting takes the below-target step first and throws if the
					// sides are wrong, so the pair is ordered by which step is above target.
					if (lastStep.IsAboveTarget)
						lowStep = GetBitClosetSetting(currentStep, lastStep, currentChannel);
					else
						lowStep = GetBitClosetSetting(lastStep, currentStep, currentChannel);

					WriteDebugChannelLogMessage(
						string.Format("{0} is {2}, final value= {1}",
						currentChannel.Name,
						lowStep.ToString("0.00"),
						currentChannel.CurrentMode),
						currentChannel.CurrentLoopChannelLogData);

					// Returned as a change from currentLutVal, so the caller's addition lands
					// exactly on the chosen bit-close value.
					newVal = lowStep - currentLutVal;
					return newVal;
				}
			}

			// incrementAdjustment is true when the second-to-last step is on the opposite side
			// from the increment's sign: below target while moving up, or above target while
			// moving down.
			incrementAdjustment = false;
			if (incrementAbove)
			{
				if (havePreviousStep)
					incrementAdjustment = !lastStep.IsAboveTarget;

				newVal = currentChannel.Channel_LUT_Info.StepSize;
			}
			else
			{
				if (havePreviousStep)
					incrementAdjustment = lastStep.IsAboveTarget;

				newVal = -currentChannel.Channel_LUT_Info.StepSize;
			}

			// A super step needs history, a previous one-step move and the adjustment condition.
			// It is used at most once per channel because CheckSuperStep sets UsedSuperStep.
			if (havePreviousStep && performedSplitMode && incrementAdjustment && !currentChannel.UsedSuperStep)
				newVal = CheckSuperStep(currentChannel, currentStep, newVal);

			return newVal;
		}

		/// <summary>
		/// Multiplies the single step when the channel is more than five thresholds from target.
		/// Example: threshold 0.5 and distance 3.2 gives 3.2 &gt; 2.5, multiple Floor(6.4) = 6, so
		/// a step of 1 becomes 6.
		/// </summary>
		static private double CheckSuperStep(ChannelControls currentChannel, ScaleStep currentStep, double finalVal)
		{
			if (Math.Abs(currentChannel.PercentDistanceToTarget) > currentChannel.TerminateThresholdPercentage * 5)
			{
				var stepMultiple = Math.Floor(Math.Abs(currentChannel.PercentDistanceToTarget) / currentChannel.TerminateThresholdPercentage);
				WriteDebugChannelLogMessage(
					string.Format("{0} is {1} from target {2}. Threshold is {3}, using {4}x super step mode",
					currentChannel.Name,
					currentStep.DistanceFromTarget.ToString("0.000##"),
					currentStep.TargetValue.ToString("0.000##"),
					currentChannel.TerminateThresholdPercentage.ToString("0.000##"),
					stepMultiple.ToString("0.#")
					),
					currentChannel.CurrentLoopChannelLogData);

				finalVal = finalVal * stepMultiple;
				currentChannel.UsedSuperStep = true;
			}

			return finalVal;
		}


		#endregion GetFromStepMode

		#region GetFromBitClose

		/// <summary>
		/// While bit-close, a change of zero is returned unless the latest distance has drifted
		/// beyond ReactivatePercent times the high/low distance stored when bit-close was set.
		/// Drift resets the history and restarts step mode. Otherwise MaxedOut or BottomedOut is
		/// set only when the value equals a limit exactly and the increment pushes outward.
		/// </summary>
		protected double GetFromBitClose(double increment, double currentLutVal, ChannelControls currentChannel)
		{
			var lastStep = currentChannel.Steps.LastOrDefault();
			if (lastStep != null)
			{
				if (currentChannel.CurrentMode == ChannelChangeMethod.IsBitClose)
				{
					//make sure we are still as close under let it ride we went bitClose
					double originalHighLowDistance = currentChannel.BitCloseLowHighDistance;
					if (Math.Abs(lastStep.DistanceFromTarget) > Math.Abs(originalHighLowDistance * currentChannel.ReactivatePercent))
					{
						WriteDebugChannelLogMessage(string.Format(
							"{0} Drifted to {1}, original bitclose high low was {2}, going to step mode",
							currentChannel.Name,
							lastStep.DistanceFromTarget.ToString("0.00"),
							originalHighLowDistance.ToString("0.00")),
							currentChannel.CurrentLoopChannelLogData);

						// Leaving a single step means GetFromStepMode sees no previous step, so it
						// takes a plain one-step move instead of settling back to bit-close.
						currentChannel.ClearAllSteps();
						currentChannel.AddStep(lastStep);

						return GetFromStepMode(increment, currentLutVal, currentChannel);
					}
				}
			}

			if (currentLutVal == currentChannel.Max && increment > 0)
				currentChannel.SetMaxedOut();
			else if (currentLutVal == currentChannel.Min && increment < 0)
				currentChannel.SetBottomedOut();

			return 0.0;
		}

		/// <summary>
		/// True only with at least two steps and a relative error, 1 - measured/target, below
		/// TerminateThresholdPercentage. Example: measured 99 against target 100 gives 0.01.
		/// </summary>
		private bool IsInsideThreshold(ChannelControls currentChannel)
		{
			var steps = currentChannel.Steps.ToList();
			if (steps.Count > 1)
			{
				var lastStep = steps.Last();

				return Math.Abs(1.0 - lastStep.MeasuredValue / lastStep.TargetValue) < currentChannel.TerminateThresholdPercentage;
			}
			return false;
		}

		#endregion GetFromBitClose

		#region GetBitClosetSetting

		/// <summary>
		/// Validates the sides, logs both candidates, and records the pair on the channel via
		/// SetIsBitClose. A stored ErrForLargerThanTarget on the channel is used negated; otherwise
		/// the flag is true when the below-target step is strictly nearer. When the flag is true
		/// the below-target display value is returned, else the above-target one.
		/// </summary>
		private double GetBitClosetSetting(ScaleStep belowTargetStep, ScaleStep aboveTargetStep, ChannelControls currentChannel)
		{
			if (belowTargetStep.DistanceFromTarget > 0)
				throw new ArgumentOutOfRangeException("belowTargetStep", "belowTarget has a positive distance to target");
			if (aboveTargetStep.DistanceFromTarget < 0)
				throw new ArgumentOutOfRangeException("aboveTargetStep", "aboveTargetStep has a negative distance to target");

			WriteDebugChannelLogMessage(string.Format("{0} is Bit Close", currentChannel.Name), currentChannel.CurrentLoopChannelLogData);
			WriteDebugChannelLogMessage(string.Format("Low value {0}, low distance {1}", belowTargetStep.DisplayValue.ToString("0.00"),
				belowTargetStep.DistanceFromTarget.ToString("0.####")), currentChannel.CurrentLoopChannelLogData);
			WriteDebugChannelLogMessage(string.Format("High value {0}, high distance {1}", aboveTargetStep.DisplayValue.ToString("0.00"),
				aboveTargetStep.DistanceFromTarget.ToString("0.####")), currentChannel.CurrentLoopChannelLogData);

			bool errForLargerThanTarget;
			if (currentChannel.ErrForLargerThanTarget.HasValue)
				errForLargerThanTarget = !currentChannel.ErrForLargerThanTarget.Value;
			else
				errForLargerThanTarget = Math.Abs(belowTargetStep.DistanceFromTarget) < Math.Abs(aboveTargetStep.DistanceFromTarget);  //in Case of "Tie" this erors on the side of the larger value

			currentChannel.SetIsBitClose(aboveTargetStep, belowTargetStep, errForLargerThanTarget);

			if (errForLargerThanTarget)
				return belowTargetStep.DisplayValue;

			return aboveTargetStep.DisplayValue;
		}

		#endregion GetBitClosetSetting

		#region BottomedOut property

		public bool ChannelBottomedOut { get; private set; }

		#endregion BottomedOut property


		#region Helper Code

		/// <summary>
		/// Converts both Y values into step space with the 1/gamma root, then scales the difference
		/// by 100 and LinearScalar. Example: gamma 2.2, target 0.5 and current 0.4 give 0.7297 -
		/// 0.6594 = 0.0703, times 100 = 7.03 before LinearScalar.
		/// </summary>
		protected double GetBasicChange(
			double percentDecimal,
			double targetY,
			double currentY,
			double currentGamma,
			ChannelControls currentChannel)
		{
			var targetLuminance = CalcStep(targetY, currentGamma);
			var currentLuminance = CalcStep(currentY, currentGamma);

			var luminanceDelta = (targetLuminance - currentLuminance) * 100.0 * currentChannel.Channel_LUT_Info.LinearScalar;

			return luminanceDelta;
		}

		protected virtual double GetBasicChange(double percentDecimal,
			double targetY,
			double currentY,
			ChannelControls currentChannel)
		{
			return GetBasicChange(percentDecimal, targetY, currentY, DefaultGammaForAdjCalc, currentChannel);
		}

		/// <summary>
		/// Raises the magnitude to the gamma exponent and restores the sign, so negative levels
		/// give negative results instead of NaN from Math.Pow.
		/// </summary>
		protected static double CalcLumincance(double level, double gammaExp)
		{
			if (level < 0)
				return 0 - Math.Pow(Math.Abs(level), gammaExp);
			return Math.Pow(level, gammaExp);
		}

		/// <summary>
		/// Inverse of CalcLumincance with the same sign handling: takes the 1/gamma root of the
		/// magnitude.
		/// </summary>
		protected static double CalcStep(double luminance, double gammaExp)
		{
			if (luminance < 0)
				return 0 - Math.Pow(Math.Abs(luminance), 1.0 / gammaExp);
			return Math.Pow(luminance, 1.0 / gammaExp);
		}

		#endregion Helper Code

		#region _GetLoopLog

		/// <summary>
		/// Always writes to the application log under SpecialtyDebugOption, and also to the
		/// per-loop channel log when one is given.
		/// </summary>
		private static void WriteDebugChannelLogMessage(string message, AutoCalLog_Point_LoopData_ChannelInfo channelInfo)
		{
			CalAppPlatform.AppLogger.LogMessage(CalAppPlatform.LoggingCategory.SpecialtyDebugOption, message);
			if (channelInfo != null)
				channelInfo.AddMessage(message);
		}

		#endregion _GetLoopLog


	}
}
