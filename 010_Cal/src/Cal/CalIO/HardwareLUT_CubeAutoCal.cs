/*
 * Hardware-LUT form of the cube calibration: its IO command carries this object, the completion
 * flag and the active luminance and chroma indexes. Through SetInterpolatedData the current child
 * fills the LUT controls. The struct holds time and point estimates and prints them as one line.
 */
using CalAppPlatform;

namespace Cal.CalIO
{
	public struct GenerationCalculations
	{
		public double MinutesRemaining;
		public int PointsRemaining { get { return MaxPoints - PointsUsed; } }
		public int MaxPoints;
		public int PointsUsed;
		public double InterpTimeRemaining;
		public double LastInterpTime;
		public int InterpsRemaining;
		public double ReadsPerSecond;

		public override string ToString()
		{
			return MinutesRemaining.ToString("0.0") + " - " + PointsRemaining.ToString() + " - " + MaxPoints.ToString() + " " + ReadsPerSecond.ToString("0.00");
		}
	}

	public class HardwareLUT_CubeAutoCal : CubeAutoCal, IHardwareCubeCalibrateCommand
	{
		public HardwareLUT_CubeAutoCal(CubeCalibrationParameters parameters) : base(parameters)
		{
			parameters.Display.Cube_LUT.SetAllInterpolated();
		}

		public void SetInterpolatedData(CubeLUT_Control_DDC controlsToSet)
		{
			// Controls are left unchanged while the child is switching points.
			if (this.CurrentCommand.SwitchingPoints == false)
				CurrentCommand.UpdateLut(controlsToSet);
		}

		protected override IDisplayIOCommand GetActualIO_Command()
		{
			// On completion the log data is written before the final command is returned.
			if(AllComplete)
			{
				Display_IO_Agent.WriteLogData(this, Display);
			}
			return new HardwareSetCubeIOCommand(this, AllComplete,
				CalAppPlatform.ExtensionMethods.GetActiveBitIndexesAsShorts(CubeData.LuminanceRamps),
				CalAppPlatform.ExtensionMethods.GetActiveBitIndexesAsShorts(CubeData.ChromaRamps));
		}
	}
}
