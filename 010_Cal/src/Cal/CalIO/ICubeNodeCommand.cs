using System;

namespace Cal.CalIO
{
	/// <summary>
	/// IOCommand to use to perform state change operations related to a specific node inside the Cube LUT.  This interface provides a number of services used typically for controlling and reporting the state of a 3D LUT, CGT (ULUT), or ICC Patterns creation operation.
	/// </summary>
	internal interface ICubeNodeCommand : IComposableCalibrationSingleCommand
	{

		/// <summary>
		/// Index into the full dataset of measured nodes.
		/// </summary>
		int CubeDatasetIndex { get; }
		/// <summary>
		/// PointLogthe speific log for this command that controls how the state machine appeanwd ithin a CUbeIOKernel - represents only this command.
		/// </summary>
		AutoCalLog_Point PointLog { get; }

		/// <summary>
		/// The starting de of this node
		/// </summary>
		double InitialDe { get; }

		/// <summary>
		/// Adjusts the passed RGB values in place by this node's change.
		/// </summary>
		void GetChange(ref double currentR, ref double currentG, ref double currentB);

		/// <summary>
		/// Optimizing a LUT to minimize slew-desaturation effects over the full colorspace in a ramp of full scale luminance indudces lots of repetitive measurements.  The generation of the kernel commands - all tied together by a common collection controlled by the workflow - indicates as the slew-desaturation measurements get repeated as new nodes to override the last optimized set, these counts create bands of repetitive measurements and slews. Reporting this number ascendingly will allow displaying these in different colors, thus making it clearer the colorspace this color is representing in a graph.  Initialized to zero, but is increment optimally at creation of the command speific to this generation of the ramps over nodes.
		/// </summary>
		int DLC_Generation { get; set; }
		/// <summary>
		/// Parent command in the DLC chain; it may be null.
		/// </summary>
		ICubeNodeCommand DLC_Parent { get; set; }
	}
}
