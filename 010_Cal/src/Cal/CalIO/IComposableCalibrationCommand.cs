namespace Cal.CalIO
{
	/// <summary>
	/// Allows commands to be sequenced into a list to be run together by the context with minimal additional programming effort.
	/// </summary>
	public interface IComposableCalibrationCommand
	{
		/// <summary>
		/// Configuration options that control the operation of the built-in state machines
		/// </summary>
		IOptionsForIO Options { get; }

		/// <summary>
		/// The operation either failed or succeeded and does not need to be repeated
		/// </summary>
		bool Completed { get; }

		/// <summary>
		/// The operation finished without errors
		/// </summary>
		bool CompletedSuccessfully { get; }

		/// <summary>
		/// Initialization is complete so you can start using results
		/// </summary>
		bool IsInitialized { get; }

		/// <summary>
		/// Human readable string indicating what was completed before the next operation
		/// </summary>
		string StatusMessage { get; }

		/// <summary>
		/// Sets the local display state with updated user controls
		/// </summary>
		/// <param name="display"></param>
		void SetMeasuredState(CalDisplay display);

		/// <summary>
		/// Positions currently being read
		/// </summary>
		/// <returns></returns>
		int[] CurrentReadPositions();
	}

	/// <summary>
	/// Composable command for a single point.
	/// </summary>
	public interface IComposableCalibrationSingleCommand : IComposableCalibrationCommand
	{
		/// <summary>
		/// Colorspace index for thedata point of interest
		/// </summary>
		ulong ColorspaceIndex { get; }
		/// <summary>
		/// RGB indexes that indicate the position of this measurement within the cube
		/// </summary>
		MeasureDataPoint DataPoint { get; }
	}

	/// <summary>
	/// Command that is run as a child of a cube LUT operation
	/// </summary>
	public interface ICubeChildCommand : IComposableCalibrationCommand
	{
		/// <summary>
		/// True while the command is moving between LUT points.
		/// </summary>
		bool SwitchingPoints { get; }

		/// <summary>
		/// Writes this command's result into the given cube LUT.
		/// </summary>
		void UpdateLut(CubeLUT_Control cubeLut);
	}
}
