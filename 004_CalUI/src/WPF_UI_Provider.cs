using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Cal.CalIO;
using CalMAN_Workflow;

namespace CalUI
{
    /// <summary>
    /// The workflow's UI provider for this program: creates its WPF dialogs, converts images, and
    /// gives the main window once the splash screen has built it.
    /// </summary>
    public class WPF_UI_Provider : IUI_Provider
    {
        private Window1 mainUI;
        private System.Windows.Forms.Cursor applicationCursor = System.Windows.Forms.Cursors.Default;

        public void SetMainUI(Window1 mainWindow)
        {
            mainUI = mainWindow;
        }

        public IMainUI MainWindow { get { return mainUI; } }

        public IHardwaresStatusUI HardwareUI { get { return mainUI; } }

        public IWorkflowStatusSplash NewWorkflowSplash() { return new WorkflowStatusSplash(); }

        public IUserFieldEditor NewUserFieldEditor() { return new UserFieldEditor(); }

        public IReportSourcesEditor NewReportSourcesEditor(ReportSourcesManager manager) { return new ReportSourcesEditor(manager); }

        public ISourceSelector NewSourceSelector(Workflow parentWorkflow, IContextInfo[] selectedContexts, DataSourceMode selectMode)
        {
            return new SourceSelector(parentWorkflow, selectedContexts, selectMode);
        }

        public IReportImportWindow NewReportImportWindow() { return new ReportImportWindow(); }

        public IPromptTitleConfirm NewPromptTitleConfirm() { return new PromptTitleConfirm(); }

        public IWorkflowImageEditor NewWorkflowImageEditor(WorkflowBase workflowParent) { return new WorkflowImageEditor(workflowParent); }

        public IPassFailStatementEditor NewPassFailStetementEditor(ILogicComponent statement, ChildWindowBaseVM statementContext)
        {
            return new PassFailStatementEditor(statement, statementContext);
        }

        public IDataExportTool NewDataExportTool(DataHistory history, CalAppContext context) { return new DataExportTool(history, context); }

        public IActionCreator NewActionCreator(CalAppContext appContext, string actionString) { return new ActionCreator(appContext, actionString); }

        public ILogicActionCreator NewLogicActionCreator() { return new LogicActionCreator(); }

        public IAutoCalSetupWindow NewAutoCalSetupWindow(MasterAutoCalSetting settings) { return new AutoCalSetupWindow(settings); }

        public IProfileModeChangePrompt NewProfileModeChangePrompt() { return new ProfileModeChangeWindow(); }

        public ILutRetargetWindow NewLutRetargetWindow(RetargetLUTSettings settings) { return new LutRetargetWindow(settings); }

        /// <summary>
        /// The wait cursor shows over the whole application; any other cursor clears the override.
        /// </summary>
        public void SetApplicationCursor(System.Windows.Forms.Cursor cursor)
        {
            applicationCursor = cursor;
            Application.Current.Dispatcher.Invoke(new Action(() =>
                Mouse.OverrideCursor = cursor == System.Windows.Forms.Cursors.WaitCursor ? Cursors.Wait : null));
        }

        public System.Windows.Forms.Cursor GetApplcationCursor()
        {
            return applicationCursor;
        }

        /// <summary>
        /// The built-in image of a type is the brand image named after it.
        /// </summary>
        public bool GetDefaultImage(WorkflowImageTypes imageType, out byte[] imageData, out string name)
        {
            imageData = null;
            name = null;
            string path = Util.GetBrandImage(imageType.ToString());
            if (path.Length == 0 || !File.Exists(path))
                return false;
            imageData = File.ReadAllBytes(path);
            name = Path.GetFileName(path);
            return true;
        }

        public object ConvertToUI_Image(byte[] imageData)
        {
            if (imageData == null)
                return null;
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = new MemoryStream(imageData);
            image.EndInit();
            image.Freeze();
            return image;
        }

        public object ConvertBitmapToNativeImage(System.Drawing.Bitmap image)
        {
            return image == null ? null : Util.BitmapSource(image);
        }

        public byte[] ConvertUI_ImageToBytes(object nativeImage)
        {
            BitmapSource source = nativeImage as BitmapSource;
            if (source == null)
                return null;
            using (MemoryStream stream = new MemoryStream())
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(source));
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

        public bool ShutDownUI()
        {
            Application.Current.Dispatcher.Invoke(new Action(() => Application.Current.Shutdown()));
            return true;
        }
    }
}
