using System;
using System.Collections.ObjectModel;

namespace Cal.CalIO
{
	/// <summary>
	/// Definition of a first class colorspace with many derived DisplayControlValues
	/// </summary>
	public interface IColorspace : IDisposable
	{
		/// <summary>
		/// Minimum meausured X value
		/// </summary>
		double ReadMinX { get; }
		/// <summary>
		/// Minimum measured Y value
		/// </summary>
		double ReadMinY { get; }
		/// <summary>
		/// Minimum measured Z value
		/// </summary>
		double ReadMinZ { get; }


		/// <summary>
		/// Maximum measured X value
		/// </summary>
		double ReadMaxX { get; }
		/// <summary>
		/// Maximum measured Y value
		/// </summary>
		double ReadMaxY { get; }
		/// <summary>
		/// Maximum measured Z value
		/// </summary>
		double ReadMaxZ { get; }

		/// <summary>
		/// Current minimum target X value.  May be modified after reading black.  See also: UsesPeakAsReference.
		/// </summary>
		double MinX { get; }
		/// <summary>
		/// Current minimum target Y value.  May be modified after reading black.  See also: UsesPeakAsReference.
		/// </summary>
		double MinY { get; }
		/// <summary>
		/// Current minimum target Z value.  May be modified after reading black.  See also: UsesPeakAsReference.
		/// </summary>
		double MinZ { get; }

		/// <summary>
		/// Current maximum target X value.  May be modified after then the display peak white is read.  See also: UsesPeakAsReference.
		/// </summary>
		double MaxX { get; }
		/// <summary>
		/// Current maximum target Y value.  May be modified after then the display peak white is read.  See also: UsesPeakAsReference.
		/// </summary>
		double MaxY { get; }
		/// <summary>
		/// Current maximum target Z value.  May be modified after then the display peak white is read.  See also: UsesPeakAsReference.
		/// </summary>
		double MaxZ { get; }



		/// <summary>
		/// Target White X value
		/// </summary>
		double White_X { get; }
		/// <summary>
		/// Target White Z value
		/// </summary>
		double White_Z { get; }
		/// <summary>
		/// Target White Y value
		/// </summary>
		double White_Y { get; }

		/// <summary>
		/// Reference to the options used to perform computation on this colorspace
		/// </summary>
		IOptions CS_Options { get; }

		/// <summary>
		/// Indicates the colorspace is pwerforming calculations as part of datat updated and DisplayControl value changes
		/// </summary>
		bool InUpdate { get; }
		/// <summary>
		/// Indicates that the peak white has been measured
		/// </summary>
		bool PeakSet { get; }
		/// <summary>
		/// Indicates that the white after black level compensation (and thus possibly new target values) has been applied
		/// </summary>
		bool ReadMaxSet { get; }

		/// <summary>
		/// Indicated that the source  supports native gamma
		/// </summary>
		bool UsesNativeGammaOption { get; }

		/// <summary>
		/// Native gamma manager  that allows mixing actual native gamma signals into the DisplayControlValues.
		/// see also: <seealso cref="UsesNativeGammaOption"/>, <seealso cref="UsesPeakAsReference"/>.
		/// </summary>
		NativeGammaManager NativeGamma { get; }

		/// <summary>
		/// Fired when the targets changes for some reason
		/// </summary>
		event EventHandler TargetsChanged;

		/// <summary>
		/// Fired when the measured devices gamma romataly changed
		/// </summary>
		event NativeGammaChangedHandler MeasuredGammaUpdated;

		/// <summary>
		/// Set the minimum reference XYZ.
		/// </summary>
		/// <param name="X">minimum read X</param>
		/// <param name="Y">minimum read Y</param>
		/// <param name="Z">minimum read Z</param>
		void SetReadMin(double X, double Y, double Z);
		/// <summary>
		/// Set the maximum reference XYZ.
		/// </summary>
		/// <param name="X">maximum read X</param>
		/// <param name="Y">maximum read Y</param>
		/// <param name="Z">maximum read Z</param>
		void SetReadMax(double X, double Y, double Z);
		/// <summary>
		/// Set the measured peak XYZ.
		/// </summary>
		/// <param name="X">peak read X</param>
		/// <param name="Y">peak read Y</param>
		/// <param name="Z">peak read Z</param>
		void SetReadPeakMax(double X, double Y, double Z);

		/// <summary>
		/// Peak measurements are not allowed to affect the targets, which are based upon target gamma functions and white chromaticity and maxima.  
		/// This will change the behavior of the conversions to NOT use the peak values.  The behavior is toggled to true when the calibration workflow requests it.
		/// </summary>
		bool UsesPeakAsReference { get; set; }

		/// <summary>
		/// Minimum shown bit depth - typically led to controls showing Y percent scales
		/// </summary>
		int PeakBit { get; set; }

		/// <summary>
		/// Intensity used over the RGB color space to calculate color component intensities.
		/// </summary>
		/// <param name="stimulusPercent"></param>
		/// <param name="addBlackOffset">Account for any measured black level</param>
		/// <returns></returns>
		double LinearizeGamma(double stimulusPercent, bool addBlackOffset);

		/// <summary>
		/// Creates a non-linear signal from a linear input.
		/// </summary>
		/// <param name="linearLight">Linear input (normally 0-1)</param>
		/// <param name="addBlackOffset">if true, adds any measured black offset</param>
		/// <returns></returns>
		double EncodeGamma(double linearLight, bool addBlackOffset);

		/// <summary>
		/// Creates a non-linear signal from a linear input.
		/// </summary>
		/// <param name="linearLight">Linear input (normally 0-1)</param>
		/// <param name="addBlackOffset">if true, adds any measured black offset</param>
		/// <param name="neverUseNative">Overrides normal behavior of CalibrationManager to use native options and not create normalized value (else/default it will)</param>
		/// <returns></returns>
		double EncodeGamma(double linearLight, bool addBlackOffset, bool neverUseNative);

		/// <summary>
		/// Creates a target XYZ from an RGB set of components provided from the color type RGB stimulus space
		/// </summary>
		/// <param name="rgbInput"></param>
		/// <returns></returns>
		XnYnZn GetTargetXYZ_FromStimulus(StimulusRGB rgbInput);

		/// <summary>
		/// Inverse to the above function  Creates an RGB stimulus space from a target XYZ input
		/// </summary>
		/// <param name="XYZ_Input"></param>
		/// <returns></returns>
		StimulusRGB GetTargetStimulus_FromXYZ(XnYnZn XYZ_Input);

		/// <summary>
		/// The inverse of a entires index, formatted per color channel as a full colorspace
		/// </summary>
		/// <param name="index">An grabbed index that is presented from a collection of ColorspaceIndexes </param>
		/// <returns></returns>
		CalculationPoint GetCalculationPoint(ulong index);

		/// <summary>
		/// Enumerates the collection of measure points analogous to selecting all measured points in the 3D graphs mode.
		/// </summary>
		/// <param name="eightBit"></param>
		/// <returns></returns>
		ReadOnlyCollection<CalculationPoint> MeasuredPoints(bool eightBit);

		/// <summary>
		/// Clears the state of the computed values (and targets) while maintaining the measured values held in the context.
		/// </summary>
		void ClearData();
	}
}
