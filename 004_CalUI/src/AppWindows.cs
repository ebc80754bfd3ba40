using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Cal.CalIO;
using CalMAN_Workflow;

namespace CalUI
{
    /// <summary>
    /// A modal window around one editor control, owned by the main window; the editor is reached
    /// through targetEditor.
    /// </summary>
    public class EditorAppWindow<TEditor> : Window where TEditor : FrameworkElement
    {
        public readonly TEditor targetEditor;

        public EditorAppWindow(string title, TEditor editor)
        {
            Title = title;
            Width = 800;
            Height = 600;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (Application.Current != null && Application.Current.MainWindow != this)
                Owner = Application.Current.MainWindow;
            targetEditor = editor;
            Content = editor;
        }
    }

    public class MeterProfileAppWindow : EditorAppWindow<MeterProfiler>
    {
        public MeterProfileAppWindow() : base("Meter Profiler", new MeterProfiler()) { }

        public MeterProfiler GetProfiler() { return targetEditor; }
    }

    public class PreferencesAppWindow : EditorAppWindow<Prefrences>
    {
        public PreferencesAppWindow() : base("Preferences", new Prefrences()) { }
    }

    public class LicensingAppWindow : EditorAppWindow<LicenseSettings>
    {
        public LicensingAppWindow() : base("Licensing", new LicenseSettings()) { }
    }

    public class LoggingAppWindow : EditorAppWindow<Logging>
    {
        public LoggingAppWindow() : base("Logging", new Logging()) { }
    }

    /// <summary>
    /// The levels editor of the loader's pattern levels: each level family of its configuration,
    /// and under it each of its levels (bit depth, video range, code values).
    /// </summary>
    public class LevelsEditorAppWindow : EditorAppWindow<TreeView>
    {
        public LevelsEditorAppWindow(Bootstrapper loader) : base("Levels", new TreeView())
        {
            MultiBinding levelText = new MultiBinding() { StringFormat = "{0} bit, video {1}: {2}" };
            foreach (string path in new[] { "BitDepth", "IsVideo", "PatternMaskString" })
                levelText.Bindings.Add(new Binding(path));
            FrameworkElementFactory level = new FrameworkElementFactory(typeof(TextBlock));
            level.SetBinding(TextBlock.TextProperty, levelText);
            FrameworkElementFactory family = new FrameworkElementFactory(typeof(TextBlock));
            family.SetBinding(TextBlock.TextProperty, new Binding("Name"));
            targetEditor.ItemTemplate = new HierarchicalDataTemplate()
            {
                ItemsSource = new Binding("currentLevels"),
                VisualTree = family,
                ItemTemplate = new DataTemplate() { VisualTree = level }
            };
            targetEditor.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ConfigManager.SupportedLevelOptions"));
            DataContext = loader;
        }
    }

    /// <summary>
    /// Opens report templates: the report load/save control on the main context.
    /// </summary>
    public class LoadReportTemplateWindow : EditorAppWindow<ReportLoadSaveControl>
    {
        public LoadReportTemplateWindow(Window1VM mainAppContext) : base("Report Templates", new ReportLoadSaveControl())
        {
            DataContext = mainAppContext;
        }
    }

    /// <summary>
    /// The print preview of the main context's printable document.
    /// </summary>
    public class CalPrintPreviewWindow : EditorAppWindow<DocumentViewer>
    {
        public CalPrintPreviewWindow() : base("Print Preview", new DocumentViewer())
        {
            targetEditor.SetBinding(DocumentViewer.DocumentProperty, new Binding("FixedDoc"));
        }
    }

    /// <summary>
    /// The about box: the application header and the versions of the main context.
    /// </summary>
    public class AboutWindow : EditorAppWindow<StackPanel>
    {
        public AboutWindow() : base("About", new StackPanel() { Margin = new Thickness(8) })
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            foreach (string path in new[] { "AboutHeader", "UIVersion", "IOVersion", "DLLVersion" })
            {
                TextBlock line = new TextBlock();
                line.SetBinding(TextBlock.TextProperty, new Binding(path));
                targetEditor.Children.Add(line);
            }
        }
    }

    /// <summary>
    /// Shows a meter's calibration certificate (a file the meter response names).
    /// </summary>
    public class NIST_Viewer : EditorAppWindow<WebBrowser>
    {
        public NIST_Viewer() : base("Certificate", new WebBrowser()) { }

        public void SetNIST_Path(string path)
        {
            if (!string.IsNullOrEmpty(path))
                targetEditor.Navigate(new Uri(System.IO.Path.GetFullPath(path)));
        }
    }

    /// <summary>
    /// Asks for the licence of a display client; Authorized tells whether the key given was
    /// accepted by the application's licensing.
    /// </summary>
    public class ClientLicenseWindow : EditorAppWindow<StackPanel>
    {
        private readonly TextBox licenseText = new TextBox() { MinWidth = 300 };

        public ClientLicenseWindow(CalDisplay display, ApplicationLicensing licensing) : base("Client Licence", new StackPanel() { Margin = new Thickness(8) })
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            Display = display;
            Button add = new Button() { Content = "OK", IsDefault = true };
            add.Click += (s, e) =>
            {
                Authorized = licensing.AddLicense(licenseText.Text);
                if (Authorized)
                    Close();
                else
                    UI_IUserInteraction.ShowUserMessage(CalAppPlatform.Localizer.LOC("LICENSE_LICENSE_NOT_FOUND"), "", System.Windows.Forms.MessageBoxIcon.Asterisk);
            };
            targetEditor.Children.Add(licenseText);
            targetEditor.Children.Add(add);
        }

        public CalDisplay Display { get; private set; }

        public bool Authorized { get; private set; }
    }
}
