/*
 * Describes one point of calibration data as an internal contract: its position as three 16-bit
 * channel indexes plus a 64-bit combined index, measured and target colorimetry, many
 * color-difference figures, and display colors. Almost every member is read-only; values come in
 * through SetXYZ, SetSpectrum and five settable properties, and seven events let listeners follow
 * changes to XYZ, derived values, targets, unit Y, stimulus and resets. AddReference and
 * RemoveReference sit beside HasReference and the ReferenceCountChanged event.
 */
using System;
using System.Drawing;

namespace Cal.CalIO
{
	/// <summary>
	/// A measured point with its targets and derived values
	/// </summary>
	internal interface ICalculationPoint
	{
		/// <summary>
		/// Channel indexes are ushort, 0 to 65535 each, while Index below is a ulong; the interface
		/// itself declares no relation between the combined value and the three channels.
		/// </summary>
		ushort Index_Red { get; }
		ushort Index_Green { get; }
		ushort Index_Blue { get; }
		ulong Index { get; }
		double a { get; }
		double b { get; }
		double BlueAbsolute { get; }
		double CCT { get; }
		Color Compare_Measured { get; }
		Color Compare_Target { get; }
		double dE_JND { get; }
		double dE_uv_TG18 { get; }
		double dE_ICtCp_240 { get; }
		double dE_ICtCp_720 { get; }
		double dE_ICtCp_240_LuminanceCompensated { get; }
		double dE_ICtCp_720_LuminanceCompensated { get; }
		double dE2000 { get; }
		double dE2000_JNDab { get; }
		double dE2000_LuminanceCompensated { get; }
		double dE76_Lab { get; }
		double dE76_Lab_LuminanceCompensated { get; }
		double dE76_LUV { get; }
		double dE76_LUV_LuminanceCompensated { get; }
		double dE94 { get; }
		double dE94_C { get; }
		double dE94_C_LuminanceCompensated { get; }
		double dE94_H { get; }
		double dE94_H_LuminanceCompensated { get; }
		double dE94_L { get; }
		double dE94_LuminanceCompensated { get; }
		double dECalibrationMax { get; }
		double dEMax { get; }
		double dEuv { get; }
		double dEuvDiff { get; }
		/// <summary>
		/// Dispose is declared here directly instead of by inheriting IDisposable, so a variable
		/// typed as ICalculationPoint cannot be used in a using statement and must be disposed by
		/// calling this method explicitly.
		/// </summary>
		void Dispose();
		double fc_Y { get; }
		double fL_Y { get; }
		bool FromUserInput { get; }
		double GammaAbsolute { get; }
		double GammaPoint { get; }
		double GammaPointAbsoluteBlue { get; }
		double GammaPointAbsoluteGreen { get; }
		double GammaPointAbsoluteRed { get; }
		double GammaPointBlue { get; }
		double GammaPointGreen { get; }
		double GammaPointRed { get; }
		double Gamut_GammaAbsolute { get; }
		double Gamut_Target_Yn_Max { get; }
		double Gamut_Yn { get; }
		double GreenAbsolute { get; }
		bool HasReference { get; }
		Color Higher_C_Color { get; }
		Color Higher_H_Color { get; }
		Color Higher_L_Color { get; }
		bool InUpdates { get; }
		bool IsBlack { get; }
		bool IsGray { get; }
		bool IsPeakWhite { get; }
		/// <summary>
		/// IsSet is one of only five settable properties in the interface, with x_Writeable,
		/// y_Writeable, Y_Writeable and Y_fL_Writeable; any other change goes through the methods.
		/// </summary>
		bool IsSet { get; set; }
		bool IsWhite { get; }
		double JND { get; }
		double L { get; }
		double Lab_C { get; }
		double Lab_H { get; }
		double Linear_Blue { get; }
		double Linear_Green { get; }
		double Linear_Red { get; }
		Color Lower_C_Color { get; }
		Color Lower_H_Color { get; }
		Color Lower_L_Color { get; }
		double LuminanceCompensated_Target_a { get; }
		double LuminanceCompensated_Target_b { get; }
		double LuminanceCompensated_Target_Lab_C { get; }
		double LuminanceCompensated_Target_Lab_H { get; }
		double LuminanceCompensated_Target_LUV_C { get; }
		double LuminanceCompensated_Target_LUV_H { get; }
		double LuminanceCompensated_Target_U { get; }
		double LuminanceCompensated_Target_V { get; }
		double LUV_C { get; }
		double LUV_H { get; }
		double Lux_Y { get; }
		double Measured_Blue_Stimulus { get; }
		double Measured_Green_Stimulus { get; }
		double Measured_Red_Stimulus { get; }
		double N { get; }
		void OnParentSpaceTargetsChanged();
		void ParentSpaceTargetsChanged();
		/// <summary>
		/// The PC_ components are bytes, limited to 0 to 255, unlike the double Percent_ values
		/// that follow; any conversion from those doubles has to round and clamp to fit a byte.
		/// </summary>
		byte PC_Blue { get; }
		Color PC_Color { get; }
		byte PC_Green { get; }
		byte PC_Red { get; }
		double Percent_Blue { get; }
		double Percent_Green { get; }
		double Percent_Red { get; }
		event EventHandler PointReset;
		double RawX { get; }
		double RawY { get; }
		double RawZ { get; }
		double RedAbsolute { get; }
		event EventHandler ReferenceCountChanged;
		double Signed_dE_JND { get; }
		double Signed_dE94_C { get; }
		double Signed_dE94_C_LuminanceCompensated { get; }
		double Signed_dE94_H { get; }
		double Signed_dE94_H_LuminanceCompensated { get; }
		double Signed_dE94_L { get; }
		SpectrumReadData SpectralData { get; }
		double StimulusPercent { get; }
		event EventHandler StimUnitUpdated;
		double Target_a { get; }
		double Target_b { get; }
		double Target_CCT { get; }
		double Target_fc_Y { get; }
		double Target_fL_Y { get; }
		double Target_GammaAbsolute { get; }
		double Target_GammaPoint { get; }
		double Target_Gamut_GammaAbsolute { get; }
		double Target_Gamut_GammaPoint { get; }
		double Target_Gamut_Yn { get; }
		double Target_JND { get; }
		double Target_L { get; }
		double Target_Lab_C { get; }
		double Target_Lab_H { get; }
		double Target_Linear_Blue { get; }
		double Target_Linear_Green { get; }
		double Target_Linear_Red { get; }
		double Target_LUV_C { get; }
		double Target_LUV_H { get; }
		double Target_Lux_Y { get; }
		double Target_Stimulus_Blue { get; }
		double Target_Stimulus_Green { get; }
		double Target_Stimulus_Red { get; }
		double Target_u { get; }
		double Target_U { get; }
		double Target_Unit_Y { get; }
		double Target_v { get; }
		double Target_V { get; }
		double Target_x { get; }
		double Target_X { get; }
		double Target_Xn { get; }
		double Target_y { get; }
		double Target_Y { get; }
		double Target_Yn { get; }
		double Target_z { get; }
		double Target_Z { get; }
		double Target_Zn { get; }
		event EventHandler TargetsUpdated;
		/// <summary>
		/// u and U, v and V, x and X, y and Y are distinct members only because C# is
		/// case-sensitive; renaming one must not collapse it into its pair, and case-insensitive
		/// .NET languages cannot tell them apart.
		/// </summary>
		double u { get; }
		double U { get; }
		double Unit_Y { get; }
		event EventHandler Unit_Y_Updated;
		double UnitStimulusPercent { get; }
		double v { get; }
		double V { get; }
		double x { get; }
		double X { get; }
		double x_Writeable { get; set; }
		double Xn { get; }
		event EventHandler XYZ_Derived_Updated;
		event EventHandler XYZ_Updated;
		double y { get; }
		double Y { get; }
		double Y_Absolute { get; }
		double Y_fL_Writeable { get; set; }
		double y_Writeable { get; set; }
		double Y_Writeable { get; set; }
		double Yn { get; }
		double Z { get; }
		double Zn { get; }
		/// <summary>
		/// SetXYZ returns nothing and takes three separate doubles, so a caller cannot learn from
		/// the call itself whether the point changed; the XYZ_Updated and XYZ_Derived_Updated
		/// events are the interface's only change signals for these values.
		/// </summary>
		void SetXYZ(double X, double Y, double Z);
		void SetSpectrum(SpectrumReadData data);
		void AddReference();
		void RemoveReference();
	}
}
