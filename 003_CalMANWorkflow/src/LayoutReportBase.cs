/*
 * Shared base for layout-like components that own an ordered list of history pages. Subclasses
 * supply selection and save data. The private observable list is exposed through a read-only
 * wrapper. ItemsToRestoreCount sums the children's counts and re-raises their change
 * notifications. Selecting the component first restores the selected history's windows, and the
 * navigation and move helpers work on list positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cal.CalIO;
using CalAppPlatform;
using System.Collections.ObjectModel;
using System.Windows;

namespace CalMAN_Workflow
{
    public abstract class LayoutReportBase : WorkflowComponent
    {
        protected ObservableCollection<DataHistoryReportPageBase> _History;

        public ReadOnlyObservableCollection<DataHistoryReportPageBase> History { get; protected set;}

        public abstract XML_Layout GetSaveData(WorkflowSaveRestoreTypes saveType);
        public abstract DataHistoryReportPageBase SelectedHistory { get; set; }

        public LayoutReportBase(CalAppContext mainAppContext, WorkflowComponent parent) :
            base(mainAppContext, parent)
        {
            InitHistoryCollection();
        }

        public LayoutReportBase(CalAppContext mainAppContext, WorkflowComponent parent, XML_Layout saveData) :
            base(mainAppContext, parent, saveData)
        {
            InitHistoryCollection();
        }

        private void InitHistoryCollection()
        {
            _History = new ObservableCollection<DataHistoryReportPageBase>();
            History = new ReadOnlyObservableCollection<DataHistoryReportPageBase>(_History);
        }

        /// <summary>
        /// The unhook here mirrors AddChildComponentEvents, so a removed page no longer bubbles its
        /// restore-count changes.
        /// </summary>
        protected override void RemoveChildComponentEvents(WorkflowComponent component, bool disposing = false)
        {
            base.RemoveChildComponentEvents(component, disposing);
            component.PropertyChanged -= component_PropertyChanged;
        }

        protected override void AddChildComponentEvents(WorkflowComponent component)
        {
            base.AddChildComponentEvents(component);
            component.PropertyChanged += component_PropertyChanged;
        }

        /// <summary>
        /// Computed on each read as the sum over all histories; it is zero with no histories.
        /// </summary>
        public int ItemsToRestoreCount
        {
            get
            {
                return History.Sum((h) => h.ItemsToRestoreCount);
            }
        }

        void component_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ItemsToRestoreCount")
            {
                OnPropertyChanged("ItemsToRestoreCount");
            }
        }

        /// <summary>
        /// Restores the selected history's windows before the base selection runs, so
        /// SelectedHistory must not be null here.
        /// </summary>
        public override void _Select()
        {
            SelectedHistory.RestoreWindows();
            base._Select();
        }

        protected override void InnerSelect()
        {
            SelectedHistory.RestoreWindows();
            base.InnerSelect();
        }

        public DataHistoryReportPageBase GetNextDataHistory()
        {
            return GetNextDataHistory(SelectedHistory);
        }


        /// <summary>
        /// Returns the page after dh, or null when dh is the last one.
        /// </summary>
        public DataHistoryReportPageBase GetNextDataHistory(DataHistoryReportPageBase dh)
        {
            int index = _History.IndexOf(dh);
            if (index < _History.Count - 1)
            {
                return History[index + 1];
            }
            return null;
        }

        /// <summary>
        /// Returns the index of the first page whose title matches exactly (case-sensitive), or -1
        /// when none does.
        /// </summary>
        public int FindHistoryByName(string name)
        {
            foreach (DataHistoryReportPageBase h in History)
            {
                if (name == h.TitleProp.Title) { return _History.IndexOf(h); }
            }
            return -1;
        }

        public DataHistoryReportPageBase GetPreviousDataHistory()
        {
            return GetPreviousDataHistory(SelectedHistory);
        }

        /// <summary>
        /// Returns the page before dh, or null when dh is the first one or not in the list.
        /// </summary>
        public DataHistoryReportPageBase GetPreviousDataHistory(DataHistoryReportPageBase dh)
        {
            int index = _History.IndexOf(dh);
            if (index >= 1)
            {
                return History[index - 1];
            }
            return null;
        }


        /// <summary>
        /// Moves a page one place later and reselects it. It does nothing for the last page or a
        /// non-member; MoveUp mirrors this for the first page.
        /// </summary>
        public void MoveDown(DataHistoryReportPageBase historyPage)
        {
            if (_History.Contains(historyPage))
            {
                int index = _History.IndexOf(historyPage);
                if (index >= _History.Count - 1) { return; }
                _History.Remove(historyPage);
                _History.Insert(index + 1, historyPage);
                OnWorkflowReordred();
                historyPage._Select();
            }
        }

        public void MoveUp(DataHistoryReportPageBase historyPage)
        {
            if (_History.Contains(historyPage))
            {
                int index = _History.IndexOf(historyPage);
                if (0 >= index) { return; }
                _History.Remove(historyPage);
                _History.Insert(index - 1, historyPage);
                OnWorkflowReordred();
                historyPage._Select();
            }
        }
    }

}
