/*
 * View-model shared by a child window and its property groups. It links the window to the
 * application context, its owning page or workflow, and a chart data source. Each constructor
 * chooses report or normal mode. Report mode uses a ReportSourceProperty and binds the calibration
 * session to the reports manager's session data. Normal mode uses a DataSourceProperty bound to
 * the active calibration session. The selected contexts and current context are then bound from
 * that source, and dependency-property callbacks turn their changes into property-change
 * notifications.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

using CalBinding;
using CalApp = CalAppPlatform;
using Cal.CalDB;
using Cal.CalIO;
using CalAppPlatform;


namespace CalMAN_Workflow
{
	public class ChildWindowBaseVM : SimpleDependencyObject, INotifyPropertyChanging, IDataProviderPropSource
	{
        #region Data Source

		#region Context Info
		private static readonly SimpleDependencyProperty ChildCalContextProperty =
			SimpleDependencyProperty.Register("ChildCalContext", typeof(IContextInfo), typeof(ChildWindowBaseVM), new PropertyChangedCallback(swapCheck));
		public IContextInfo ChildCalContext { get { return (IContextInfo)GetValue(ChildCalContextProperty); } set { SetValue(ChildCalContextProperty, value); } }

		private static readonly SimpleDependencyProperty CalibrationSessionInfoProperty =
			SimpleDependencyProperty.Register("CalibrationSessionInfo", typeof(TemporaryCalibration), typeof(ChildWindowBaseVM));
		public TemporaryCalibration CalibrationSessionInfo { get { return (TemporaryCalibration)GetValue(CalibrationSessionInfoProperty); } set { SetValue(CalibrationSessionInfoProperty, value); } }

		protected static readonly SimpleDependencyProperty SelectedContextsProperty =
			SimpleDependencyProperty.Register("SelectedContexts", typeof(ReadOnlyObservableCollection<IContextInfo>), typeof(ChildWindowBaseVM), new PropertyChangedCallback(swapCheck));
		public ReadOnlyObservableCollection<IContextInfo> SelectedContexts { get { return (ReadOnlyObservableCollection<IContextInfo>)GetValue(SelectedContextsProperty); } set { SetValue(SelectedContextsProperty, value); } }

		/// <summary>
		/// Chooses the notification from the type of the new value, not from which property
		/// changed. A null new value matches neither case and raises nothing.
		/// </summary>
		private static void swapCheck(SimpleDependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var instance = obj as ChildWindowBaseVM;
			if (instance != null)
			{
				if (e.NewValue is IContextInfo)
					instance.OnPropertyChanged("ChildCalContext");
				else if (e.NewValue is ReadOnlyObservableCollection<IContextInfo>)
					instance.OnPropertyChanged("SelectedContexts");
			}
		}
		#endregion

        #endregion

		#region Property NotifyChange

		public event PropertyChangingEventHandler PropertyChanging;
		/// <summary>
		/// The handler is copied to a local first, so an unsubscribe between the null check and the
		/// call cannot cause a call through null.
		/// </summary>
		protected override void OnPropertyChanging(string propertyName)
		{
			PropertyChangingEventHandler handler = this.PropertyChanging;
			if (handler != null)
				handler(this, new PropertyChangingEventArgs(propertyName));
		}

		#endregion

        private static readonly object connectionsLocker = new object();

		public DataSourcePropertyBase ChartSourceProp { get; private set; }

		private DataHistoryReportPageBase _ParentHistory;

		private CalAppContext theAppContext;

        public WorkflowComponent ContainingComponent { get; private set; }

		/// <summary>
		/// Uses the history selected in the current workflow's selected category and layout, so
		/// each link in that chain must be non-null. ContainingComponent stays null with this
		/// constructor.
		/// </summary>
		public ChildWindowBaseVM(CalAppContext mainAppContext)
		{
            this.InitObject(mainAppContext, mainAppContext.CurrentWorkflow.SelectedCategory.
                SelectedLayout.SelectedHistory);
		}

        /// <summary>
        /// Constructor that allows a specified Data History to be passed
        /// to the VM through.
        /// </summary>
        /// <param name="mainAppContext">Application Context (cannot be null)</param>
        /// <param name="specifiedDataHistory">Back Pointer to the specified Data History</param>
        public ChildWindowBaseVM(CalAppContext mainAppContext, DataHistoryReportPageBase specifiedDataHistory)
        {
            // Unlike the first constructor, this one records the given history as the containing
            // component.
            this.InitObject(mainAppContext, specifiedDataHistory);
            this.ContainingComponent = specifiedDataHistory;
        }

        /// <summary>
        /// Constructor used when there is no valid Data History, that allows
        /// the parent workflow to be specified
        /// </summary>
        /// <param name="mainAppContext">Application Context (cannot be null)</param>
        /// <param name="parentWorkflow">The Specified Parent Workflow</param>
        public ChildWindowBaseVM(CalAppContext mainAppContext, WorkflowBase parentWorkflow, WorkflowComponent containingComponent)
        {
            // Mode comes from the workflow type, not from a history. _ParentHistory stays null
            // here, so ChildWindow.CloseWindow does nothing for windows built this way.
            if (mainAppContext == null)
                throw new ArgumentNullException("mainAppContext");

            // this can be null
            this.ContainingComponent = containingComponent;

            this.theAppContext = mainAppContext;
            this.IsInReport = (parentWorkflow is ReportWorkflow);
            this.ParentWorkflow = parentWorkflow;
			if (this.IsInReport)
			{
				this.ChartSourceProp = new ReportSourceProperty(mainAppContext);

				BindingOperations.SetBinding(this, CalibrationSessionInfoProperty,
						new Binding("CurrentWorkflow.ReportsManager.ReportSessionData") { Source = mainAppContext });
			}
			else
			{
				// ParentWorkflow as Workflow is null when the parent is some other WorkflowBase
				// type.
				this.ChartSourceProp = new DataSourceProperty(this.ParentWorkflow as Workflow, containingComponent);

				BindingOperations.SetBinding(this, CalibrationSessionInfoProperty,
						new Binding("ActiveCalibrationSession") { Source = mainAppContext });
			}

			BindingOperations.SetBinding(this, SelectedContextsProperty,
				new Binding("SelectedContexts") { Source = this.ChartSourceProp });
			BindingOperations.SetBinding(this, ChildCalContextProperty,
				new Binding("CurrentContext") { Source = this.ChartSourceProp });
        }

        /// <summary>
        /// When no history is given, IsInReport stays false and ParentWorkflow stays null, so
        /// normal mode is used with a data source built from two nulls.
        /// </summary>
        private void InitObject(CalAppContext mainAppContext, DataHistoryReportPageBase specifiedDataHistory)
        {
            if (mainAppContext == null)
                throw new ArgumentNullException("mainAppContext");

            this.theAppContext = mainAppContext;
            if (specifiedDataHistory != null)
            {
                this._ParentHistory = specifiedDataHistory;
                // This is an exact type comparison, so a type derived from ReportPage is treated
                // as a normal page.
                this.IsInReport = (specifiedDataHistory.GetType() == typeof(ReportPage));
                WorkflowComponent parent = this._ParentHistory;
                // Climbs to the root component; ParentWorkflow is null if that root is not a
                // WorkflowBase.
                while (parent.Parent != null)
                {
                    parent = parent.Parent;
                }
                this.ParentWorkflow = parent as WorkflowBase;
            }
            
			if (this.IsInReport)
            {
			    this.ChartSourceProp = new ReportSourceProperty(mainAppContext);

				BindingOperations.SetBinding(this, CalibrationSessionInfoProperty,
						new Binding("CurrentWorkflow.ReportsManager.ReportSessionData") { Source = mainAppContext });
            }
            else
            {
			    this.ChartSourceProp = new DataSourceProperty(this.ParentWorkflow as Workflow, specifiedDataHistory);

				BindingOperations.SetBinding(this, CalibrationSessionInfoProperty,
						new Binding("ActiveCalibrationSession") { Source = mainAppContext });
            }

			// These bindings must follow the assignment of ChartSourceProp because that object is
			// their source.
			BindingOperations.SetBinding(this, SelectedContextsProperty,
				new Binding("SelectedContexts") { Source = this.ChartSourceProp });
			BindingOperations.SetBinding(this, ChildCalContextProperty,
				new Binding("CurrentContext") { Source = this.ChartSourceProp });
        }
		#region Data Context 'properties'
		/// <summary>
		/// These pass-throughs read theAppContext, so they work only until DisposeNative clears it.
		/// </summary>
		public Bootstrapper Loader { get { return this.theAppContext.Loader; } }
		public ContextManager TheContextManager { get { return this.theAppContext.TheContextManager; } }
		public ConfigurationManager TheConfigurationManager { get { return this.theAppContext.Loader.ConfigManager; } }
		#endregion

		public WorkflowBase ParentWorkflow { get; private set; }
		public DataHistoryReportPageBase ParentHistory { get { return this._ParentHistory; } }
		public bool IsInReport { get; private set; }

		public CalAppContext TheAppContext { get { return this.theAppContext; } }
		public ApplicationLicensing AppLicensing { get { return theAppContext.LicensedFeatures; } }

		/// <summary>
		/// Disposes the chart source, then clears the references and removes all PropertyChanging
		/// subscribers.
		/// </summary>
		protected override void DisposeNative()
		{
            base.DisposeNative();

			this.ChartSourceProp.Dispose();
			this.ChartSourceProp = null;
			this._ParentHistory = null;
			this.theAppContext = null;
            this.ContainingComponent = null;
			this.PropertyChanging = null;

            this.ParentWorkflow = null;

		}
	}
}
