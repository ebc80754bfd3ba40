using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// A page of panels: a data history tab of a layout, or a report page. Saved panels are built
    /// by the workflow's restore queue, in the background or at once when the page is shown.
    /// </summary>
    public abstract class DataHistoryReportPageBase : WorkflowComponent
    {
        protected ObservableCollection<ChildWindow> _ChildWindows = new ObservableCollection<ChildWindow>();
        public ReadOnlyObservableCollection<ChildWindow> ChildWindows { get; private set; }

        /// <summary>
        /// Saved panels not built yet; the restore queue locks and empties it.
        /// </summary>
        public List<ChildWindowSaved> ChildsToRestore { get; private set; }

        /// <summary>
        /// The data this page shows: a calibration context for a data history, a report context
        /// for a report page.
        /// </summary>
        public IContextInfo calContext { get; protected set; }

        public DataHistoryReportPageBase(CalAppContext mainAppContext, LayoutReportBase parent, XML_DataHistory savedData)
            : base(mainAppContext, parent, savedData)
        {
            ChildWindows = new ReadOnlyObservableCollection<ChildWindow>(_ChildWindows);
            ChildsToRestore = new List<ChildWindowSaved>();
            if (savedData != null && savedData.LayoutItems != null)
            {
                ChildsToRestore.AddRange(savedData.LayoutItems);
            }
        }

        public abstract XML_DataHistory GetSaveData(WorkflowSaveRestoreTypes saveType);

        /// <summary>
        /// Prepares what the panels need before they are built; runs once per restore.
        /// </summary>
        public virtual void DoLocalInit()
        {
        }

        public int ItemsToRestoreCount
        {
            get
            {
                List<ChildWindowSaved> toRestore = ChildsToRestore;
                return toRestore != null ? toRestore.Count : 0;
            }
        }

        public void QueuedItemRestored()
        {
            OnPropertyChanged("ItemsToRestoreCount");
        }

        /// <summary>
        /// Builds the saved panels on the UI thread and adds them to the page.
        /// </summary>
        public void AddChartsRange(ChildWindowSaved[] savedWindows)
        {
            if (savedWindows.Length == 0)
            {
                return;
            }
            CalUISync.Instance.DoSendSync_((object blank) =>
            {
                foreach (ChildWindowSaved saved in savedWindows)
                {
                    ChildWindow window = ChildWindowFactory.RestoreChildWindowSaved(saved, this, MainAppContext);
                    if (window != null)
                    {
                        AddChildWindow(window);
                    }
                }
            });
        }

        public void AddChildWindow(ChildWindow window)
        {
            _ChildWindows.Add(window);
            OnWorkflowUpdated();
        }

        public void RemoveChildWindow(ChildWindow window)
        {
            if (_ChildWindows.Remove(window))
            {
                window.Dispose();
                OnWorkflowUpdated();
            }
        }

        /// <summary>
        /// Builds this page's remaining panels now, ahead of the background queue.
        /// </summary>
        public void RestoreWindows()
        {
            if (ItemsToRestoreCount > 0 && ParentWorkflow != null && ParentWorkflow.RestoreQueue != null)
            {
                ParentWorkflow.RestoreQueue.LoadPageNow(this);
            }
        }

        public override void DoPostRestoreWork(IWorkflowStatusSplash splash)
        {
            if (ItemsToRestoreCount > 0 && ParentWorkflow != null && ParentWorkflow.RestoreQueue != null)
            {
                ParentWorkflow.RestoreQueue.QueueLoadItem(this);
            }
        }

        /// <summary>
        /// The page's panels, built and not yet built, as saved panels.
        /// </summary>
        protected XML_DataHistory GetBaseSaveData(XML_DataHistoryType type)
        {
            XML_DataHistory saveData = new XML_DataHistory();
            saveData.Type = type;
            foreach (ChildWindow window in ChildWindows)
            {
                saveData.LayoutItems.Add(window.GetXMLData());
            }
            lock (ChildsToRestore)
            {
                saveData.LayoutItems.AddRange(ChildsToRestore);
            }
            SaveBaseComponentData(saveData);
            return saveData;
        }

        public override void SetChildLocks(bool newState)
        {
            if (disposedValue) { return; }
            LockPosProp.IsLocked = newState;
            foreach (ChildWindow window in ChildWindows)
            {
                window.BaseProps.IsLocked = newState;
            }
        }

        protected override void UpdateChildRunType()
        {
        }

        public override void ChildSelectRequested(object sender, WorkflowChildSelectRequestEventArgs e)
        {
        }

        public override bool Active
        {
            get
            {
                LayoutReportBase layout = Parent as LayoutReportBase;
                return layout != null && layout.SelectedHistory == this;
            }
        }

        public override CalContext GetSelectedContext()
        {
            return calContext as CalContext;
        }

        protected override void ManagedDispose()
        {
            foreach (ChildWindow window in _ChildWindows.ToArray())
            {
                window.Dispose();
            }
            _ChildWindows.Clear();
            base.ManagedDispose();
        }
    }
}
