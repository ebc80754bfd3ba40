/*
 * Groups the layouts of one workflow category and tracks which layout is selected. It keeps
 * CalContextCount, a count of its layouts that goes up on each add and down on each removal.
 * Layouts sit in a private observable collection exposed read-only. Adding, restoring, moving and
 * removing layouts keeps selection valid and raises workflow reorder notifications. Hot-path
 * notifications pass down only while the parent Workflow has this category selected. Child
 * visibility events and the workflow's design-mode event are subscribed on setup and removed on
 * removal or dispose.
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
    /// <summary>
    /// New categories start with one selected layout, and restored ones must contain at least one
    /// layout, so SelectedLayout is set after construction.
    /// </summary>
    public class LayoutCategory : WorkflowComponent, IVisibilityWorkflowComponent
    {
        private ObservableCollection<Layout> _Layouts;
        public ReadOnlyObservableCollection<Layout> Layouts { get; private set; }

        public VisibilityBoolLogicProperty VisibilityProp { get; private set; }

        /// <summary>
        /// Creates a category holding one default layout. InitContextComponents runs last because
        /// it hooks the parent workflow's design-mode events.
        /// </summary>
        public LayoutCategory(CalAppContext mainAppContext, WorkflowComponent parent) :
            base(mainAppContext, parent)
        {
            InitLayoutObjectsOnUI();
            
            AddNewLayout();
            SelectedLayout = Layouts[0];

            InitContextComponents(null);
        }

        /// <summary>
        /// Restores layouts in saved order. Entries whose type is not Layout are skipped, and if
        /// none remain an exception is thrown.
        /// </summary>
        public LayoutCategory(XML_LayoutCategory savedData, CalAppContext mainAppContext, WorkflowComponent parent, WorkflowSaveRestoreTypes restoreType, IWorkflowStatusSplash splash) :
            base(mainAppContext, parent, savedData)
        {
            InitLayoutObjectsOnUI();

            if (savedData.Layouts != null)
            {
                foreach (XML_Layout l in savedData.Layouts)
                {
                    if (l.Type == XML_LayoutType.Layout)
                    {
                        Layout layout = new Layout(l, mainAppContext, this, restoreType, splash);
                        // The count goes up once per layout, not per history.
                        CalContextCount++;
                        AddChildComponentEvents(layout);
                        _Layouts.Add(layout);
                    }
                }
            }

            if (_Layouts.Count == 0) { throw new Exception("historyPage Category did not contain any Layouts or Reports"); }

            SelectedLayout = Layouts[0];
            InitContextComponents(savedData);
        }

        /// <summary>
        /// Adds the visibility property, restoring it from saved properties when given, and
        /// subscribes to design-mode changes; ManagedDispose removes that subscription.
        /// </summary>
        public override void InitContextComponents(IWorklfowComponent_XML savedData)
        {
            base.InitContextComponents(savedData);
            VisibilityProp = new VisibilityBoolLogicProperty(MainAppContext, ParentWorkflow, this);
            if (savedData != null) { VisibilityProp.RestoreData(savedData.Properties); }
            _Properties.Add(VisibilityProp);
            ParentWorkflow.DesignMode.PropertyChanged += DesignMode_PropertyChanged;
            UpdateVisibilityCount();
        }


        void DesignMode_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EffectiveCheck")
            {
                UpdateVisibilityCount();
            }
        }

        /// <summary>
        /// Both fields are recreated together, so the read-only view always wraps the current
        /// private collection.
        /// </summary>
        private void InitLayoutObjectsOnUI()
        {
            _Layouts = new ObservableCollection<Layout>();
            Layouts = new ReadOnlyObservableCollection<Layout>(_Layouts);
        }

        /// <summary>
        /// Saves each layout in display order, followed by the base component data.
        /// </summary>
        public XML_LayoutCategory GetSaveData(WorkflowSaveRestoreTypes saveType)
        {
            XML_LayoutCategory saveData = new XML_LayoutCategory();

            foreach (LayoutReportBase l in Layouts) { saveData.Layouts.Add(l.GetSaveData(saveType)); }
            SaveBaseComponentData(saveData);

            return saveData;
        }

        public override void DoPostRestoreWork(IWorkflowStatusSplash splash)
        {
            foreach (Layout l in _Layouts) { l.DoPostRestoreWork(splash); }
        }

        /// <summary>
        /// Works in two steps like the layouts: a lock value that differs from the category's own
        /// lock changes only that lock, and a matching value is passed on to each layout.
        /// </summary>
        public override void SetChildLocks(bool newState)
        {
            if (disposedValue) { return; }
            if (LockPosProp.IsLocked != newState)
            {
                LockPosProp.IsLocked = newState;
            }
            else
            {
                foreach (Layout l in Layouts)
                {
                    l.SetChildLocks(newState);
                }
            }
        }

        /// <summary>
        /// Ignores null and layouts that are not members. Hot-path notifications surround the
        /// change only while the category is active. The property notification is raised even when
        /// the same layout is set again.
        /// </summary>
        public Layout SelectedLayout
        {
            get
            {
                return _SelectedLayout;
            }
            set
            {
                if (value != null && Layouts.Contains(value))
                {
                    if (value != _SelectedLayout)
                    {
                        bool active = Active;
                        if (active) { OnHotPathChanging(false); }
                        _SelectedLayout = value;
                        if (active) { OnHotPathChanged(false); }
                    }
                    OnPropertyChanged("SelectedLayout");
                }
            }
        }

        /// <summary>
        /// Handles selection requests from layouts only, and moves the active element only for the
        /// originating request.
        /// </summary>
        public override void ChildSelectRequested(object sender, WorkflowChildSelectRequestEventArgs e)
        {
            if (sender is Layout)
            {
                SelectedLayout = sender as Layout;
                InnerSelect();
                if (e.IsOriginalRequest)
                {
                    MainAppContext.ActiveElement = SelectedLayout;
                }
            }
        }

        private Layout _SelectedLayout;

        private int _CalContextCount;
        /// <summary>
        /// The setter is private; the count changes through restore, AddNewLayout and RemoveLayout,
        /// and notifications fire only on an actual change.
        /// </summary>
        public int CalContextCount
        {
            get { return _CalContextCount; }
            private set {
                if (_CalContextCount != value)
                {
                    _CalContextCount = value;
                    OnPropertyChanged("CalContextCount");
                }
            } 
        }

        private void UpdateHistoryCount()
        {
            int cont = 0;
            foreach (LayoutReportBase c in Layouts)
            {
                if (c is Layout)
                {
                    foreach (DataHistory d in c.History)
                    {
                        cont++;
                    }
                }
            }
            CalContextCount = cont;
        }

        /// <summary>
        /// True only when the parent Workflow has selected this category.
        /// </summary>
        public override bool Active
        {
            get
            {
                Workflow wf = Parent as Workflow;
                return wf != null && wf.SelectedCategory == this;
            }
        }

        /// <summary>
        /// Passes the parent's selection change on as a hot-path change only while this category is
        /// the selected one.
        /// </summary>
        public override void ParentSelectedChanging(object sender, WorkflowElementSelctionChangedEventArgs e)
        {
            if (Active)
            {
                OnHotPathChanging(true);
            }
        }

        public override void ParentSelectedChanged(object sender, WorkflowElementSelctionChangedEventArgs e)
        {
            if (Active)
            {
                OnHotPathChanged(true);
            }
        }

        /// <summary>
        /// Names the layout by position, so with two layouts the new one gets "DEFAULT_LAYOUT_NAME
        /// 3" in localized form; unlike histories, the name is not checked for uniqueness.
        /// </summary>
        public Layout AddNewLayout()
        {
            Layout l = new Layout(MainAppContext, this);
            l.TitleProp.Title = Localizer.LOC("DEFAULT_LAYOUT_NAME") + " " + (Layouts.Count + 1);
            l.RunTypeProp.CurrentRunType = RunTypeProp.CurrentRunType;
            AddChildComponentEvents(l);
            _Layouts.Add(l);
            CalContextCount++;
            OnWorkflowReordred();
            return l;
        }

        /// <summary>
        /// Adds a layout built from save data using the copy/paste restore type and no splash. Its
        /// title comes from that data.
        /// </summary>
        public Layout AddNewLayout(XML_Layout saveData)
        {
            Layout l = new Layout(saveData, MainAppContext, this, WorkflowSaveRestoreTypes.WorkflowCopyPate, null);
            AddChildComponentEvents(l);
            _Layouts.Add(l);
            CalContextCount++;
            OnWorkflowReordred();
            return l;
        }

        /// <summary>
        /// Listens both to the child's visibility statement and to the child itself.
        /// OnChildVisibilityChanged filters the property names.
        /// </summary>
        protected override void AddChildComponentEvents(WorkflowComponent component)
        {
            base.AddChildComponentEvents(component);
            IVisibilityWorkflowComponent vChild = component as IVisibilityWorkflowComponent;
            if (vChild != null)
            {
                vChild.VisibilityProp.Statement.PropertyChanged += OnChildVisibilityChanged;
                vChild.PropertyChanged += OnChildVisibilityChanged;
            }
            UpdateVisibilityCount();
        }

        /// <summary>
        /// Mirrors AddChildComponentEvents. The visibility recount is skipped when disposing.
        /// </summary>
        protected override void RemoveChildComponentEvents(WorkflowComponent component, bool disposing = false)
        {
            base.RemoveChildComponentEvents(component, disposing);
            IVisibilityWorkflowComponent vChild = component as IVisibilityWorkflowComponent;
            if (vChild != null)
            {
                vChild.VisibilityProp.Statement.PropertyChanged -= OnChildVisibilityChanged;
                vChild.PropertyChanged -= OnChildVisibilityChanged;
            }
            if (!disposing) { UpdateVisibilityCount(); }
        }

        void OnChildVisibilityChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // "IsTrue" comes from a visibility statement and "HasVisibleChildren" from a child
            // component.
            if (e.PropertyName == "IsTrue" || e.PropertyName == "HasVisibleChildren")
            {
                UpdateVisibilityCount();
            }
        }

        private void UpdateVisibilityCount()
        {
        }

        /// <summary>
        /// Starts true and raises a notification only when the value changes.
        /// </summary>
        private bool _HasVisibleChildren = true;
        public bool HasVisibleChildren
        {
            get { return _HasVisibleChildren; }
            set { if (value != _HasVisibleChildren)
                {
                    _HasVisibleChildren = value;
                    OnPropertyChanged("HasVisibleChildren");
                }
            }
        }

        /// <summary>
        /// Swaps a layout one place later and reselects it. The last layout and non-members are
        /// left unchanged; for example, index 0 of 3 moves to index 1.
        /// </summary>
        public void MoveDown(Layout layout)
        {
            if (_Layouts.Contains(layout))
            {
                int index = _Layouts.IndexOf(layout);
                if (index >= _Layouts.Count - 1) { return; }
                _Layouts.Remove(layout);
                _Layouts.Insert(index + 1, layout);
                OnWorkflowReordred();
                layout._Select();
            }
        }

        /// <summary>
        /// Mirror of MoveDown: the first layout and non-members are left unchanged.
        /// </summary>
        public void MoveUp(Layout layout)
        {
            if (_Layouts.Contains(layout))
            {
                int index = _Layouts.IndexOf(layout);
                if (0 >= index) { return; }
                _Layouts.Remove(layout);
                _Layouts.Insert(index - 1, layout);
                OnWorkflowReordred();
                layout._Select();
            }
        }

        /// <summary>
        /// Refuses when the category has one layout, or when the parent Workflow's context count is
        /// 1. Otherwise it removes, unhooks, fixes selection to the same index or the previous one,
        /// notifies the reorder and then disposes the layout.
        /// </summary>
        public bool RemoveLayout(Layout l)
        {
            if (_Layouts.Count <= 1) { return false; }

            bool removed = false;
            bool notRemovable = (Parent as Workflow).CalContextCount == 1 && l != null;

            if (_Layouts.Contains(l) && notRemovable == false)
            {
                int index = _Layouts.IndexOf(l);
                removed = _Layouts.Remove(l);
                if (removed)
                {
                    if(l != null){ CalContextCount--; }
                    RemoveChildComponentEvents(l, false);
                    if (l == SelectedLayout)
                    {
                        if (index < _Layouts.Count)
                        {
                            SelectedLayout = Layouts[index];
                        }
                        else
                        {
                            SelectedLayout = Layouts[index - 1];
                        }
                    }
                    OnWorkflowReordred();
                    l.Dispose();
                }
            }
            return removed;
        }

        /// <summary>
        /// Position within the parent Workflow's categories, or -1 without a Workflow parent.
        /// </summary>
        public int GetCategoryIndex()
        {
            Workflow wf = Parent as Workflow;
            if (wf != null)
            { return wf.LayoutCategories.IndexOf(this); }
            return -1;
        }


        protected override void UpdateChildRunType()
        {
            foreach (Layout i in Layouts)
            {
                i.RunTypeProp.CurrentRunType = RunTypeProp.CurrentRunType;
            }
        }

        public override void ClearData()
        {
            foreach (Layout l in Layouts) { l.ClearData(); }
        }

        /// <summary>
        /// Takes a snapshot before the collection is cleared. Each layout is unhooked in disposing
        /// mode, so no recount runs, and is then disposed. The design-mode handler is removed last,
        /// before the base dispose.
        /// </summary>
        protected override void ManagedDispose()
        {
            Layout[] disposalLayouts = _Layouts.ToArray();

            _Layouts = null;

            foreach (LayoutReportBase l in disposalLayouts)
            {
                RemoveChildComponentEvents(l, true);
                l.Dispose();
            }
            _SelectedLayout = null;
            Layouts = null;
            ParentWorkflow.DesignMode.PropertyChanged -= DesignMode_PropertyChanged;
            base.ManagedDispose();
        }

        /// <summary>
        /// Builds save data for a default category: one layout with the full toolbar button mode
        /// and one empty, numbered history with no layout items and empty context data.
        /// </summary>
        public static XML_LayoutCategory GetEmptyWorkflowCategory_XML()
        {
            XML_LayoutCategory emptyCategory = new XML_LayoutCategory();
            emptyCategory.Title = Localizer.LOC("CATEGORY") + " " + 1;

            emptyCategory.Layouts = new List<XML_Layout>(1) { new XML_Layout() };
            emptyCategory.Layouts[0].Type = XML_LayoutType.Layout;
            emptyCategory.Layouts[0].Title = Localizer.LOC("DEFAULT_LAYOUT_NAME") + " " + 1;
            emptyCategory.Layouts[0].Properties.Add( new ChildWindowSavedProperty(LayoutButtonModeProperty.LayoutButtonMode_Key, LayoutButtonModes.Toolbar_Full.ToString()));
            emptyCategory.Layouts[0].History = new List<XML_DataHistory>();
            emptyCategory.Layouts[0].History.Add(new XML_DataHistory());
            emptyCategory.Layouts[0].History[0].Title = Localizer.LOC("HISTORY") + " " + 1;
            emptyCategory.Layouts[0].History[0].Type = XML_DataHistoryType.DataHistory;
            emptyCategory.Layouts[0].History[0].LayoutItems = new List<ChildWindowSaved>();
            emptyCategory.Layouts[0].History[0].saveData = new Cal.CalIO.XML_ContextData();
            return emptyCategory;
        }

        /// <summary>
        /// Delegates to the selected layout, which the constructors always set.
        /// </summary>
        public override CalContext GetSelectedContext()
        {
            return SelectedLayout.GetSelectedContext();
        }
    }
}
