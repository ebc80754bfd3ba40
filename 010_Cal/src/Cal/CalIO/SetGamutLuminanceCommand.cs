/*
 * Drives the luminance control of one gamut colour toward an absolute Y target through a single
 * HSL luminance channel. After each measurement, DoSetMeasuredState records the colour's current
 * CMS luminance together with the measured and target Y as a step. GetChange turns the Y error
 * into a raw increment and passes it to FindNextValue. The command reports completion once the
 * channel is no longer active, and takes its success flag from the channel.
 */
using CalAppPlatform;

namespace Cal.CalIO
{
	public class SetGamutLuminanceCommand : DisplayStepCommand
	{
		private GamutColor adjustmentColor;
		private double _YAbsoluteTarget;
		private ChannelControls theChannel;

		#region .ctors

		public SetGamutLuminanceCommand(MeasureDataPoint dataPoint,
			GamutColor adjustmentColor,
			CMS_HSL_Description hslControl,
			double YAbsoluteTarget,
			IOptionsForIO optionInfo,
			double deltaE_Threshold,
			DeltaEFormulas deltaE_Formula,
			AutoCalLog log)
			: base(dataPoint, optionInfo, deltaE_Threshold, deltaE_Formula, log)
		{
			this.adjustmentColor = adjustmentColor;
			_YAbsoluteTarget = YAbsoluteTarget;

			// The channel is added to PointLog so its steps and status are part of the point's log
			// data.
			theChannel = new HSL_ChannelControl(HSL_Channels.Luminance, adjustmentColor, hslControl.Lum);
			PointLog.AddChannel(theChannel);

			StatusMessage = string.Format(Localizer.LOC("AUTOCAL_GAMUT_LUMINANCE"), Localizer.LOC(adjustmentColor.ToString()));
		}

		#endregion .ctors

		public GamutColor CommandColor { get { return adjustmentColor; } }
		public double YAbsoluteTarget { get { return this._YAbsoluteTarget; } }

		#region DoCheckLocalHitCondition

		protected override bool DoCheckLocalHitConditions(out bool successfully)
		{
			successfully = theChannel.Successful;

			// Completion is tied to the channel leaving the active state, whatever the reason.
			return (!theChannel.Active);
		}

		#endregion DoCheckLocalHitCondition

		#region WriteLogMessage

		protected override void WriteCompletedLogMessage(int loopNum, string completedReason)
		{
			var newMessage = (string.Format("\n{0} Gamut Luminance Point - {4}, Successful: {1}, Loops: {2}\n{3}\n",
				adjustmentColor.ToString(),
				CompletedSuccessfully.ToString(),
				loopNum,
				theChannel.CurrentStatusMessage(),
				completedReason));


			CalAppPlatform.AppLogger.LogMessage(LoggingCategory.SpecialtyDebugOption, newMessage);
		}

		#endregion WriteLogMessage

		#region SetData

		protected override void DoSetMeasuredState(CalDisplay display)
		{
			var newNode = GamutCommandsHelper.GetCurrentNode(display.CMS, adjustmentColor);
			SetLastData(newNode.Luminance);
		}

		private void SetLastData(double displayVal)
		{
			// Each step pairs the control value with the measured and target absolute Y; the
			// strategies in DisplayStepCommand read these pairs.
			theChannel.AddStep(new ScaleStep(displayVal,
				DataPoint.Y_Absolute,
				YAbsoluteTarget));
		}

		#endregion SetData

		#region Helper Code

		internal double GetChange(double currentLutVal)
		{
			var YTarget = YAbsoluteTarget;
			var Ymeasured = DataPoint.Y_Absolute;


			// The Y difference divided by 100 scales the current control value. Example: target
			// 120, measured 100 and current value 50 give 0.2*50 = 10. A current value of 0 would
			// scale to nothing, so a fixed increment of 10 is used instead.
			var percentChange = (YTarget - Ymeasured) / 100.0;

			double actualChange;
			if (currentLutVal != 0)
				actualChange = percentChange * currentLutVal;
			else
				actualChange = 10.0;

			return FindNextValue(actualChange, currentLutVal, theChannel);
		}

		#endregion Helper Code
	}
}
