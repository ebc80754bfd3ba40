/*
 * Abstract base for the chart and tool windows placed on a data-history or report page. The
 * constructor stores a view-model context, then builds a fixed set of property groups (sub type,
 * chart source, visibility, run type, tooltip, check boxes, base layout). Each group is restored
 * from optional saved data and exposed read-only through Properties. GetXMLData walks those same
 * groups to build a ChildWindowSaved, and RestoreChildWindow2 reapplies a snapshot; subclasses
 * extend both through the virtual members. Window commands such as close, bring to front, help and
 * properties are passed as requests to the shared application context.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using CalBinding;
using CalApp = CalAppPlatform;
using Cal.CalDB;
using Cal.CalIO;
using CalAppPlatform;


namespace CalMAN_Workflow
{

	public abstract class ChildWindow : SimpleDependencyObject, INotifyPropertyChanged, IActivate, IRunTypeProvider, System.IDisposable
	{
		protected bool IsMoving { get; set; }
		public bool IsInReport { get { return childWindowContext.IsInReport; } }
        public LicensePermissions CurrentPermissions { get { return childWindowContext.AppLicensing.CurrentPermissions; } }
		public ReadOnlyObservableCollection<PropertiesControlVM> Properties { get; private set; }
		public BaseChildWindowProperties BaseProps { get; private set; }
		public ILockerProperty LockProp { get { return this.BaseProps; } }
		public SubTypeChartProperty SubTypeProps { get; private set; }
		public CheckBoxPropertyContainer CheckBoxProps { get; private set; }
		public RunTypeProperty RunTypeProp { get; private set; }
		public ToolTipProperty ToolTipProps { get; private set; }
        public CheckBoxProperty TransparentBackground { get { return _TransparentBackground; } }
		public VisibilityBoolLogicProperty VisibilityProp { get; private set; }

        public DataHistoryReportPageBase WorkflowParent { get; private set; }
        public string HelpString { get; private set; }
		public ChildWindowTypes ItemType { get; private set; }

		#region data fields

		protected ChildWindowBaseVM childWindowContext;
		protected ObservableCollection<PropertiesControlVM> _Properties = new ObservableCollection<PropertiesControlVM>();
        private CheckBoxProperty _TransparentBackground = new CheckBoxProperty(CheckBoxTypes.TRANSPARENT_BACKGROUND);

		#endregion

		/// <summary>
		/// ItemType, the context and WorkflowParent are assigned before Init because Init checks
		/// WorkflowParent, and SetHelp reads ItemType and the context.
		/// </summary>
		public ChildWindow(ChildWindowBaseVM newContext, ChildWindowTypes windowType, DataHistoryReportPageBase parent, 
			ChildWindowSaved restoreData, ChartSubType[] chartSubTypes, params RunType[] chartRunTypes)
		{
			this.ItemType = windowType;

			this.childWindowContext = newContext;
			this.WorkflowParent = parent;
			Init(newContext, restoreData, chartSubTypes, chartRunTypes);
			SetHelp();
		}

		private void Init(ChildWindowBaseVM newContext, ChildWindowSaved restoreData, ChartSubType[] chartSubTypes, params RunType[] chartRunTypes)
		{
            // IsInDesignMode is bound to the parent page's design-mode flag only when a parent
            // exists; otherwise it keeps its registered default.
            if ((this.WorkflowParent != null))
            {
                // set up design mode binding
                BindingOperations.SetBinding(this, IsInDesignModeProperty,
                    new Binding("ParentWorkflow.DesignMode.EffectiveCheck") { Source = this.WorkflowParent });
            }

			this.BaseProps = new BaseChildWindowProperties(newContext);
			// restoreData is null when the factory creates a new window rather than restoring a
			// saved one.
			this.BaseProps.RestoreData(restoreData);
			this.SubTypeProps = new SubTypeChartProperty(chartSubTypes, restoreData);
			// The initial title comes from the selected sub type. RestoreLocalData may later
			// replace it with the saved "ChartTitle" node.
			this.ChartTitle = GetTitleOnSubTypeChange(this.SubTypeProps.SelectedSubType);
			// The handler is attached after the first title is computed, so later sub-type changes
			// keep the title and help in step.
			this.SubTypeProps.PropertyChanged += new PropertyChangedEventHandler(SubTypeProps_PropertyChanged);

			this.RunTypeProp = new RunTypeProperty(chartRunTypes, newContext.TheAppContext, restoreData);
			
			newContext.ChartSourceProp.RestoreData(restoreData);

			this.ToolTipProps = new ToolTipProperty();
			this.ToolTipProps.RestoreData(restoreData);
            this.TransparentBackground.RestoreData(restoreData);

			this.CheckBoxProps = new CheckBoxPropertyContainer();
            this.VisibilityProp = new VisibilityBoolLogicProperty(newContext, restoreData);

			//larger categories
			this._Properties.Add(SubTypeProps);
			this._Properties.Add(newContext.ChartSourceProp);
			this._Properties.Add(this.VisibilityProp);
			this._Properties.Add(RunTypeProp);
			this._Properties.Add(ToolTipProps);
			this._Properties.Add(CheckBoxProps);
			this._Properties.Add(BaseProps);

			//Checkboxes
            this.CheckBoxProps.CheckBoxes.Add(this._TransparentBackground);
            
            // A read-only wrapper over _Properties, so consumers see later changes but cannot add
            // or remove groups.
            this.Properties = new ReadOnlyObservableCollection<PropertiesControlVM>(this._Properties);
		}

        public static readonly SimpleDependencyProperty IsInDesignModeProperty =
            SimpleDependencyProperty.Register("IsInDesignMode", typeof(bool), typeof(ChildWindow), null, null, false);

        public bool IsInDesignMode
        {
            get { return (bool)GetValue(IsInDesignModeProperty); }
            set { SetValue(IsInDesignModeProperty, value); }
        }
        
		/// <summary>
		/// The title is recomputed only for a SelectedSubType change, but help is refreshed on
		/// every property change of the sub-type group.
		/// </summary>
		void SubTypeProps_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "SelectedSubType")
			{
				this.ChartTitle = this.GetTitleOnSubTypeChange(this.SubTypeProps.SelectedSubType);
			}
			SetHelp();
		}

		/// <summary>
		/// Finds the help entry whose ItemType matches this window. If there is none, it builds an
		/// empty entry carrying only the type, so GetChildHelp still receives a non-null entry.
		/// Then it raises "Help" for bindings.
		/// </summary>
		private void SetHelp()
		{
			var help = childWindowContext.TheAppContext.AppHelp.ChildWindowsHelp.FirstOrDefault((ChildWindowHelpContent_XML) => { return ChildWindowHelpContent_XML.ItemType == ItemType; });

            if (help == null)
            {
                help = new ChildWindowHelpContent_XML { ItemType = ItemType };
            }

			_Help = ChildWindowHelpContent.GetChildHelp(help, this.SubTypeProps.SelectedSubType);
			OnPropertyChanged("Help");
		}

		/// <summary>
		/// Subclasses can override this to derive a different title from the sub type; by default
		/// the localized sub-type name is used.
		/// </summary>
		protected virtual string GetTitleOnSubTypeChange(ChartSubType newSubType)
		{
			return CalApp.Localizer.LOC(newSubType.ToString());
		}

		#region Focus Handling

		private bool _Active;
		/// <summary>
		/// The change notification is raised only when the value actually changes.
		/// </summary>
		public bool Active { get { return _Active; } set { if (_Active != value) { _Active = value; OnPropertyChanged("Active"); } } }

		#endregion

		#region Helping

		private ChildWindowHelpContent _Help;
		public IHelpContent Help { get { return _Help; } }

		#endregion

		#region Saving and Restoring

		public virtual void RestoreChildWindow2(ChildWindowSaved restoreData)
		{
			this.RestoreLocalData(restoreData);
		}

		/// <summary>
		/// InRestore is true for the duration so that overriding members can tell restore-driven
		/// changes from user edits.
		/// </summary>
		void RestoreLocalData(ChildWindowSaved restoreData)
		{
			this.InRestore = true;
			if (restoreData != null)
			{
				this.BaseProps.RestoreData(restoreData);
				this.SubTypeProps.RestoreData(restoreData);
				this.RunTypeProp.RestoreData(restoreData);
				this.ToolTipProps.RestoreData(restoreData);

				const string CHARTITLE_KEY = "ChartTitle";
				// Reads the node written by GetXMLData under the same key. If it is missing, the
				// title computed from the sub type stays.
				ChildWindowSavedProperty titleNode = restoreData.Properties.FindNode(CHARTITLE_KEY);
				if (titleNode != null)
					this.ChartTitle = titleNode.Value;
			}
			this.InRestore = false;
		}

		protected virtual bool InRestore { get { return _InRestore; } set { _InRestore = value; } }
		bool _InRestore = false;

		/// <summary>
		/// Builds the snapshot from BaseProps geometry and the type, adds the title node, lets each
		/// property group in _Properties write its own data, and finally calls the subclass hook.
		/// </summary>
		public virtual ChildWindowSaved GetXMLData()
		{
			ChildWindowSaved returnVal = new ChildWindowSaved();

			returnVal.ItemType = this.ItemType;
			returnVal.Left = BaseProps.Left;
			returnVal.Top = BaseProps.Top;
			returnVal.Width = BaseProps.ChildWidth;
			returnVal.Height = BaseProps.ChildHeight;
			returnVal.ZIndex = BaseProps.ChildZIndex;
			returnVal.ItemType = this.ItemType;

			const string CHARTITLE_KEY = "ChartTitle";
			returnVal.Properties.AddNode(CHARTITLE_KEY, ChartTitle);

			foreach (var prop in _Properties)
			{
				prop.SaveData(returnVal);
			}

			UpdateXML_SaveData(returnVal);

			return returnVal;
		}
		/// <summary>
		/// Override point for subclasses to add their own nodes after the base data has been
		/// written.
		/// </summary>
		protected virtual void UpdateXML_SaveData(ChildWindowSaved savedData)
		{
			// Nothing here
		}

		#endregion

		/// <summary>
		/// Climbs the Parent chain from the owning page to its root. The result is null when there
		/// is no page or the root is not a Workflow.
		/// </summary>
		public Workflow ContainingWorkflow
		{
			get
			{
				WorkflowComponent parent = WorkflowParent;
				while (parent != null && parent.Parent != null)
				{
					parent = parent.Parent;
				}
				return parent as Workflow;
			}
		}

		/// <summary>
		/// Does nothing when the context has no parent history or the window is locked. The active
		/// element is cleared before the history removes the window.
		/// </summary>
		public void CloseWindow()
		{
			if ( (this.childWindowContext.ParentHistory != null) && ( ! this.BaseProps.IsLocked) )
			{
                // We are removing the window, clear the active element
                this.childWindowContext.TheAppContext.ActiveElement = null;
				this.childWindowContext.ParentHistory.RemoveChildWindow(this);
			}
		}

		public void BringToFront()
		{
			this.childWindowContext.TheAppContext.MakeChildWindowRequest(this, ChildWindowRequestType.SendToFront);
		}
		public void SendToBack()
		{
			this.childWindowContext.TheAppContext.MakeChildWindowRequest(this, ChildWindowRequestType.SendToBack);
		}

		#region IActivate Members

		public virtual void Activate()
		{
			this.Active = true;
		}

		public virtual void Deactivate()
		{
			this.Active = false;
		}

		#endregion

		public string ElementName { get { return CalApp.Localizer.LOC(this.ItemType.ToString()); } }

        #region Eliminate

        private const string CHARTITLE_KEY = "ChartTitle";
        protected string _chartTitle;
        /// <summary>
        /// A null or empty value leaves the stored title unchanged but still raises the
        /// notification. For example, with the title "Gamma", setting "" keeps "Gamma" and still
        /// notifies "ChartTitle".
        /// </summary>
        public virtual string ChartTitle
        {
            get { return _chartTitle; }
            set
            {
                if (_chartTitle != value)
                {
                    if (!string.IsNullOrEmpty(value))
                        _chartTitle = value;

                    OnPropertyChanged(CHARTITLE_KEY);
                }
            }
        }

		/// <summary>
		/// A window without a parent page never becomes the active element.
		/// </summary>
		public void SelectThisWindow()
		{
			if (WorkflowParent != null)
			{
				this.childWindowContext.TheAppContext.ActiveElement = this;
			}
		}

		/// <summary>
		/// The window is selected first so that the help request applies to the active element.
		/// </summary>
		public void GetWindowHelp()
		{
			this.SelectThisWindow();
			this.childWindowContext.TheAppContext.MakeChildWindowRequest(this, ChildWindowRequestType.HelpRequest);
		}

		/// <summary>
		/// As with help, selecting first makes the properties request target this window.
		/// </summary>
		public void GetWindowProperties()
		{
			this.SelectThisWindow();
			this.childWindowContext.TheAppContext.MakeChildWindowRequest(this, ChildWindowRequestType.PropertiesRequest);
		}
		#endregion

		/// <summary>
		/// Disposes every property group, then drops the references. After disposal Properties is
		/// null.
		/// </summary>
		protected override void DisposeManaged()
		{
			base.DisposeManaged();
			foreach (var prop in _Properties)
			{
				prop.Dispose();
			}

			this._Properties = null;
			this.Properties = null;
			this.WorkflowParent = null;
			this.childWindowContext = null;
		}
	}
}
