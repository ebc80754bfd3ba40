/*
 * Declares enums that name source, meter, option and workflow actions, along with layout, report,
 * license and UI settings, plus one small struct for load status. Except in LicenseTypes, no
 * member has an explicit value. Each member therefore takes its position from zero in declaration
 * order, and inserting or reordering members shifts the number of every member that follows.
 */
namespace CalMAN_Workflow
{
    public enum Reference
    {
        Relative,
        Absolute,
    }

    /// <summary>
    /// The four action enums are separate types that reuse names. SetProperty is 10 here but 35 in
    /// MeterActions, so converting one action enum to another by number does not keep the name.
    /// </summary>
    public enum SourceActions
    {
        NOACTION,
        NEXT,
        PATTERN,
        PATTERN_SYNC,
        SET_HDR_MODE,
        PREVIOUS,
        FIRST,
        LAST,
        HIDE,
        SYNC,
        SetProperty,
        DisconnectAll,
    }

    /// <summary>
    /// NOACTION is 0, the value of an unset field, and the last member, DisconnectAll, is 36.
    /// </summary>
    public enum MeterActions
    {
        NOACTION,
        READALL,
        READCONTINUOUS,
        READGAMUT,
        READGRAYSCALE,
        READGAMUTLUMINANCE,
        READGAMUTSATURATION,
        READCOLORCHECKER,
        READSPECTRUM,
        READSINGLE,
        READSINGLEGRAYSCALE,
        READSINGLEGAMUT,
        READGAMUTLUMINANCESINGLE,
        READGAMUTSATURATIONSINGLE,
        READCOLORCHECKERSINGLE,
        READCUBEALL,
        READCUBERAMP,
        READCUBESINGLE,
        READUNIFORMITYALL,
        READ_ANSI_ALL,
        READ_ANSI_Quadrant,
        ReadUniformityQuadrant,
        READUNIFORMITYSINGLE,
        READSINGLESPECTRUM,
        READAMBIENT_Y_ONLY,
        READAMBIENT,
        ReadNativeWhitepoint,
        SETGAMUT,
        SETGRAYSCALE,
        READLUMINANCE,
        READMULTIPLE_Minutes,
        READ_WARMUP,
        WAIT,
        STOP,
        BLACKREAD,
        SetProperty,
        DisconnectAll
    }

    /// <summary>
    /// This enum has no NOACTION member, so an unset field of this type reads as
    /// SetTargetBlackToAmbientRatio, the member at 0.
    /// </summary>
    public enum OptionActions
    {
        SetTargetBlackToAmbientRatio,
        LoadTargetsFromWorkstation,
        ExportTargets,
        ImportTargets,
        EditTargets,
        AutoCreateCustomTargets,
        SetUseMeasuredWhite,
        SetUseTargetWhite,
        SetProperty,
        SetHistoryCount
    }

    public enum WorkflowActions
    {
        NOACTION,
        NEXT,
        PREVIOUS,
        NextTab,
        PreviousTab,
        NAMED,
        LOAD,
        Load_Report,
        SAVE_DATA,
        SAVE_DATA_NOPROMPT,
        CLEAR_DATA,
        SAVE_WORKFLOW,
        GENERATE_REPORT,
        EXPORT_SKY_CDF,
        NEXT_WORKSTATION_DISPLAY,
        GET_LAYOUT_HELP,
        SET_APP_MODE,
        TOGGLE_DESIGN_MODE,
        SetUserField,
        DisconnectAll,
    }

    public enum ImageCompressionScheme
    {
        None,
        PNG
    }

    public enum WindowDisplayModes
    {
        Workflow,
        Report,
        CustomerDB
    }

    /// <summary>
    /// TextAlignment, WindowState and Orientation share names with framework types. Inside this
    /// namespace, an unqualified use resolves to these enums before any type brought in by a using
    /// directive at file level.
    /// </summary>
    public enum TextAlignment
    {
        Left,
        Right,
        Center,
        Justify
    }

    public enum WindowState
    {
        Normal,
        Minimized,
        Maximized
    }

    public enum Orientation
    {
        Horizontal,
        Vertical
    }

    public enum LoaderFiles
    {
        BRANDINFO,
        PRINTINFO,
        CONNECTIONS
    }

    public enum LinkActions
    {
        NOACTION
    }

    /// <summary>
    /// These numbers are independent of MeterActions: METER_READGAMUT is 5 here, while
    /// MeterActions.READGAMUT is 3.
    /// </summary>
    public enum WorkflowImageTypes 
    {
        USER_DEFINED,
        BUTTON_DEFAULT,
        EMPTY_LEFT,
        EMPTY_RIGHT,
        METER_READALL,
        METER_READGAMUT,
        METER_READGRAYSCALE,
        METER_READSPECTRUM,
        METER_READCONTINUOUS,
        METER_READSINGLE,
        METER_READSINGLEGRAYSCALE,
        METER_READSINGLEGAMUT,
        METER_READSINGLESPECTRUM,
        METER_STOP,
        HELP,
        DISPLAY_COMMIT,
        DISPLAY_AUTOCAL,
        WORKFLOW_NEXT,
        WORKFLOW_PREVIOUS,
        COMPANY_LOGO,
        MISSING_IMAGE,
        NO_IMAGE,
    }

    public enum ReportPageSizes
    {
        Letter,
        Letter_Landscape,
        A4,
        A4_Landscape
    }

    /// <summary>
    /// None is last, at 4, so an unset LabelPosition reads as Left, not None.
    /// </summary>
    public enum LabelPosition
    {
        Left,
        Top,
        Right,
        Bottom,
        None
    }

    public enum ScalingTypes
    {
        ShrinkToFit,
        FixedSize,
        ShrinkToHeight,
        ShrinkToWidth,
        MultiLineShrinkToHeight,
        NoScaling
    }

    public enum LicenseState
    {
        Enabled,
        Disabled,
        Inherited
    }

    /// <summary>
    /// The values are explicit and not in declaration order. Base is 99 and Compound is 100, so
    /// ordering by number puts Base before Compound. No member is 0, so an unset field holds 0,
    /// which Enum.IsDefined rejects and ToString prints as "0".
    /// </summary>
    public enum LicenseTypes
    {
        AddOn = 1,
        Client = 2,
        Compound = 100,
        Base = 99,
    }

    public enum WorkflowSaveRestoreTypes
    {
        WorkflowOnly,
        WorkflowAndData,
        WorkflowCopyPate,
        CustomerDBNew,
        Template,
        WIZARD_SAVE
    }

    public enum XML_LayoutType
    {
        Layout,
        Report,
    }

    public enum XML_DataHistoryType
    {
        DataHistory,
        ReportPage,
    }

    /// <summary>
    /// Layout is the only member, so every WorkflowLoadState, including an unset one, is Layout.
    /// </summary>
    public enum WorkflowLoadState
    {
        Layout
    }

    public enum PatternWindowTypes
    {
        RGB,
        Brightness,
        Gradient,
        Tint,
        Image,
        BrightnessRamp,
        CCRA,
        ANSI,
    }

    public enum SidePanelType
    {
        PROPERTIES,
        SETTINGS,
        HELP,
    }

    public enum ReportRequestType
    {
        Print,
        SaveToPDF,
        UserDefinedWithUI
    }

    public enum PreferencesPanelModes
    {
        WorkflowBasic,
        WorkflowAdvanced,
        AppColor,
        AppPref,
    }

    public enum ProfilerRun
    {
        Target,
        Reference,
        Both,
        Validate,
    }

    public enum ProfileModeChangePromptResult
    {
        Reset,
        New,
        Cancel,
    }

    public enum LogicalOperators
    {
        And,
        Or,
    }

    public enum TrackerType
    {
        Workflow,
        Report,
    }

    public enum LayoutButtonModes
    {
        Toolbar_Full,
        NoSpecialtyPatterns,
        StandardButtonsOnly,
        NavOnly,
        NoToolbar
    }

    /// <summary>
    /// Pairs a load state with a status text as public mutable fields. As a struct it is copied on
    /// assignment, and its default has State Layout and a null WorkflowMessage.
    /// </summary>
    public struct WorkflowLoadStateMessage
    {
        public WorkflowLoadState State;
        public string WorkflowMessage;
    }
}
