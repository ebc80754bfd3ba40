using System.Linq;

namespace Cal.CalIO
{
	/// <summary>
	/// Describes 1D LUT Points on a source device
	/// </summary>
	public interface ILUT_PointInfo:IAutomatiableControlDescription
	{
		/// <summary>
		/// The bit depth of the points
		/// </summary>
		int Bit { get; }
	}

	/// <summary>
	/// Interface for an object that describes one of the 3D IPT CMS controls on a display.
	/// IPT refers to the Intensity-Protan-Tritan color space think CIE Yxy. 
	/// these are used for modifying colors from a hardware perspective. 
	/// For example teh red control is the actual red value sent by the display to the panel regardless of source
	/// input of that color.
	/// It is also the native color space for many of the display engine (chips inside the display that decode the picture
	/// info and get it out to the panel.
	/// DE's unless otherwise describes will have this data)
	/// </summary>
	public interface IAutomatiableControlDescription
	{
		/// <summary>
		/// The minimum value of the control, can be negative.
		/// </summary>
		double Min { get; }

		/// <summary>
		/// The Default tee zero point of the control
		/// </summary>
		double Default { get; }

		/// <summary>
		/// THe Maximum observed hardware level of the control
		/// </summary>
		double Max { get; }

		/// <summary>
		/// The step size in perceptual terms if the control is using a CIE Space
		/// for example if it is in IPT space, 1.0 would be more or less 1 Delta E in CIELUV
		/// Used to scale the camera x, uy, tx, ty... values
		/// </summary>
		double StepSize { get; }

		/// <summary>
		/// The Native step size, the minimum increment of a control for example 0.25 if quarter steps, 1.0 if 10bit and this is in % terms
		/// Setting to 0 disables this function.
		/// </summary>
		double StepNative { get; }

		/// <summary>
		/// linear scale value determined via step native and step size
		/// StepSize/(StepNative *10)
		/// </summary>
		double LinearScalar { get; }
	}
}
