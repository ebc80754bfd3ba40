using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Cal.CalIO;
using CalMAN_Workflow;

namespace CalUI
{
    /// <summary>
    /// A plain modal dialog: the edited object shown above OK and Cancel buttons, its result in
    /// Windows Forms terms, as the workflow's dialog interfaces return it.
    /// </summary>
    public class PlainDialogWindow : Window
    {
        public PlainDialogWindow(string title, object edited)
        {
            Title = title;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (Application.Current != null && Application.Current.MainWindow != this)
                Owner = Application.Current.MainWindow;
            Button ok = new Button() { Content = "OK", IsDefault = true, MinWidth = 75 };
            ok.Click += (s, e) =>
            {
                if (Accept())
                    DialogResult = true;
            };
            Button cancel = new Button() { Content = "Cancel", IsCancel = true, MinWidth = 75 };
            StackPanel buttons = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            DockPanel panel = new DockPanel() { Margin = new Thickness(8) };
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(new ContentControl() { Content = edited });
            Content = panel;
        }

        public new System.Windows.Forms.DialogResult ShowDialog()
        {
            return Util.Convert_WPF_ShowDiaglog(base.ShowDialog());
        }

        /// <summary>
        /// Run by OK; the dialog closes with OK only when it returns true.
        /// </summary>
        protected virtual bool Accept()
        {
            return true;
        }
    }

    public class UserFieldEditor : PlainDialogWindow, IUserFieldEditor
    {
        public UserFieldEditor() : base("User Fields", null)
        {
        }

        public new IUserFieldSource DataContext
        {
            get { return base.DataContext as IUserFieldSource; }
            set { base.DataContext = value; }
        }
    }

    public class SourceSelector : PlainDialogWindow, ISourceSelector
    {
        public SourceSelector(Workflow parentWorkflow, IContextInfo[] selectedContexts, DataSourceMode selectMode)
            : base("Data Source", parentWorkflow)
        {
            ParentWorkflow = parentWorkflow;
            SelectMode = selectMode;
            SelectedContexts = new ObservableCollection<ContextWithLocation>();
        }

        public Workflow ParentWorkflow { get; private set; }
        public DataSourceMode SelectMode { get; private set; }
        public Layout SelectedLayout { get; set; }
        public DataHistory SelectedHistory { get; set; }
        public ObservableCollection<ContextWithLocation> SelectedContexts { get; private set; }
    }

    public class PassFailStatementEditor : PlainDialogWindow, IPassFailStatementEditor
    {
        private readonly ILogicComponent statement;

        public PassFailStatementEditor(ILogicComponent statement, ChildWindowBaseVM statementContext)
            : base("Pass/Fail", statement)
        {
            this.statement = statement;
            StatementContext = statementContext;
        }

        public ChildWindowBaseVM StatementContext { get; private set; }

        public ILogicComponent RetrieveFinalStatement()
        {
            return statement;
        }

        public void Dispose()
        {
            if (IsVisible)
                Close();
        }
    }

    /// <summary>
    /// The export choices of a view model built on the history and context; OK saves the history's
    /// checked data sets to the file the view model asks for, and closes once they are written.
    /// </summary>
    public class DataExportTool : PlainDialogWindow, IDataExportTool
    {
        private readonly DataExportToolVM exportVM;

        public DataExportTool(DataHistory history, CalAppContext context) : base("Export", ExportChoices())
        {
            History = history;
            AppContext = context;
            exportVM = new DataExportToolVM(context, history);
            DataContext = exportVM;
        }

        public DataHistory History { get; private set; }
        public CalAppContext AppContext { get; private set; }

        protected override bool Accept()
        {
            return exportVM.DataSave(History);
        }

        private static StackPanel ExportChoices()
        {
            StackPanel panel = new StackPanel();
            ComboBox format = new ComboBox();
            format.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("AvailableFormats"));
            format.SetBinding(Selector.SelectedItemProperty, new Binding("CurrentExportFormat"));
            FrameworkElementFactory runType = new FrameworkElementFactory(typeof(CheckBox));
            runType.SetBinding(ContentControl.ContentProperty, new Binding("Name"));
            runType.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsChecked"));
            ItemsControl runTypes = new ItemsControl() { ItemTemplate = new DataTemplate() { VisualTree = runType } };
            runTypes.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("AvailableRunTypes"));
            ComboBox orientation = new ComboBox() { ItemsSource = Enum.GetValues(typeof(DataOrientations)) };
            orientation.SetBinding(Selector.SelectedItemProperty, new Binding("ExportOrientation"));
            ComboBox delimiter = new ComboBox() { ItemsSource = Enum.GetValues(typeof(CSV_DelimeterOptions)) };
            delimiter.SetBinding(Selector.SelectedItemProperty, new Binding("Delimeter"));
            TextBox customDelimiter = new TextBox();
            customDelimiter.SetBinding(TextBox.TextProperty, new Binding("CustomDelimeter") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            foreach (Tuple<string, FrameworkElement> choice in new[]
            {
                Tuple.Create("Format", (FrameworkElement)format),
                Tuple.Create("Data", (FrameworkElement)runTypes),
                Tuple.Create("Orientation", (FrameworkElement)orientation),
                Tuple.Create("Delimiter", (FrameworkElement)delimiter),
                Tuple.Create("Other delimiter", (FrameworkElement)customDelimiter)
            })
            {
                panel.Children.Add(new TextBlock() { Text = choice.Item1 });
                panel.Children.Add(choice.Item2);
            }
            foreach (string flag in new[] { "IncludeSpectralData", "ShowDataHeaders", "ShowRunTypeHeaders" })
            {
                CheckBox check = new CheckBox() { Content = flag };
                check.SetBinding(ToggleButton.IsCheckedProperty, new Binding(flag));
                panel.Children.Add(check);
            }
            return panel;
        }
    }

    public class LogicActionCreator : PlainDialogWindow, ILogicActionCreator
    {
        public LogicActionCreator() : base("Action", null)
        {
        }

        public ActionLogicBaseProperty ActionProperty
        {
            get { return DataContext as ActionLogicBaseProperty; }
            set { DataContext = value; }
        }
    }

    public class AutoCalSetupWindow : PlainDialogWindow, IAutoCalSetupWindow
    {
        public AutoCalSetupWindow(MasterAutoCalSetting settings) : base("AutoCal", settings)
        {
            AutoCalSettings = settings;
        }

        public MasterAutoCalSetting AutoCalSettings { get; private set; }
    }

    public class LutRetargetWindow : PlainDialogWindow, ILutRetargetWindow
    {
        public LutRetargetWindow(RetargetLUTSettings settings) : base("LUT", settings)
        {
            Settings = settings;
        }

        public RetargetLUTSettings Settings { get; private set; }
    }
}
