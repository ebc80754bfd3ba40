using System;
using System.Windows.Forms;
using System.Drawing;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// This interface defines the way the workflow platform can interact with the UI.
    /// Implement this interface to connect your UI to the workflow
    /// </summary>
    public abstract class UI_Provider
    {
        /// <summary>
        /// This class holds only static members and is never instantiated. Each member forwards to
        /// Provider, so Provider must be assigned before any of them is used, or each call throws
        /// NullReferenceException.
        /// </summary>
        public static IUI_Provider Provider { get; set; }

        /// <summary>
        /// Call this function to get your own implemenatation of a new workflow splash screen
        /// </summary>
        public static IWorkflowStatusSplash NewWorkflowSplash()
        {
            return Provider.NewWorkflowSplash();
        }
        /// <summary>
        /// Calls this function to get your own implimemntaion for a new user field editor
        /// </summary>
        /// <returns></returns>
        public static IUserFieldEditor	NewUserFieldEditor()
        {
            return Provider.NewUserFieldEditor();
        }
        /// <summary>
        /// Call this function to get you own implimetatnion of the report sources editor
        /// </summary>
        /// <param name="manager"></param>
        /// <returns></returns>
        public static IReportSourcesEditor	NewReportSourcesEditor(ReportSourcesManager	manager)
        {
            return Provider.NewReportSourcesEditor(manager);
        }
        /// <summary>
        /// Call this function to get your own implimentaio of the source selector window
        /// </summary>
        /// <returns></returns>
        public static	ISourceSelector	NewSourceSelector(Workflow parentWorkflow,
                                                         IContextInfo[]	selectedContexts,
                                                         DataSourceMode selectMode)
        {
            return Provider.NewSourceSelector(parentWorkflow, selectedContexts, selectMode);
        }

        /// <summary>
        /// This function will show the report import window
        /// </summary>
        /// <returns></returns>
        public static IReportImportWindow NewReportImportWindow()
        {
            return Provider.NewReportImportWindow();
        }
        /// <summary>
        /// Call this function to get new dialog that will allow users to edit the title of a given context
        /// </summary>
        /// <returns></returns>
        public  static IPromptTitleConfirm NewPromptTitleConfirm()
        {
            return Provider.NewPromptTitleConfirm();
        }
        public static IWorkflowImageEditor NewWorkflowImageEditor(WorkflowBase workflowParent)
        {
            return Provider.NewWorkflowImageEditor(workflowParent);
        }


        public static void SetApplicationCursor(Cursor cursor)
        {
            Provider.SetApplicationCursor(cursor);
        }

        public static Cursor GetApplicationCursor()
        {
            return Provider.GetApplcationCursor();
        }

        public static IPassFailStatementEditor NewPassFailStetementEditor(ILogicComponent statement,
                                                                          ChildWindowBaseVM	statementContext)
        {
            return Provider.NewPassFailStetementEditor(statement, statementContext);
        }


        /// <summary>
        /// The return value and both out values come straight from the provider. No defaults are
        /// added here.
        /// </summary>
        public static bool GetDefaultImage(WorkflowImageTypes imageType, out Byte[] imageData, out string name)
        {
            return Provider.GetDefaultImage(imageType, out imageData, out name);
        }

		/// <summary>
        /// This function will generate a new data export tool for the given data history
        /// </summary>
        /// <returns></returns>
        public static IDataExportTool	NewDataExportTool(DataHistory history, CalAppContext context)
        {
            return Provider.NewDataExportTool(history, context);
        }

		public static IActionCreator	NewActionCreator(CalAppContext context, String currentString)
        {
            return Provider.NewActionCreator(context, currentString);
        }
        public static ILogicActionCreator NewLogicActionCreator()
        {
            return Provider.NewLogicActionCreator();
        }
        /// <summary>
        /// Call this function to get an implementation of a prompt used to notify
        /// the user that their app settings will be changed when they click on mode change
        /// </summary>
        /// <returns></returns>
        public static	IProfileModeChangePrompt	NewProfileModeChangePrompt()
        {
            return Provider.NewProfileModeChangePrompt();
        }



		/// <summary>
        /// Call this function to get an the auto calibration setup window
        /// </summary>
        /// <returns></returns>
        public static	IAutoCalSetupWindow	NewAutoCalSetupWindow(MasterAutoCalSetting settings)
        {
            return Provider.NewAutoCalSetupWindow(settings);
        }

		            /// <summary>
        /// Call this function to get an the LUT setup window
        /// </summary>
        /// <returns></returns>
        public static	ILutRetargetWindow	NewLutRetargetWindow(RetargetLUTSettings settings)
        {
            return Provider.NewLutRetargetWindow(settings);
        }


		/// <summary>
        /// Call this function to get a main UI object
        /// </summary>
        /// <returns></returns>
        public static	IMainUI	MainWindow
        {
            get
            {
                // Read from Provider on every access, so replacing Provider changes what this
                // returns.
                return Provider.MainWindow;
            }
        }
        /// <summary>
        /// Call this function to control the hardware UI
        /// </summary>
        /// <returns></returns>
        public static	IHardwaresStatusUI	HardwareUI
        {
            get
            {
                return Provider.HardwareUI;
            }
        }
        /// <summary>
        /// Call this function to translate byte data into a UI Image
        /// </summary>
        /// <param name="imageData"></param>
        /// <returns></returns>
        public static object	ConvertToUI_Image(byte[] imageData)
        {
            // Images are passed as object, so callers do not depend on the UI's image type. The
            // next two methods convert in the other directions.
            return Provider.ConvertToUI_Image(imageData);
        }
        /// <summary>
        /// Call this function to translate a system.drawing.bitmap into a UI object
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static	object	ConvertBitmapToNativeImage(Bitmap image)
        {
            return Provider.ConvertBitmapToNativeImage(image);
        }
        /// <summary>
        /// Call this function to convert an image into bytes
        /// </summary>
        /// <param name="nativeImage"></param>
        /// <returns></returns>
        public static	Byte[]	ConvertUI_ImageToBytes(object nativeImage)
        {
            return Provider.ConvertUI_ImageToBytes(nativeImage);
        }
        /// <summary>
        /// Call this function to shutdwon the ui, nicely
        /// </summary>
        /// <returns></returns>
        public static	bool	ShutDownUI()
        {
            // Returns whatever the provider reports for the shutdown.
            return Provider.ShutDownUI();
        }
    }
}
