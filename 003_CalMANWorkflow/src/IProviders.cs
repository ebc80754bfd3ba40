/*
 * Defines contracts through which workflow code reaches view models, dialogs and UI services
 * without naming their concrete classes. IUI_Provider acts as the factory: its New methods return
 * dialog interfaces. Each of those interfaces declared here offers a Windows Forms ShowDialog plus
 * properties holding its input or outcome. The small data-context interfaces each expose one view
 * model, and several interfaces extend INotifyPropertyChanged so implementers can report changes
 * to their properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cal.CalDB;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// All four members are read-only. The INotifyPropertyChanged base lets an implementer announce
    /// when any of them changes, since none has a setter.
    /// </summary>
    public interface IDataProviderPropSource : INotifyPropertyChanged
    {
        CalAppContext TheAppContext { get; }
        bool IsInReport { get; }
        IContextInfo ChildCalContext { get; }
        TemporaryCalibration CalibrationSessionInfo { get; }
    }

    public interface IDisc_IR_EditorDataContext 
    {
        Disc_IR_EditorVM DiscEditorVM { get;}
    }

    public interface IDisplayMatchingDataContext
    {
        DisplayMatchingVM MatchingVM { get; }
    }

    public interface IGamutTargetDataContext 
    {
        GamutTargetEditorVM GamutVM { get; }
    }

    public interface IHardwaresStatusUI
    {
        void SetFlyOut(HardwareFlyoutType newFlyOutType);
    }

    public interface IHasChartStyle
    {
        ChartStyleProperty ChartStyleProp { get; }
    }

    public interface IHelpContent : INotifyPropertyChanged
    {
        HelpContentType ContentType { get; }
        Byte[] RTF_File { get; set; }
        HelpContent_ElementBase_XML GetHelpSaveData();
    }

    public interface ILicenseSettingsDataContext
    {
        ChildWindowBaseVM LicenseContext { get; }
    }


    public interface ILockerProperty
    {
        bool IsLocked { get; set; }
    }

    public interface ILoggingDataContext 
    {
        LoggingVM LogVM { get; }
    }

    public interface ILogicActionCreator
    {
        System.Windows.Forms.DialogResult ShowDialog();
        ActionLogicBaseProperty ActionProperty { get; set; }
    }

    /// <summary>
    /// Every instance, including what Copy returns, is IDisposable, so code that keeps one must
    /// also arrange its Dispose call. IsTrue has no setter, so only the implementer decides its
    /// value.
    /// </summary>
    public interface ILogicComponent : INotifyPropertyChanged, IDisposable 
    {
        bool IsTrue { get; }
        ChildWindowSavedProperty GetSavedPropertyNode();
        void ReEval();
        ILogicComponent Copy();
    }

    public interface ILutRetargetWindow
    {
        System.Windows.Forms.DialogResult ShowDialog();
    }

    public interface IMainUI
    {
        IConfingPanel ConfigPanel { get; }
        SidePanelType RightPanelType { get; set; }
        void ShowMenuPanel(bool pin);        
        void ShowPropertiesPanel(bool pin);       
        void CloseLeftPanel();
        void CloseRightPanel();
    }

    public interface IMeterProfilerDataContext 
    {
        MeterProfilerVM ProfilerVM { get; }
    }

    /// <summary>
    /// The editor and the ILogicComponent from RetrieveFinalStatement are both IDisposable, so each
    /// needs its own Dispose call.
    /// </summary>
    public interface IPassFailStatementEditor : IDisposable 
    {
        System.Windows.Forms.DialogResult ShowDialog();
        ILogicComponent RetrieveFinalStatement();
    }

    /// <summary>
    /// All members are get-only, so a consumer learns of new values, such as a changed
    /// CurrentPattern, only through PropertyChanged.
    /// </summary>
    public interface IPatternControlContainer : INotifyPropertyChanged
    {
        CheckBoxProperty ExpandLevelsProp { get; }
        CheckBoxProperty IsForCalibration { get; }
        ISourcePattern CurrentPattern { get; }
        PatternWindowTypes PatternWindowType { get; }
        IOptions GamutOptions { get; }
        PatternAdaptive3D_Spline CurrentVirtualLUT { get; }
        bool UseICC { get; }
        HDRMetadataModes MetadataMode { get; }
    }

    public interface IPreferencesDataContext 
    {
        OptionsSettingsVM PrefsVM { get; }

    }

    public interface IProfileModeChangePrompt
    {
        System.Windows.Forms.DialogResult ShowDialog();
        ProfileModeChangePromptResult PromptResult { get; }
    }

    public interface IPromptTitleConfirm
    {
        object DataContext { get; set; }
        System.Windows.Forms.DialogResult ShowDialog();
    }

    public interface IReportImportWindow
    {
        List<XML_Layout> Reports { get; set; }
        XML_Layout SelectedReport { get; set; }
        bool ImportReport { get; }
        System.Windows.Forms.DialogResult ShowDialog();
    }

    public interface IReportSourcesEditor
    {
        ReportSourcesManager SourcesManager { get; }
        System.Windows.Forms.DialogResult ShowDialog();
    }

    public interface IRunTypeProvider 
    {
        RunTypeProperty RunTypeProp { get; }
    }

    public interface ISeriesColorBindInfo
    {
        IBrushInfo GetBrush(MeasureDataPoint refPoint, ChartStyle chartStyle);
    }

    public interface ISourceSelector
    {
        System.Windows.Forms.DialogResult ShowDialog();
        Layout SelectedLayout { get; set; }
        DataHistory SelectedHistory { get; set; }
        ObservableCollection<ContextWithLocation> SelectedContexts { get; }
    }

    /// <summary>
    /// Acts as the factory and service point for the UI. The New methods return dialog and window
    /// interfaces, and the remaining members handle the cursor, the main and hardware windows,
    /// image conversion and shutdown.
    /// </summary>
    public interface IUI_Provider
    {
        IWorkflowStatusSplash NewWorkflowSplash();
        IUserFieldEditor NewUserFieldEditor();
        IReportSourcesEditor NewReportSourcesEditor(ReportSourcesManager manager);
        ISourceSelector NewSourceSelector(Workflow parentWorkflow, IContextInfo[] selectedContexts, DataSourceMode selectMode);
        IReportImportWindow NewReportImportWindow();
        IPromptTitleConfirm NewPromptTitleConfirm();
        IWorkflowImageEditor NewWorkflowImageEditor(WorkflowBase workflowParent);
        IPassFailStatementEditor NewPassFailStetementEditor(ILogicComponent statement, ChildWindowBaseVM statementContext);
        IDataExportTool NewDataExportTool(DataHistory history, CalAppContext context);
        IActionCreator NewActionCreator(CalAppContext appContext, string actionString);
        ILogicActionCreator NewLogicActionCreator();
        IAutoCalSetupWindow NewAutoCalSetupWindow(MasterAutoCalSetting settings);
        IProfileModeChangePrompt NewProfileModeChangePrompt();
        ILutRetargetWindow NewLutRetargetWindow(RetargetLUTSettings settings);

        void SetApplicationCursor(System.Windows.Forms.Cursor cursor);
        System.Windows.Forms.Cursor GetApplcationCursor();
        IMainUI MainWindow { get; }
        IHardwaresStatusUI HardwareUI { get; }

        /// <summary>
        /// Follows the Try pattern: the bool reports success. As C# requires, the implementation
        /// must assign both out values on every return, including when it returns false.
        /// </summary>
        bool GetDefaultImage(WorkflowImageTypes imageType, out Byte[] imageData, out string name);
        /// <summary>
        /// Images cross this interface as byte arrays or as object. ConvertToUI_Image and
        /// ConvertBitmapToNativeImage produce an untyped image object, and ConvertUI_ImageToBytes
        /// turns one back into bytes, so only the implementation knows the object's real type.
        /// </summary>
        object ConvertToUI_Image(Byte[] imageData);
        object ConvertBitmapToNativeImage(System.Drawing.Bitmap image);
        byte[] ConvertUI_ImageToBytes(object nativeImage);

        bool ShutDownUI();

    }

    public interface IUserFieldEditor 
    {
        IUserFieldSource DataContext { get; set; }
        System.Windows.Forms.DialogResult ShowDialog();
    }

    public interface IUserFieldSource
    {
        WorkflowUserFields UserFieldSource { get; }
    }

    /// <summary>
    /// Key and Value are settable, while ValueType and IsReadOnly are get-only, so the type and the
    /// read-only flag come from the implementer.
    /// </summary>
    public interface IUserFields : INotifyPropertyChanged
    {
        string Key { get; set; }
        string Value { get; set; }
        DataFieldTypes ValueType { get; }
        bool IsReadOnly { get; }
    }

    public interface IVisibilityWorkflowComponent  : INotifyPropertyChanged
    {
        VisibilityBoolLogicProperty VisibilityProp { get; }
        bool HasVisibleChildren { get; }
    }

    /// <summary>
    /// This interface has no access modifier, so it is internal to its assembly, unlike the public
    /// interfaces around it. calContext is read-only, while LegendColor can be set.
    /// </summary>
    interface IWorkflowContextSource
    {
        IContextInfo calContext { get; }
        System.Drawing.Color LegendColor { get; set; }
    }

    public interface IWorkflowImageEditor 
    {
        System.Windows.Forms.DialogResult ShowDialog();
    }

    /// <summary>
    /// SetWork takes a DoWorkEventHandler, the BackgroundWorker handler type, together with its
    /// argument and restore type. CompletedSuccessfully is nullable, giving it a third state, null,
    /// apart from true and false.
    /// </summary>
    public interface IWorkflowStatusSplash
    {
        string Status { get; set; }
        void SetWork(System.ComponentModel.DoWorkEventHandler workHandler, object arg, WorkflowSaveRestoreTypes restoreType);
        System.Windows.Forms.DialogResult ShowDialog();
        bool? CompletedSuccessfully { get; }
        bool ClearedPreviousWorkflow { get; set; }
    }

    /// <summary>
    /// Every member has a setter, so the title, saved property list and help content can all be
    /// both read and replaced through this interface.
    /// </summary>
    public interface IWorklfowComponent_XML
    {
        string Title { get; set; }
        List<ChildWindowSavedProperty> Properties { get; set; }
        HelpContent_ElementBase_XML Help { get; set; }
    }

    public interface I_DDC_Provider
    {
        DisplayControlWrapper DDC_VM { get; }
    }

    public interface IiccCreatorDataContext
    {
        ICC_CreatorVM ICC_VM { get; }
    }
}
