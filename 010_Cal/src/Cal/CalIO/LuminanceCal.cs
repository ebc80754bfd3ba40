using Valmenex.LorneBex;

namespace Cal.CalIO
{
    /// <summary>
    /// Brings white to a target luminance in nits with the display's luminance control: the
    /// control's two ends are measured first, then it steps along the slope between them until
    /// white is within the threshold of the target.
    /// </summary>
    public class LuminanceCal : DisplayCommand
    {
        private readonly SetTargetLuminance step;
        private readonly string luminanceKey;

        public LuminanceCal(DisplayHardwareResponse hwResponse, GrayScaleDataSet dataSet, double targetNits, IOptionsForIO options, double deltaE_Threshold, DeltaEFormulas deltaE_Formula)
        {
            CalDisplay display = hwResponse.Display;
            luminanceKey = display.LuminanceControl;
            // Throws when the display has no ranged luminance control.
            RangedDisplayControl control = (RangedDisplayControl)display.AvailableControls[luminanceKey];
            AutomatiableControlDescription description = new AutomatiableControlDescription();
            description.Min = control.Min;
            description.Max = control.Max;
            description.StepNative = control.Increment;
            description.StepSize = control.Increment;
            description.Default = control.DefaultValue;

            int white = Utility.GetBitFromPercent(100, options.Is8Bit, options.IsVideoLevels);
            MeasureDataPoint whitePoint = dataSet.GetSingleMeasureByColorspace(Colorspace.EncodeRGB_Index((ushort)white, (ushort)white, (ushort)white));
            step = new SetTargetLuminance(whitePoint, luminanceKey, targetNits, description, options, Log);
            step.UpdateDeltaE_Threshold(deltaE_Threshold);
            ReadsWhite = true;
        }

        public override DisplayCommandTypes DisplayCommandType => DisplayCommandTypes.LuminanceTarget;

        internal override RunType RunType => RunType.GrayScale;

        internal override bool IsInitialized => step.IsInitialized;

        public override bool Completed => step.Completed;

        public override bool CompletedSuccessfully => step.CompletedSuccessfully;

        internal override int[] CurrentReadPositions()
        {
            return step.CurrentReadPositions();
        }

        internal override IDisplayIOCommand GetCurrentIOCommand()
        {
            return new SetStandardControlCommand(luminanceKey, step.FindNext(), true);
        }

        public override void SetMeasuredState(CalDisplay display)
        {
            step.SetMeasuredState(display);
            StatusMessage = step.StatusMessage;
        }
    }
}
