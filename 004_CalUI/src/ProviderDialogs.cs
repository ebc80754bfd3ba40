using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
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
            ok.Click += (s, e) => DialogResult = true;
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

    public class DataExportTool : PlainDialogWindow, IDataExportTool
    {
        public DataExportTool(DataHistory history, CalAppContext context) : base("Export", history)
        {
            History = history;
            AppContext = context;
        }

        public DataHistory History { get; private set; }
        public CalAppContext AppContext { get; private set; }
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
