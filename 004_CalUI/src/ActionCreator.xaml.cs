/*
 * Shows a modal dialog for composing a semicolon-separated action string, such as "A.B;C.D", from
 * an object list and that object's action list. The constructor loads every actionable object,
 * selects the first one and splits the passed-in string into the visible command list. Choosing an
 * object or an action runs hooks that toggle the file-name box and the layout picker. Add builds
 * one command from the current selections and appends it. The ActionString text box holds the
 * command text, and add, clear and delete all rebuild the command list from it; ActionStringText
 * exposes that text once the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Interop;
namespace CalUI
{
    /// <summary>
    /// Interaction logic for ActionCreator.xaml
    /// </summary>
    public partial class ActionCreator : System.Windows.Window, INotifyPropertyChanged, CalMAN_Workflow.IActionCreator
    {
        /// <summary>
        /// Folder prefix taken from the workflow loader; FileBrowseButton_Click strips it out of
        /// chosen file paths.
        /// </summary>
        protected string workflowpath;
        private CalMAN_Workflow.CalAppContext MainAppContext;

        /// <summary>
        /// GetCommand(string) indexes this array with ActionObjects.SelectedIndex, so the
        /// ActionObjects list must show the objects in this same order.
        /// </summary>
        public ActionableObject[] AllActionList { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private ActionableObject _SelectedActionableObject;
        private aoAction _SelectedAction;




        /// <summary>
        /// InitializeComponent has to run before ActionString and the other named controls are
        /// touched. The first object is selected before DataContext is set, so the selection hooks
        /// run against live controls and the bindings find values already in place.
        /// </summary>
        public ActionCreator(CalMAN_Workflow.CalAppContext wVM, string currentString)
        {
            this.Owner = Application.Current.MainWindow;
            this.AllActionList = ActionableObject.GetActions();
            this.InitializeComponent();
            this.MainAppContext = wVM;
            this.workflowpath = this.MainAppContext.WFLoadSave.WorkflowPath;
            this.ActionString.Text = currentString;
            // The backing field starts null, so this assignment passes the setter's change check
            // and fires both selection hooks.
            this.SelectedActionableObject = this.AllActionList[0];
            this.UpdateActionList();
            this.DataContext = this;
        }

        #region Properties
        public ActionableObject SelectedActionableObject
        {
            get
            {
                return _SelectedActionableObject;
            }
            set
            {
                if (SelectedActionableObject != value)
                {
                    _SelectedActionableObject = value;
                    OnPropertyChanged("SelectedActionableObject");

                    // The field is written before SelectedAction changes, so DoActionSelected sees
                    // the new object. ObjectActions must hold at least one action or the [0] index
                    // throws. DoSelectedActionObjectUpdates runs after the action hook, so its
                    // file-box visibility is the one left after an object change.
                    this.SelectedAction = this.SelectedActionableObject.ObjectActions[0];
                    DoSelectedActionObjectUpdates();
                }
            }
        }

        public aoAction SelectedAction
        {
            get
            {
                return _SelectedAction;
            }
            set
            {
                if (_SelectedAction != value)
                {
                    _SelectedAction = value;
                    OnPropertyChanged("SelectedAction");
                    DoActionSelected();
                }
            }
        }

        public string ActionStringText
        {
            get { return this.ActionString.Text; }
        }
        #endregion

        /// <summary>
        /// Shows the file-name box for the LINK agent and collapses it for every other agent.
        /// </summary>
        private void DoSelectedActionObjectUpdates()
        {
            if (this.SelectedActionableObject.Command == CalMAN_Workflow.ActionAgents.LINK.ToString())
            {
                FileNameBrowseBox.Visibility = Visibility.Visible;
                return;
            }
            FileNameBrowseBox.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Choosing NAMED (open a layout) shows the layout picker. For the WORKFLOW agent, the file box is visible only
        /// for Load.
        /// </summary>
        private void DoActionSelected()
        {
            // A null SelectedAction becomes an empty command, which matches neither NAMED nor
            // LOAD.
            string sellected = "";
            if (this.SelectedAction != null)
            {
                sellected = this.SelectedAction.Command;
            }
            if (sellected == CalMAN_Workflow.WorkflowActions.NAMED.ToString())
            {
                ShowNamePrompt();
            }
            // For agents other than WORKFLOW the file box is left as the previous step set it.
            if (this.SelectedActionableObject.Command == CalMAN_Workflow.ActionAgents.WORKFLOW.ToString())
            {
                if (sellected == CalMAN_Workflow.WorkflowActions.LOAD.ToString())
                {
                    FileNameBrowseBox.Visibility = Visibility.Visible;
                }
                else
                {
                    FileNameBrowseBox.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Sets the text when it is empty, otherwise appends with a ';' separator; for example,
        /// "A.B" plus "C.D" gives "A.B;C.D". The list is then re-split from the text.
        /// </summary>
        private void AddCommand(string c)
        {
            if (this.ActionString.Text == "")
            {
                this.ActionString.Text = c;
            }
            else
            {
                this.ActionString.Text = this.ActionString.Text + ";" + c;
            }
            this.UpdateActionList();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            this.ActionString.Text = "";
            this.UpdateActionList();
            HideNamePrompt();
        }

        /// <summary>
        /// Builds one command from the current object and action selections, appends it, and hides
        /// the layout picker.
        /// </summary>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            this.AddCommand(GetCommand());
            HideNamePrompt();
        }



        private void Delete_Click(object sender, RoutedEventArgs e)
        {



            // Each row's delete button carries its command string as its DataContext. IndexOf
            // finds the first equal string, so when there are duplicates the first copy is
            // removed.
            Button b = (Button)sender;

            int indx = this.CommandList.Items.IndexOf(b.DataContext);

            List<string> currentActions = this.CommandList.ItemsSource as List<string>;

            currentActions.RemoveAt(indx);

            this.CommandList.ItemsSource = currentActions;

            // The text is rebuilt with a ';' after every entry, so ["A.B","C.D"] gives "A.B;C.D;".
            // UpdateActionList drops the trailing empty piece when it re-splits.
            this.ActionString.Text = "";

            foreach (string s in this.CommandList.Items)
            {
                this.ActionString.Text += s + ";";
            }
            this.UpdateActionList();
        }

        private void CommandList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting the index to -1 keeps any row from staying selected.
            this.CommandList.SelectedIndex = -1;
        }

        private void FileBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog open = new OpenFileDialog();
            open.Filter = this.GetFileBrowseFilter();
            bool? s = open.ShowDialog();
            if ((s == true) && (System.IO.File.Exists(open.FileName)))
            {
                // Every occurrence of workflowpath is removed, which stores a file under that
                // folder as a relative path: with workflowpath "C:\W\", the path "C:\W\a.cwfx"
                // becomes "a.cwfx".
                this.FileNameBox.Text = open.FileName.Replace(this.workflowpath, "");
            }
        }

        private string GetFileBrowseFilter()
        {
            //lang
            string fileFilter = CalAppPlatform.Localizer.LOC("FIND_DOCUMENT_FILTER");

            // The workflow filter is used only when the WORKFLOW agent and its LOAD action are
            // both selected. If no object is selected, the cast yields null, the member access
            // throws, and the catch keeps the document filter.
            try
            {
                if ((this.ActionObjects.SelectedItem as ActionableObject).Command == CalMAN_Workflow.ActionAgents.WORKFLOW.ToString())
                {
                    if (this.ObjectActions.Items.Count > 0 && this.ObjectActions.SelectedItem != null)
                    {
                        if ((this.ObjectActions.SelectedItem as aoAction).Command == CalMAN_Workflow.WorkflowActions.LOAD.ToString())
                        {
                            fileFilter = CalAppPlatform.Localizer.LOC("FIND_WORKFLOW_FILTER");
                        }

                    }
                }
            }
            catch
            {
            }
            return fileFilter;

        }
        #region Command Building
        private string GetCommand()
        {
            string right = "";
            // With no actions listed, the action part is empty and the command ends in a bare dot,
            // as in "Object.".
            if (this.ObjectActions.Items.Count > 0)
            {
                right = (this.ObjectActions.SelectedItem as aoAction).Command;
            }
            return this.GetCommand(right);
        }

        /// <summary>
        /// Builds "Object.Action", with arguments added for Open (category and layout titles),
        /// LOAD, or the LINK agent (the file name box). For example: "WORKFLOW.LOAD(C:\a.cwfx)".
        /// </summary>
        private string GetCommand(string right)
        {
            // NAMED appends the category title and then the layout title in parentheses. LOAD, and
            // any action of the LINK agent, append the file-name box text exactly as it stands.
            string left = this.AllActionList[this.ActionObjects.SelectedIndex].Command;

            string syntaxString = "";
            syntaxString = left + "." + right;
            if (CalMAN_Workflow.WorkflowActions.NAMED.ToString() == right)
            {
                syntaxString = syntaxString + "(" + (this.AvailableCategories.SelectedItem as CalMAN_Workflow.LayoutCategory).TitleProp.Title + "," + (this.AvailableLayouts.SelectedItem as CalMAN_Workflow.LayoutReportBase).TitleProp.Title + ")";
            }
            else if (CalMAN_Workflow.WorkflowActions.LOAD.ToString() == right)
            {
                syntaxString = syntaxString + "(" + this.FileNameBox.Text + ")";
            }
            else if (CalMAN_Workflow.ActionAgents.LINK.ToString() == left)
            {
                syntaxString = syntaxString + "(" + this.FileNameBox.Text + ")";
            }
            return syntaxString;
        }
        #endregion
        private void ShowNamePrompt()
        {
            // Requires at least one layout category; the picker opens on the first category and
            // that category's first layout.
            this.AvailableCategories.ItemsSource = this.MainAppContext.CurrentWorkflow.LayoutCategories;
            this.AvailableLayouts.ItemsSource = this.MainAppContext.CurrentWorkflow.LayoutCategories[0].Layouts;
            this.AvailableCategories.SelectedIndex = 0;
            this.AvailableLayouts.SelectedIndex = 0;
            this.LayoutSelector.Visibility = Visibility.Visible;
        }

        private void HideNamePrompt()
        {
            // The picker is Hidden rather than Collapsed, so it keeps its space in the layout.
            this.LayoutSelector.Visibility = Visibility.Hidden;
        }

        private void UpdateActionList()
        {
            char[] delim = { ';' };
            // Splits on ';', drops empty pieces and binds a new list each time, so Delete_Click
            // edits a fresh copy rather than the text itself.
            List<string> actions = new List<string>(this.ActionString.Text.Split(delim, System.StringSplitOptions.RemoveEmptyEntries));
            this.CommandList.ItemsSource = actions;
        }

        private void AvailableCategories_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the layout list matched to the chosen category by indexing LayoutCategories
            // with the category list's position.
            this.AvailableLayouts.ItemsSource = this.MainAppContext.CurrentWorkflow.LayoutCategories[this.AvailableCategories.SelectedIndex].Layouts;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Hides Window.ShowDialog so it can return a Windows Forms DialogResult, converting WPF's
        /// nullable bool result through Util.
        /// </summary>
        public System.Windows.Forms.DialogResult ShowDialog()
        {
            return Util.Convert_WPF_ShowDiaglog(base.ShowDialog());
        }
    }
}
