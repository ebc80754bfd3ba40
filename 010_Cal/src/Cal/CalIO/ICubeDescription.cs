using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Cal.CalIO {

	/// <summary>
	/// Encasulates the properties of a complete LUT Cube specification.
	/// </summary>
	public interface ICubeDescription : INotifyPropertyChanged {
		/// <summary>
		/// User presentable description
		/// </summary>
		string Name {  get; }

		/// <summary>
		/// True if 8 bit LUT - N.B.: an 8 bit video LUT has almost no properties in common compared to an 8 bit LUT
		/// </summary>
		bool Is8Bit { get; }

		/// <summary>
		/// True of the LUT uses video style quantization (or bitfield shifting depending upon whether it is 8 or 12+ bit).
		/// </summary>
		bool IsVideo { get; }

		/// <summary>
		/// Used only to create total lists of points for displays and calculations (e.g.: Chroma interpolation), otherwis not used.
		/// </summary>
		BitArray WhiteRamp { get; }

		/// <summary>
		/// Provide a collection of Chroma indexes that represent all groups of available display options at each LUT coordinate location.
		/// </summary>
		/// <returns>Number of ULUTs that are software interpolated.</returns>
		BitArray GetChromaPoints();

		/// <summary>
		/// Collection of dynamic ICubeDetailDescription from the implementing ICubeDescription.  This collection is not required to have Static members, in fact schemes with a lot of static option typically fill the static options the dynamic collection anyway.
		/// </summary>
		ReadOnlyCollection<ICubeDetailDescription>   DetailOptions { get;}
		/// <summary>
		/// Indicates the detail description for this cube description.
		/// </summary>
		ICubeDetailDescription SelectedDetailOption { get; set; }

		/// <summary>
		/// Iterate through a CubeDescription and provide the correct index for use adding to another collection (i.e. handling chroma points).
		/// </summary>
		/// <returns>the zero based index</returns>
		IEnumerable<int> GetCubeIndexes();

		/// <summary>
		/// Provides current state of the CubeDescription including SelectedDetailOption, for persisting this description.
		/// </summary>
		/// <returns></returns>
		CurrentCubeDescription_XML GetSaveState();

		/// <summary>
		/// Restores the CubeDescription from a previously saved state (from serialized data).
		/// </summary>
		/// <param name="savedState">The state ot restore</param>
		void Restore(CurrentCubeDescription_XML savedState);
	}

	/// <summary>
	/// Defines the properties of a LUT detail description.  Preserved for Backwards compatibility and implemented by ICubeDynamicDetailDescription.
	/// </summary>
	public interface ICubeDetailDescription {
		/// <summary>
		/// User presentable name for the LUT detail description.
		/// </summary>
		string Name {  get; }
		/// <summary>
		/// Unique key to find this LUT detail description.
		/// </summary>
		string Key {  get; }
		/// <summary>
		/// Total number of LUT points created in the 3D128 LUT detail description.
		/// </summary>
		int TotalPoints { get; }
	}

	/// <summary>
	/// Annotates a luminance ramp detail description that allows stepped ramps through Luminance.  Used for delay checks and dynamic pattern settings checks.
	/// </summary>
	public interface ILuminanceRampCubeDetailDescription : ICubeDetailDescription {
		/// <summary>
		/// Indicates that Dynamic LUT cooldown optimizations should simulate only step changes.
		/// </summary>
		bool FullScaleStepsOnly { get; }
		/// <summary>
		/// Indicates the beginning of the LUT detail description range to use in luminance ramps.
		/// </summary>
		int Min { get; }
		/// <summary>
		/// Indicates the end of the LUT detail description range to use in luminance ramps.
		/// </summary>
		int Max { get; }
	}

	/// <summary>
	/// Base interface to extend ILuminanceRampCubeDetailDescription for Dynamic Lut objects that are fully dynamic (and cannot be serialized)
	/// </summary>
	internal interface ICubeDynamicDetailDescription : ILuminanceRampCubeDetailDescription, ICubeDetailDescription {
		/// <summary>
		/// Point data given as an XML_Property, for descriptions that cannot be serialized whole.
		/// </summary>
		XML_Property GetPointData();
	}

}
