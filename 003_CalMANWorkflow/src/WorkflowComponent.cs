/*
 * Base class for every node in a workflow tree. Each component knows its parent and the root
 * workflow, keeps a list of editable properties, and relays events between itself and its
 * children. Data changes and reorders bubble upward through handlers the parent attaches in
 * AddChildComponentEvents. Hot-path selection changes flow downward: in OnHotPathChanging active
 * children run their exit actions before their parent, and in OnHotPathChanged they run their
 * enter actions after it. InitContextComponents must run before any enter or exit action, because
 * those actions read the properties it creates. After Dispose every event raiser falls silent and
 * the references to parent, root and properties are dropped.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using CalBinding;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    public abstract partial class WorkflowComponent : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Called each time RunTypeProp reports a new CurrentRunType, but only for changes made
        /// after the constructor has restored it.
        /// </summary>
        protected abstract void UpdateChildRunType();
        /// <summary>
        /// Receives LockPosProp.IsLocked whenever it changes, unless this component has been
        /// disposed.
        /// </summary>
        public abstract void SetChildLocks(bool newState);
    }
}
namespace CalMAN_Workflow
{
    public abstract partial class WorkflowComponent
    {
        /// <summary>
        /// Raised whenever IsDataDirty changes in either direction; a parent listens to it through
        /// ChildDataUpdated.
        /// </summary>
        public event EventHandler DataUpdated;
        public event EventHandler WorkflowUpdated;
        /// <summary>
        /// A parent listening through ChildWorkflowReordered raises it again, so a reorder anywhere
        /// in the tree reaches the root's listeners.
        /// </summary>
        public event EventHandler WorkflowReordred;
        public event PropertyChangedEventHandler PropertyChanged;
        public CalAppContext MainAppContext { get { return _MainAppContext; } }
        CalAppContext _MainAppContext;
        public WorkflowComponent Parent { get; private set; }
        public WorkflowBase ParentWorkflow { get; private set; }
        /// <summary>
        /// Raised with IsOriginalRequest true by _Select and Activate and with false by
        /// InnerSelect; the parent handles it in ChildSelectRequested.
        /// </summary>
        public event WorkflowChildSelectRequestEvent SelectRequested;
        /// <summary>
        /// Children subscribe to these two events through AddChildComponentEvents, so the events
        /// carry a hot-path change down the tree.
        /// </summary>
        public event WorkflowElementSelctionChangedEvent HotPathChanging;
        public event WorkflowElementSelctionChangedEvent HotPathChanged;
        public ReadOnlyObservableCollection<PropertiesControlVM> Properties { get; private set; }

        /// <summary>
        /// Backing list for Properties. The read-only wrapper made in the constructor shows later
        /// additions, and the list order is the save order used by SaveBaseComponentData.
        /// </summary>
        protected readonly ObservableCollection<PropertiesControlVM> _Properties = new ObservableCollection<PropertiesControlVM>();
        public CheckBoxPropertyContainer CheckBoxProps { get; private set; }
        public TitleProperty TitleProp { get; private set; }
        public RunTypeProperty RunTypeProp { get; private set; }
        public LockPositionProperty LockPosProp { get; private set; }
        public ILockerProperty LockProp { get { return LockPosProp; } }
        public PreActionProperty PreActionProp { get; private set; }
        public PostActionProperty PostActionProp { get; private set; }
        /// <summary>
        /// Never null once the constructor finishes, which SaveBaseComponentData relies on.
        /// </summary>
        public IHelpContent Help { get; protected set; }

        /// <summary>
        /// Passes no saved data, so every property starts at its defaults.
        /// </summary>
        public WorkflowComponent(CalAppContext mainAppContext, WorkflowComponent parent)
            : this(mainAppContext, parent, null)
        {
        }

        /// <summary>
        /// When savedData is present it restores the title, run type, lock state and help; the pre-
        /// and post-action properties are restored later by InitContextComponents.
        /// </summary>
        public WorkflowComponent(CalAppContext mainAppContext, WorkflowComponent parent, IWorklfowComponent_XML savedData)
        {
            if (mainAppContext == null) throw new ArgumentNullException("mainAppContext");
            _MainAppContext = mainAppContext;
            Properties = new ReadOnlyObservableCollection<PropertiesControlVM>(_Properties);
            Parent = parent;
            // A root that is itself a WorkflowBase becomes its own ParentWorkflow, and a root of
            // any other type gets null. A child copies its parent's ParentWorkflow, so the whole
            // tree points at one root.
            if (parent == null)
            {
                ParentWorkflow = this as WorkflowBase;
            }
            else
            {
                ParentWorkflow = parent.ParentWorkflow;
            }
            TitleProp = new TitleProperty();
            if (savedData != null)
            {
                TitleProp.Title = savedData.Title;
                TitleProp.RestoreData(savedData.Properties);
            }
            RunTypeProp = new RunTypeProperty(new RunType[]
            {
                RunType.Normal,
                RunType.Gamut,
                RunType.Spectrum,
                RunType.SingleCalibrate,
                RunType.SingleGamutCalibrate,
                RunType.SingleSpectrumCalibrate,
                RunType.SingleCheck,
                RunType.ContinuousCalibrate,
                RunType.ContinuousCheck
            }, MainAppContext);
            if (savedData != null)
            {
                RunTypeProp.RestoreData(savedData.Properties);
            }
            // Subscribing only after RestoreData keeps the restored value from calling the
            // abstract UpdateChildRunType; only later changes reach it.
            RunTypeProp.PropertyChanged += RunTypeProp_PropertyChanged;
            
            // Receives ParentWorkflow, which is null for a root that is not a WorkflowBase.
            LockPosProp = new LockPositionProperty(ParentWorkflow);
            if (savedData != null)
            {
                LockPosProp.RestoreData(savedData.Properties);
            }
            // As with the run type, the restored lock state does not reach SetChildLocks; only
            // later changes do.
            LockPosProp.PropertyChanged += LockPosProp_PropertyChanged;

            CheckBoxProps = new CheckBoxPropertyContainer();

            // This order fixes both the list shown through Properties and the order of the
            // SaveData calls.
            _Properties.Add(TitleProp);
            _Properties.Add(RunTypeProp);
            _Properties.Add(LockPosProp);
            _Properties.Add(CheckBoxProps);

            if (savedData != null && savedData.Help != null)
            {
                Help = new BasicHelpContent(savedData.Help);
            }
            // Falls back to empty flow-document help both when there is no saved data and when the
            // saved data has no help.
            if (Help == null)
            {
                Help = new BasicHelpContent(new HelpContent_ElementBase_XML { ContentType = HelpContentType.FlowDoc });
            }
        }

        /// <summary>
        /// Creates the pre- and post-action properties, which are given the component and its
        /// ParentWorkflow. A second call returns at once, so only the first call's savedData is
        /// restored. DoEnterComponent and DoExitComponent read these properties, so this must run
        /// before any enter or exit action fires while the workflow is loaded and not in design
        /// mode.
        /// </summary>
        public virtual void InitContextComponents(IWorklfowComponent_XML savedData)
        {
            if (PreActionProp != null)
            {
                // We don't want to do this multiple times.
                return;
            }
            PreActionProp = new PreActionProperty(MainAppContext, ParentWorkflow, this);
            if (savedData != null)
            {
                PreActionProp.RestoreData(savedData.Properties);
            }

            PostActionProp = new PostActionProperty(MainAppContext, ParentWorkflow, this);
            if (savedData != null)
            {
                PostActionProp.RestoreData(savedData.Properties);
            }

            // Added after the four constructor properties, so they are saved last.
            _Properties.Add(PreActionProp);
            _Properties.Add(PostActionProp);
        }

        void LockPosProp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (disposedValue)
            {
                return;
            }
            // LockPosProp changes to any other property name are ignored.
            if (e.PropertyName == "IsLocked")
            {
                SetChildLocks(LockPosProp.IsLocked);
            }
        }

        void RunTypeProp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentRunType")
            {
                UpdateChildRunType();
            }
        }

        /// <summary>
        /// Each property writes itself into the same Properties bag that the constructor and
        /// InitContextComponents restore from; Help is saved alongside.
        /// </summary>
        protected void SaveBaseComponentData(IWorklfowComponent_XML propertiesSave)
        {
            foreach (var prop in _Properties)
            {
                prop.SaveData(propertiesSave.Properties);
            }
            propertiesSave.Help = Help.GetHelpSaveData();
        }

        /// <summary>
        /// A child's data change marks this component dirty. The setter raises DataUpdated only on
        /// a real change, so the first child change reaches the parent's ChildDataUpdated and so on
        /// up the tree, while later changes stop here until the flag is cleared.
        /// </summary>
        protected virtual void ChildDataUpdated(object sender, EventArgs e)
        {
            IsDataDirty = true;
        }

        /// <summary>
        /// The base does nothing here, so a child's WorkflowUpdated goes no further unless a
        /// subclass overrides this.
        /// </summary>
        protected virtual void ChildWorkflowUpdated(object sender, EventArgs e)
        {
        }

        protected virtual void ChildWorkflowReordered(object sender, EventArgs e)
        {
            OnWorkflowReordred();
        }

        private bool _IsDataDirty;
        /// <summary>
        /// The setter raises DataUpdated and then PropertyChanged on both true-to-false and
        /// false-to-true changes, and raises nothing when the value is unchanged.
        /// </summary>
        public bool IsDataDirty
        {
            get
            {
                return _IsDataDirty;
            }
            protected set
            {
                if (_IsDataDirty != value)
                {
                    _IsDataDirty = value;
                    OnDataUpdated();
                    OnPropertyChanged("IsDataDirty");
                }
            }
        }

        /// <summary>
        /// Attached to the parent's HotPathChanging event. Only an active component passes it on to
        /// its own children and runs its exit actions, so an inactive branch is skipped entirely.
        /// </summary>
        public virtual void ParentSelectedChanging(object sender, WorkflowElementSelctionChangedEventArgs e)
        {
            if (Active)
            {
                OnHotPathChanging(true);
            }
        }

        /// <summary>
        /// Enter actions run only for active components, but PropertyChanged("Active") is raised on
        /// every child, so bindings read Active again whether the child is active or not.
        /// </summary>
        public virtual void ParentSelectedChanged(object sender, WorkflowElementSelctionChangedEventArgs e)
        {
            if (Active)
            {
                OnHotPathChanged(true);
            }
            OnPropertyChanged("Active");
        }

        /// <summary>
        /// Without a ParentWorkflow it treats loading as complete and design mode as off, so the
        /// actions still run.
        /// </summary>
        private void DoAction(bool IsEnter)
        {

            bool loadComplete = true;
            bool inDesignMode = false;
            if (ParentWorkflow != null)
            {
                loadComplete = ParentWorkflow.LoadComplete;
                inDesignMode = ParentWorkflow.DesignMode.EffectiveCheck;
            }
            
            if (IsEnter)
            {
                DoEnterComponent(loadComplete, inDesignMode);
            }
            else
            {
                DoExitComponent(loadComplete, inDesignMode);
            }
        }

        /// <summary>
        /// Runs the three PreActionProp steps in order (pre-logic, main logic, post-logic) against
        /// the context from GetSelectedContext. Nothing runs while the workflow is loading or in
        /// design mode.
        /// </summary>
        protected virtual void DoEnterComponent(bool loadComplete, bool inDesignMode)
        {
            if (loadComplete && !inDesignMode)
            {
                var context = GetSelectedContext();

                AppActions.PerformAction(PreActionProp.PreLogicAction, MainAppContext, context);
                AppActions.PerformAction(PreActionProp.LogicActionString, MainAppContext, context);
                AppActions.PerformAction(PreActionProp.PostLogicAction, MainAppContext, context);
            }
        }
        /// <summary>
        /// Runs the same three steps from PostActionProp, but against the application's
        /// CurrentIOContext instead of the selected context.
        /// </summary>
        protected virtual void DoExitComponent(bool loadComplete, bool inDesignMode)
        {
            if (loadComplete && !inDesignMode)
            {
                AppActions.PerformAction(PostActionProp.PreLogicAction, MainAppContext, MainAppContext.CurrentIOContext);
                AppActions.PerformAction(PostActionProp.LogicActionString, MainAppContext, MainAppContext.CurrentIOContext);
                AppActions.PerformAction(PostActionProp.PostLogicAction, MainAppContext, MainAppContext.CurrentIOContext);
            }
        }

        /// <summary>
        /// True when this component and every ancestor below the root are Active. The loop stops at
        /// the node with no parent, so the root's own Active is checked only when this component is
        /// the root. Example: this active, its parent inactive, grandparent the root; the loop
        /// breaks at the parent and returns false.
        /// </summary>
        protected bool IsHotPath()
        {
            if (!Active)
            {
                return false;
            }
            var workingFocus = this;
            bool isRoot = true;
            while (workingFocus.Parent != null)
            {
                if (!workingFocus.Active)
                {
                    isRoot = false;
                    break;
                }
                workingFocus = workingFocus.Parent;
            }
            return isRoot;
        }
        /// <summary>
        /// InnerSelect asks the parent for selection with IsOriginalRequest false, while _Select
        /// marks the request as original.
        /// </summary>
        protected virtual void InnerSelect()
        {
            OnSelectRequested(false);
        }
        public virtual void _Select()
        {
            OnSelectRequested(true);
        }

        /// <summary>
        /// Copying the delegate to a local before the null check means an unsubscribe on another
        /// thread cannot null it between the check and the call. Like every raiser here, this does
        /// nothing after disposal.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (!disposedValue)
            {
                var eve = PropertyChanged;
                if (eve != null) eve(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        void OnDataUpdated()
        {
            if (!disposedValue)
            {
                var eve = DataUpdated;
                if (eve != null) eve(this, new EventArgs());
            }
        }
        public virtual void OnWorkflowReordred()
        {
            if (!disposedValue)
            {
                var eve = WorkflowReordred;
                if (eve != null) eve(this, new EventArgs());
            }            
        }

        protected void OnWorkflowUpdated()
        {
            if (!disposedValue)
            {
                var eve = WorkflowUpdated;
                if (eve != null) eve(this, new EventArgs());
            }
        }

        protected void OnSelectRequested(bool originalObject)
        {
            if (!disposedValue)
            {
                var eve = SelectRequested;
                if (eve != null) eve(this, new WorkflowChildSelectRequestEventArgs(originalObject));
            }
        }

        /// <summary>
        /// Raises the event first, so active children run their exit actions, and only then runs
        /// this component's own exit actions; exits therefore go from the deepest active child
        /// upward.
        /// </summary>
        protected void OnHotPathChanging(bool doExitAction)
        {
            if (!disposedValue)
            {
                var eve = HotPathChanging;
                if (eve != null) eve(this, new WorkflowElementSelctionChangedEventArgs());
                if (doExitAction)
                {
                    DoAction(false);
                }
            }
        }

        /// <summary>
        /// Uses the opposite order to OnHotPathChanging: this component's enter actions run before
        /// the event reaches its children, so enters go from the top down. Active is announced
        /// again afterwards.
        /// </summary>
        protected void OnHotPathChanged(bool doEnterAction)
        {
            if (!disposedValue)
            {
                if (doEnterAction)
                {
                    DoAction(true);
                }
                var eve = HotPathChanged;
                if (eve != null) eve(this, new WorkflowElementSelctionChangedEventArgs());
                OnPropertyChanged("Active");
            }
        }

        /// <summary>
        /// Must mirror AddChildComponentEvents, detaching both the upward child handlers and the
        /// downward hot-path handlers; otherwise the removed child keeps receiving this component's
        /// selection changes.
        /// </summary>
        protected virtual void RemoveChildComponentEvents(WorkflowComponent component, bool disposing)
        {
            component.WorkflowUpdated -= ChildWorkflowUpdated;
            component.DataUpdated -= ChildDataUpdated;
            component.SelectRequested -= ChildSelectRequested;
            component.WorkflowReordred -= ChildWorkflowReordered;
            HotPathChanging -= component.ParentSelectedChanging;
            HotPathChanged -= component.ParentSelectedChanged;
        }

        /// <summary>
        /// Wires events in both directions: the child's update, select and reorder events go to
        /// this component's handlers, and this component's hot-path events go to the child.
        /// </summary>
        protected virtual void AddChildComponentEvents(WorkflowComponent component)
        {
            component.WorkflowUpdated += ChildWorkflowUpdated;
            component.DataUpdated += ChildDataUpdated;
            component.SelectRequested += ChildSelectRequested;
            component.WorkflowReordred += ChildWorkflowReordered;
            HotPathChanging += component.ParentSelectedChanging;
            HotPathChanged += component.ParentSelectedChanged;
        }
    }
    public class WorkflowElementSelctionChangedEventArgs : EventArgs
    {
    }
    /// <summary>
    /// IsOriginalRequest tells the handler whether the request came from the component itself
    /// (_Select or Activate) or from InnerSelect.
    /// </summary>
    public class WorkflowChildSelectRequestEventArgs : EventArgs
    {
        public bool IsOriginalRequest { get; private set; }
        public WorkflowChildSelectRequestEventArgs(bool isOriginalRequest)
        {
            IsOriginalRequest = isOriginalRequest;
        }
    }
}
 
namespace CalMAN_Workflow 
{
    public abstract partial class WorkflowComponent
    {
        /// <summary>
        /// Set at the start of Dispose(bool), so a second Dispose does nothing, and the event
        /// raisers and the lock handler go quiet while cleanup runs.
        /// </summary>
        protected bool disposedValue = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
                if (disposing)
                {
                    ManagedDispose();
                }
                NativeDispose();
            }
        }

        /// <summary>
        /// Disposes the action properties and detaches the run-type and lock handlers attached in
        /// the constructor. The null checks cover a component whose InitContextComponents never
        /// ran.
        /// </summary>
        protected virtual void ManagedDispose()
        {
            if(PreActionProp != null)
            {
                PreActionProp.Dispose();
                PreActionProp = null;
            }
            if (PostActionProp != null)
            {
                PostActionProp.Dispose();
                PostActionProp = null;
            }
            RunTypeProp.PropertyChanged -= RunTypeProp_PropertyChanged;
            LockPosProp.PropertyChanged -= LockPosProp_PropertyChanged;
        }
        
        /// <summary>
        /// Disposes every entry in _Properties, then drops the references to properties, event
        /// subscribers, parent and root workflow.
        /// </summary>
        protected virtual void NativeDispose()
        {
            foreach(var prop in _Properties)
            {
                if (prop != null)
                {
                    prop.Dispose();
                }
            }
            LockPosProp.Dispose();
            CheckBoxProps = null;
            TitleProp = null;
            RunTypeProp = null;
            LockPosProp = null;
            PreActionProp = null;
            PostActionProp = null;

            DataUpdated = null;
            WorkflowUpdated = null;
            WorkflowReordred = null;
            PropertyChanged = null;
            SelectRequested = null;
            HotPathChanged = null;

            Parent = null;
            ParentWorkflow = null;
        }
    }
}
