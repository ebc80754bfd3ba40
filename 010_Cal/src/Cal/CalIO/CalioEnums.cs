using System;
using System.Collections.Generic;

namespace Cal.CalIO
{
	/// <summary>
	/// Commands for the hardware/software combo to perform roles within itself.
	/// </summary>
	public enum CalCommandTypes
	{
		/// <summary>
		///  Command is processed by the IO context
		/// </summary>
		IOContextCommand,

		/// <summary>
		/// Command is sent directly to the hardware
		/// </summary>
		DirectHardwareCommand,
	}

	/// <summary>
	/// Sets the position of the current command within a set of command
	/// </summary>
	public enum CalCommandOrderPosition
	{
		/// <summary>
		/// Single Command
		/// </summary>
		SingleCommand,
		/// <summary>
		/// Part of a command series
		/// </summary>
		SeriesCommand,
		/// <summary>
		/// Last command of a series
		/// </summary>
		SeriesFinalCommand
	}

	/// <summary>
	/// Indicates whether inside threshold, bit close, split value or adjusted based upon step by step required adjustments
	/// </summary>
	public enum ChannelChangeMethod
	{
		/// <summary>
		/// No Change, predicted to require no change
		/// </summary>
		Predicted,
		/// <summary>
		/// Change identified a split value
		/// </summary>
		SplitValue,
		/// <summary>
		/// Change is by step movement
		/// </summary>
		StepMode,
		/// <summary>
		/// Only 1 Bit movement remains to choose between.
		/// </summary>
		IsBitClose,
		/// <summary>
		/// No change, inside the target thresholds
		/// </summary>
		InsideThreshold,
		/// <summary>
		/// Maximum value reached but still above the target thresholds
		/// </summary>
		MaxedOut,
		/// <summary>
		/// Minimum value reached but still below the target thresholds
		/// </summary>
		BottomedOut,
		/// <summary>
		/// No hardware available
		/// </summary>
		NoHardware,
		/// <summary>
		/// No change, frozen edit
		/// </summary>
		Frozen
	}

	/// <summary>
	/// List all non-RGB color space 3D graph types.
	/// </summary>
	public enum CIEtypes_3D
	{
		/// <summary>
		/// CIE uv color space
		/// </summary>
		uv,
		/// <summary>
		/// CIE xy color space
		/// </summary>
		xy,
		/// <summary>
		/// Uses CIE L*a*b* a,b but instated of as a 2D graph models as a slice through theodd L* cube having no length, but a height.
		/// </summary>
		ab,
		/// <summary>
		/// CIE L*u*v* space
		/// </summary>
		LUV,
		/// <summary>
		/// RGB stimulus space
		/// </summary>
		RGB_Stimulus,
		/// <summary>
		/// Linear Light RGB space
		/// </summary>
		RGB_Linear,
		/// <summary>
		/// CIE XYZ space
		/// </summary>
		XYZ,
		/// <summary>
		/// Listed after XYZ, so its ordinal is the last of the 3D types; inserting members above it
		/// renumbers it and any stored integer values.
		/// </summary>
		abRSS,
	}

	/// <summary>
	/// Enumeration for supporte CMS manipulations
	/// </summary>
	public enum CMS_CommandType
	{
		/// <summary>
		/// Perform function on RGB space
		/// </summary>
		RGB,
		/// <summary>
		/// Perform function on HSL space
		/// </summary>
		HSL
	}

	/// <summary>
	/// Commands that control the types of computed CMS data exchanged over the HW/SW interface.
	/// </summary>
	[Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
	public enum CCDCMSTypes
	{
		/// <summary>
		/// No CMS Data
		/// </summary>
		None,
		/// <summary>
		/// HSL data
		/// </summary>
		HS,
		/// <summary>
		/// Unlike HS, this carries the luminance component as well as hue and saturation.
		/// </summary>
		HSL,
		/// <summary>
		/// Serialized as the name "RGB" by StringEnumConverter, so renaming a member breaks stored
		/// JSON while reordering does not.
		/// </summary>
		RGB,
		/// <summary>
		/// Matrix-based CMS data; the name string, not the ordinal, is what persists.
		/// </summary>
		Matrix,
	}

	/// <summary>
	/// List of ways to display the DisplayControls used within a Calibration Mode (or most recently used)
	/// </summary>
	[Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
	public enum CCDDisplayControlTypes
	{
		/// <summary>
		/// Control is a slider
		/// </summary>
		Ranged,
		/// <summary>
		/// Control is numeric
		/// </summary>
		Numeric,
		/// <summary>
		/// Control is a set buttons representing possible option lists of true/false
		/// </summary>
		Bools,
		/// <summary>
		/// Control is a set of buttons for exclusive choices
		/// </summary>
		Enums,
		/// <summary>
		/// Control is a string
		/// </summary>
		String,
		/// <summary>
		/// Control is a button; it sits between String and Blank, so the ordinals of Blank and
		/// Hidden depend on this position.
		/// </summary>
		Button,
		/// <summary>
		/// Blank space
		/// </summary>
		Blank,
		/// <summary>
		/// Control is not to be shown
		/// </summary>
		Hidden
	}

	/// <summary>
	/// Sub types of charts and pages shown by the application
	/// </summary>
	public enum ChartSubType
	{
		/// <summary>
		/// Default value of the enum (ordinal 0), used where a chart has no sub type.
		/// </summary>
		NOSUBTYPE,
		/// <summary>
		/// The DE_ members select which colour difference formula a chart plots; DE_CUSTOM is
		/// distinct from the fixed formulas that follow.
		/// </summary>
		DE_CUSTOM,
		DE1976,
		DE1976_LAB,
		DE1994,
		DE2000,
		/// <summary>
		/// Named with 240 to match the ICtCp 240 variant exposed by calculation points, not the 720
		/// variant.
		/// </summary>
		DEICTCP_240,
		DEITP,
		DEUV,
		/// <summary>
		/// Maximum value chart; it sits between the difference charts and the DELTA ones, so the
		/// ordinal of every later member depends on this order.
		/// </summary>
		MAX,
		DELTAL,
		DELTAC,
		DELTAH,
		/// <summary>
		/// Members from here through SOURCESETTINGS and DISPLAYSETTINGS name settings pages rather
		/// than data charts.
		/// </summary>
		METERSETTINGS,
		DARKCAL,
		SOURCESETTINGS,
		DISPLAYSETTINGS,
		LUMINANCE,
		POINT,
		ABSOLUTE_POINT,
		/// <summary>
		/// Member names are mixed case here and in RGB_Linear, so code that matches on name strings
		/// must use the exact spelling.
		/// </summary>
		GammChart_PQ,
		PQ_Diff,
		JND,
		DE_JND,
		D_GSDF,
		JND_DDL,
		BRIGHTNESS,
		CONTRAST,
		/// <summary>
		/// These graph types mirror the names in CIEtypes_3D, but the two enums have different
		/// ordinals and cannot be cast into each other.
		/// </summary>
		UV,
		XY,
		AB,
		GAMUT_RINGS,
		LUV,
		XYZ,
		RGB_Linear,
		RGB_Stimulus,
		PRIMARIES,
		SECONDARIES_CYAN,
		SECONDARIES_MAGENTA,
		SECONDARIES_YELLOW,
		RGB_ADJUST,
		DISPLAYCONTROLS,
		CMS,
		CUBE_LUT,
		PROFILE_EDITOR,
		COLOR_EDITOR,
		REMOTE_EDITOR,
		ICC_Creator,
		OPTIONSETTINGS,
		MISCELLANEOUS,
		PREFERENCES,
		LICENSE,
		LOGGING,
	}

	/// <summary>
	/// Available color matching functions (observers)
	/// </summary>
	public enum ColorMatchingFunction
	{
		/// <summary>
		/// Order defines the ordinals; the first member is the default when no observer has been
		/// chosen.
		/// </summary>
		StandardObserver_2_Degree,
		StandardObserver_10_Degree,
		JuddAndVos_ModifiedCIE_2_Degree,
		CIE_170,
		CIE_170_Schanda_Csuti,
		CIE_2015_2_Degree,
		CIE_2015_10_Degree,
		Apple_CMF,
		/// <summary>
		/// No observer chosen yet.
		/// </summary>
		None,
	}

	/// <summary>
	/// Type of color tint control
	/// </summary>
	public enum ColorTintControlType
	{
		/// <summary>
		/// Type of tint control; None is the last member, not zero, so a default-initialised value
		/// is Y rather than None.
		/// </summary>
		Y,
		YRG,
		None,
	}

	/// <summary>
	/// Direction used to index a colorspace LUT
	/// </summary>
	public enum ColorspaceLUT_IndexDirection
	{
		/// <summary>
		/// Selects whether the LUT is indexed by the signal levels or by the measured values.
		/// </summary>
		ViaSignal,
		ViaMeasured,
	}

	/// <summary>
	/// Types of connections
	/// </summary>
	public enum ConnectionTypes
	{
		CalTables,
		NIST_Cert,
	}

	/// <summary>
	/// Spatial containment result
	/// </summary>
	public enum ContainmentType
	{
		/// <summary>
		/// The default value is Disjoint, so an uninitialised result reads as no overlap.
		/// </summary>
		Disjoint,
		Contains,
		Intersects,
	}

	/// <summary>
	/// Types of cube descriptions
	/// </summary>
	public enum CubeDescriptionTypes
	{
		/// <summary>
		/// Default value is a luminance ramp; WhiteOnly restricts the description to white.
		/// </summary>
		LuminanceRampType,
		WhiteOnly,
	}

	/// <summary>
	/// Spline types used for cube interpolation
	/// </summary>
	public enum CubeSplineType
	{
		/// <summary>
		/// Auto is the default, so an unset value leaves the choice of spline to the consumer.
		/// </summary>
		Auto,
		Basic,
		FixedGrid,
		NaturalNeighbor,
	}

	/// <summary>
	/// Continuity of a curve
	/// </summary>
	public enum CurveContinuity
	{
		Smooth,
		Step,
	}

	/// <summary>
	/// Behavior of a curve outside its key range
	/// </summary>
	public enum CurveLoopType
	{
		/// <summary>
		/// Constant is the default out-of-range behaviour.
		/// </summary>
		Constant,
		Cycle,
		CycleOffset,
		Oscillate,
		Linear,
	}

	/// <summary>
	/// Tangent types of a curve key
	/// </summary>
	public enum CurveTangent
	{
		/// <summary>
		/// Flat is the default tangent.
		/// </summary>
		Flat,
		Linear,
		Smooth,
	}

	/// <summary>
	/// Navigation commands for disc players
	/// </summary>
	public enum DVDCommands
	{
		/// <summary>
		/// Navigation commands sent to a disc player; order defines the ordinals.
		/// </summary>
		Menu,
		Up,
		Down,
		Left,
		Right,
		Next,
		Prev,
		Enter,
		Play,
		Pause,
		Stop,
	}

	/// <summary>
	/// Formats data can be exported to
	/// </summary>
	public enum DataExportFormat
	{
		/// <summary>
		/// Matches ICalDataExportFormat.Format, which reports one of these values for each export
		/// format.
		/// </summary>
		CSV,
		Excel,
		JSON,
	}

	/// <summary>
	/// Various orientations for data extracted by context and possibly exported
	/// </summary>
	public enum DataOrientations
	{
		/// <summary>
		/// Data is to be extracted as rows
		/// </summary>
		Rows,
		/// <summary>
		/// Data is to be extracted as columns
		/// </summary>
		Columns
	}

	/// <summary>
	/// Type of property value that provides data to the calibration context
	/// </summary>
	public enum DataFieldTypes
	{
		/// <summary>
		/// String/Regular Data,
		/// </summary>
		StringField,
		/// <summary>
		/// Double/Float Data,
		/// </summary>
		DoubleField,
		/// <summary>
		/// Label table or multi object complex datatype
		/// </summary>
		MultiObjField,
		/// <summary>
		/// Sort of precluded by enumerated type data, but useful to have a bool type in there as well
		/// </summary>
		BoolField,
		String = StringField,
		Numeric = DoubleField,
		MultipleValue = MultiObjField,
		Bool = BoolField,
		BoolValue = BoolField
	}

	/// <summary>
	/// Type of Meter to Display Hardware IO
	/// </summary>
	public enum DisplayCommandTypes
	{
		/// <summary>
		/// Simple command to set the Wintel monitor or meter.  A walk through the most common commands
		/// </summary>
		SetGrayscaleSingle,
		/// <summary>
		/// Simple command to set a single Gamut RGB for the disply or monitor.  Float values are used to improve precision because of the allowance of values outside of the display gamut
		/// </summary>
		SetGamutSingle,
		/// <summary>
		/// Creata a new pattern with this set of IO commands
		/// </summary>
		PushData,
		/// <summary>
		/// Execute full calibration command on the display.
		/// </summary>
		FullGrayscaleCal,
		/// <summary>
		/// start a full Gamut RGB for the disply
		/// </summary>
		FullGamutCal,
		/// <summary>
		/// Full cube calibration; CGTCubeCal is the CGT (ULUT) variant.
		/// </summary>
		FullCubeCal,
		CGTCubeCal,
		/// <summary>
		/// Open up the calibration software up the cut and gain controls of a Wintel display.
		/// </summary>
		CutsAndGains,
		/// <summary>
		/// Used to target TargetingLuminance 
		/// </summary>
		LuminanceTarget,
		/// <summary>
		/// Used by the ManualContext to command updates as a final push after it cannot communicate each display control change by database updates.
		/// </summary>
		CommitUpdates,
		/// <summary>
		/// Used by the ActiveSpaceContext to push the tpp optimized matrix to the video card upon verification.
		/// </summary>
		CreateICC,
	}

	/// <summary>
	/// Display device/bus types to be used in calibration as HW interfaces
	/// </summary>
	public enum DisplayControlTypes
	{
		/// <summary>
		/// Control is a slider
		/// </summary>
		Ranged,
		/// <summary>
		/// Control is numeric
		/// </summary>
		Numeric,
		/// <summary>
		/// Control is a set buttons representing possible option lists of true/false
		/// </summary>
		Bools,
		/// <summary>
		/// Control is a set of buttons for exclusive choices
		/// </summary>
		Enums,
		/// <summary>
		/// Control is a string
		/// </summary>
		String,
		/// <summary>
		/// Mirrors CCDDisplayControlTypes member for member but has no JSON string converter, so
		/// its values serialize as integers.
		/// </summary>
		Button,
		/// <summary>
		/// Blank space
		/// </summary>
		Blank,
		/// <summary>
		/// Control is not to be shown
		/// </summary>
		Hidden
	}

	/// <summary>
	/// Indicates that a check with the current specified gamma option was found to produce occurances of non montonicity and needs a adjusted gamut targeting to be eliminated.
	/// </summary>
	internal enum GammaFailureType
	{
		/// <summary>
		/// There were one or more occurances of non montonicity for the specified gamma.
		/// </summary>
		Nonmonotonic
	}

	/// <summary>
	/// HDR metadata modes
	/// </summary>
	public enum HDRMetadataModes
	{
		/// <summary>
		/// NoMetadata is the default; the DV_ members choose a Dolby Vision mode.
		/// </summary>
		NoMetadata,
		DV_RGB_Tunneling,
		DV_Perceptual,
		DV_Absolute,
		DV_Relative,
	}

	/// <summary>
	/// Components of the HSB color model
	/// </summary>
	public enum HSB
	{
		/// <summary>
		/// Hue is ordinal 0, so a default value selects hue.
		/// </summary>
		Hue,
		Saturation,
		Brightness,
	}

	/// <summary>
	/// Indicated which component of a HSL color based calculation is necessaary when using a color based correction in calibration.
	/// </summary>
	public enum HSL_Channels
	{
		/// <summary>
		/// Hue channel
		/// </summary>
		Hue,
		/// <summary>
		/// Saturation channel
		/// </summary>
		Saturation,
		/// <summary>
		/// Luminance channel
		/// </summary>
		Luminance,
		/// <summary>
		/// All three channels - currently not really used till this new updated version to create triple duty color correction
		/// </summary>
		All,
	}

	/// <summary>
	/// Connection state of a hardware device
	/// </summary>
	public enum HardwareConnectionStatus
	{
		/// <summary>
		/// ConnectedOK is the default, so an uninitialised status reads as connected.
		/// </summary>
		ConnectedOK,
		NotLicense,
		NotFound,
		ActivationRequired,
		ConnectedNotCompatible,
		/// <summary>
		/// The device did not connect.
		/// </summary>
		Failure,
		Success = ConnectedOK,
		Connected = ConnectedOK,
		SUCCESSFUL = ConnectedOK,
		Fail = Failure,
	}

	/// <summary>
	/// Types of ICC profiles
	/// </summary>
	public enum ICC_Types
	{
		/// <summary>
		/// Matrix profile or a profile built from measured patterns.
		/// </summary>
		Matrix,
		PATTERNS,
	}

	/// <summary>
	/// ICC profile versions
	/// </summary>
	public enum ICC_Versions
	{
		/// <summary>
		/// Values are fixed to the ICC major version numbers, so an integer cast gives 2 or 4
		/// directly.
		/// </summary>
		ICC_v2 = 2,
		ICC_v4 = 4,
	}

	/// <summary>
	/// Used for value types that provide their own Formatter and ValueAsString infrastructure.  Typically used for UnitChart types and BoolField
	/// </summary>
	public interface IFieldValue : System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// see <see cref="DataFieldTypes"/>
		/// </summary>
		DataFieldTypes ValueType { get; }
		/// <summary>
		/// Implemeting ToolTip
		/// </summary>
		String FieldToolTip { get; set; }
		/// <summary>
		/// Read only field
		/// </summary>
		bool ReadOnly { get; }
		/// <summary>
		/// The String representation of the unincluding or displayed value
		/// </summary>
		string ValueAsString { get; set; }
		/// <summary>
		/// Used for rounding numeric values.  Not Implemented, use a formatter.
		/// </summary>
		int Precision { get; set; }
		/// <summary>
		/// valid types are Func (T of <see cref="IColorDefinition"/>) or a <see cref="IValueConverter"/>.
		/// </summary>
		object Formatter { get; set; }
	}

	/// <summary>
	/// Same as IFieldValue, but with the exception that the Display value is drawn from the source field itself.  Could be further enhanced by creating an interface to solve the idToDisplay problem
	/// </summary>
	public interface IFieldValueFromList : IFieldValue {
		/// <summary>
		/// Items the displayed value is drawn from.
		/// </summary>
		System.Collections.IEnumerable ValueItemsSource { get; }
		/// <summary>
		/// DisplayMemberPath and ValueMemberPath name the item properties used for the shown text
		/// and the stored value.
		/// </summary>
		string DisplayMemberPath { get; set; }
		string ValueMemberPath { get; set; }
		/// <summary>
		/// Filter applied to ValueItemsSource; it is typed as object.
		/// </summary>
		object SourceListFilter { get; set; }
		/// <summary>
		/// Type of the items in ValueItemsSource.
		/// </summary>
		Type ListItemType { get; set; }
	}
}
