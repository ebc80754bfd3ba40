/*
 * Models one layout within a category. It owns an ordered list of data histories, one of which is
 * selected, and layout-level colorspace options taken from the parent workflow's options. It also
 * holds a pattern-suppression checkbox, a button mode and a help selector. Both constructors set
 * the colorspace options first and only then build the option properties that wrap them, then
 * create or restore histories and select the first one. The suppression flag is pushed to the
 * global source response and to the selected history's context, and the two handlers hooked up for
 * that are removed again on dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cal.CalIO;
using CalAppPlatform;
using System.Windows;
using System.ComponentModel;

namespace CalMAN_Workflow
{
    public class Layout : LayoutReportBase, IVisibilityWorkflowComponent
    {
        public ColorspaceOptionsProperty ColorspaceOptionsProp { get; private set;}

        public CheckBoxProperty SupressPatterns { get => _SupressPatterns;}
        private CheckBoxProperty _SupressPatterns;
        public LayoutButtonModeProperty HideDefaultButtons { get => _HideDefaultButtons; }
        private LayoutButtonModeProperty _HideDefaultButtons;

        /// <summary>
        /// Chooses which colorspace option set the layout uses (the gamut/gamma variant when true);
        /// it is only read from save data and written back on save.
        /// </summary>
        private bool OverrideGamut;

        public IOptionParent LayoutColorspaceOptions { get; private set; }

        public LayoutHelpSelectorProperty LayoutHelp { get; private set; }
        public VisibilityBoolLogicProperty VisibilityProp { get; private set; }
        /// <summary>
        /// A layout always reports visible children, so a parent counting visibility never treats
        /// it as empty.
        /// </summary>
        public bool HasVisibleChildren { get => true; }

        /// <summary>
        /// Builds a fresh layout with one new history. LayoutColorspaceOptions must exist before
        /// BuildLayoutOptions, because the colorspace property is built from it.
        /// </summary>
        public Layout(CalAppContext mainAppContext, WorkflowComponent parent) : 
            base(mainAppContext, parent)
        {
            LayoutColorspaceOptions = (ParentWorkflow as Workflow).ColorspaceOptions.GetChildOptions("Layout " + TitleProp.Title, WorkflowColorspaceProperties.LayoutSettableColorspaceOptions, WorkflowColorspaceProperties.IsolateLevelsOptions);
            AddNewDataHistory();
            SelectedHistory = History[0];

            BuildLayoutOptions();

            InitContextComponents(null);
        }

        /// <summary>
        /// Restores a layout from save data, or copies one for a copy/paste restore type. Histories
        /// are rebuilt in saved order and the first is selected.
        /// </summary>
        public Layout(XML_Layout savedData, CalAppContext mainAppContext, WorkflowComponent parent, WorkflowSaveRestoreTypes restoreType, IWorkflowStatusSplash splash) : 
            base(mainAppContext, parent, savedData)
        {
            // With the override set, the option set that also exposes gamut and gamma is used;
            // otherwise it is the same set a new layout gets.
            OverrideGamut = savedData.OverrideLocalGamut;
            if (OverrideGamut)
            {
                LayoutColorspaceOptions = (ParentWorkflow as Workflow).ColorspaceOptions.GetChildOptions("Layout " + TitleProp.Title, WorkflowColorspaceProperties.LayoutSettableColorspaceOptionsWithGamutGamma, WorkflowColorspaceProperties.IsolateLevelsOptions);
            }
            else
            {
                LayoutColorspaceOptions = (ParentWorkflow as Workflow).ColorspaceOptions.GetChildOptions("Layout " + TitleProp.Title, WorkflowColorspaceProperties.LayoutSettableColorspaceOptions, WorkflowColorspaceProperties.IsolateLevelsOptions);
            }

                BuildLayoutOptions();

            if (savedData != null)
            {
                if (savedData.LayoutColorspaceOptions != null)
                {
                    LayoutColorspaceOptions.RestoreSerializedData(savedData.LayoutColorspaceOptions);
                }
                // If no layout-level options were saved, the context options of the first saved
                // history are used instead, when a first saved history exists.
                if (savedData.LayoutColorspaceOptions == null && savedData.History != null && savedData.History.Count > 0 && savedData.History[0].saveData != null && savedData.History[0].saveData.ContextOptions != null)
                {
                    LayoutColorspaceOptions.RestoreSerializedData(savedData.History[0].saveData.ContextOptions);
                }

                if (splash != null)
                { splash.Status = Localizer.LOC("INIT_LOADING_LAYOUT") + TitleProp.Title; }
                // A null history list gets one fresh history. An empty but non-null list adds none
                // and falls through to the exception below.
                if (savedData.History != null)
                {
                    foreach (XML_DataHistory h in savedData.History)
                    {
                        DataHistory dh = new DataHistory(h, mainAppContext, this, restoreType);
                        AddChildComponentEvents(dh);
                        _History.Add(dh);
                    }
                }
                else
                {
                    AddNewDataHistory();
                }
            }

            // Every layout must end up with at least one history, since SelectedHistory and
            // GetSelectedContext assume one exists.
            if (History.Count == 0) { throw new Exception("historyPage did not conatin any Data History"); }

            SelectedHistory = History[0];

            InitContextComponents(savedData);

            // The three option properties restore from a ChildWindowSaved, so the layout's saved
            // property list is wrapped in one to reuse that path.
            ChildWindowSaved fake = new ChildWindowSaved();
            fake.Properties = savedData.Properties;
            
            SupressPatterns.RestoreData(fake);
            HideDefaultButtons.RestoreData(fake);
            LayoutHelp.RestoreData(fake);
        }

        /// <summary>
        /// Adds the visibility logic property after the base context components, restoring its
        /// state from the saved properties when there are any.
        /// </summary>
        public override void InitContextComponents(IWorklfowComponent_XML savedData)
        {
            base.InitContextComponents(savedData);
            VisibilityProp = new VisibilityBoolLogicProperty(MainAppContext, ParentWorkflow, this);
            if (savedData != null) { VisibilityProp.RestoreData(savedData.Properties); }
            _Properties.Add(VisibilityProp);
        }

        /// <summary>
        /// Reacts when the global hardware swaps its source response. The new response only takes
        /// this layout's suppression flag if the layout has a parent and is on the hot path.
        /// </summary>
        void MainAppContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SourceResponse" && Parent != null && this.IsHotPath() && MainAppContext.GlobalHardware.SourceResponse != null)
            {
                MainAppContext.GlobalHardware.SourceResponse.SupressPatterns = SupressPatterns.EffectiveCheck;
            }
        }

        /// <summary>
        /// When the effective check changes, the flag is written to the selected history's source
        /// response, but only if its context is a writable CalContext with a source response.
        /// </summary>
        private void SupressPatterns_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EffectiveCheck")
            {
                CalContext writableContext = SelectedHistory.calContext as CalContext;
                if (writableContext != null && writableContext.SourceResponse != null)
                {
                    writableContext.SourceResponse.SupressPatterns = SupressPatterns.EffectiveCheck;
                }
            }
        }

        /// <summary>
        /// True only when the parent category has this layout selected; it does not check whether
        /// the category itself is selected.
        /// </summary>
        public override bool Active
        {
            get
            {
                LayoutCategory cat = Parent as LayoutCategory;
                return cat != null && cat.SelectedLayout == this;
            }
        }

        protected override void DoEnterComponent(bool loadComplete, bool inDesignMode)
        {
            // This is set before the base enter logic runs, so anything it triggers already sees
            // this layout's suppression state. With no source connected (the last one was
            // disconnected) there is nothing to set.
            if (MainAppContext.GlobalHardware.SourceResponse != null)
                MainAppContext.GlobalHardware.SourceResponse.SupressPatterns = SupressPatterns.EffectiveCheck;
            base.DoEnterComponent(loadComplete, inDesignMode);
        }

        protected override void DoExitComponent(bool loadComplete, bool inDesignMode)
        {
            base.DoExitComponent(loadComplete, inDesignMode);
        }
        
        /// <summary>
        /// Creates the option properties and hooks their handlers; ManagedDispose unhooks the same
        /// two handlers. It is called once per constructor, so each instance subscribes once.
        /// </summary>
        private void BuildLayoutOptions()
        {
            _SupressPatterns = new CheckBoxProperty(CheckBoxTypes.SUPRESS_PATTERN);
            _HideDefaultButtons = new LayoutButtonModeProperty();
            ColorspaceOptionsProp = new ColorspaceOptionsProperty(false, LayoutColorspaceOptions, MainAppContext);

            SupressPatterns.PropertyChanged += SupressPatterns_PropertyChanged;
            MainAppContext.GlobalHardware.PropertyChanged += MainAppContext_PropertyChanged;

            LayoutHelp = new LayoutHelpSelectorProperty(CalAppContext.RoboHelp);
            _Properties.Add(ColorspaceOptionsProp);
            _Properties.Add(HideDefaultButtons);
            _Properties.Add(LayoutHelp);
            // The suppression checkbox goes into the checkbox list rather than _Properties, unlike
            // the other three properties.
            CheckBoxProps.CheckBoxes.Add(SupressPatterns);
        }

        /// <summary>
        /// Writes the gamut override, each history in list order and the serialized layout options.
        /// On reload the saved options block therefore takes the first restore branch.
        /// </summary>
        public override XML_Layout GetSaveData(WorkflowSaveRestoreTypes saveType)
        {
            XML_Layout saveData = new XML_Layout();
            saveData.Type = XML_LayoutType.Layout;

            saveData.OverrideLocalGamut = OverrideGamut;

            foreach (DataHistory h in History) { saveData.History.Add(h.GetSaveData(saveType)); }
            saveData.LayoutColorspaceOptions = LayoutColorspaceOptions.GetSerializedData();
            SaveBaseComponentData(saveData);

            return saveData;
        }

        /// <summary>
        /// Runs post-restore work on every history in order, updating the splash text first when
        /// one is given.
        /// </summary>
        public override void DoPostRestoreWork(IWorkflowStatusSplash splash)
        {
            if (splash != null)
            { splash.Status = Localizer.LOC("INIT_LOADING_WINDOWS") + " " + TitleProp.Title; }
            foreach (DataHistoryReportPageBase h in History)
            {
                (h as DataHistory).DoPostRestoreWork(splash);
            }
        }

        /// <summary>
        /// Only data histories are selected here; any other sender is ignored.
        /// </summary>
        public override void ChildSelectRequested(object sender, WorkflowChildSelectRequestEventArgs e)
        {
            if (sender is DataHistory)
            {
                SelectedHistory = sender as DataHistory;
                InnerSelect();
                // Only the request that started the selection moves the application's active
                // element, so forwarded requests leave it unchanged.
                if (e.IsOriginalRequest)
                {
                    MainAppContext.ActiveElement = SelectedHistory;
                }
            }
        }

        /// <summary>
        /// Works in two steps. If the layout's own lock differs from newState, only that lock
        /// changes; otherwise the value is pushed to every history. Calling with true twice first
        /// locks the layout, then its histories.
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
                foreach (DataHistory h in History)
                {
                    h.SetChildLocks(newState);
                }
            }
        }

        /// <summary>
        /// Adds a history and returns it. The first history is created empty; later ones are copies
        /// of the first, made by a save and restore round trip followed by post-restore and local
        /// init.
        /// </summary>
        public DataHistory AddNewDataHistory()
        {
            
            DataHistory dh;
            if (_History.Count == 0)
            {
                dh = new DataHistory(MainAppContext, this);
            }
            else
            {
                dh = new DataHistory((History[0] as DataHistory).GetSaveData(WorkflowSaveRestoreTypes.WorkflowCopyPate), MainAppContext, this, WorkflowSaveRestoreTypes.WorkflowCopyPate);
                dh.DoPostRestoreWork(null);
                dh.DoLocalInit();
            }
            // Picks the first free name starting from count + 1. For example, with "History 1" and
            // "History 3" present (count 2), "History 3" is taken, so "History 4" is used.
            int historyNum = _History.Count + 1;
            string historyName = Localizer.LOC("HISTORY") + " " + historyNum.ToString();
            while (-1 != FindHistoryByName(historyName))
            {
                historyNum++;
                historyName = Localizer.LOC("HISTORY") + " " + historyNum.ToString();
            }
            dh.TitleProp.Title = historyName;
            // New histories take the layout's current run type; event hookup comes before the
            // insert so the child is wired when the collection change is raised.
            dh.RunTypeProp.CurrentRunType = RunTypeProp.CurrentRunType;
            AddChildComponentEvents(dh);
            _History.Add(dh);
            OnWorkflowReordred();
            return dh;
        }

        private DataHistory _SelectedHistory;
        /// <summary>
        /// Accepts only a DataHistory that is already in the list and differs from the current one.
        /// Null, foreign or repeated values change nothing and raise no notification.
        /// </summary>
        public override DataHistoryReportPageBase SelectedHistory
        {
            get { return _SelectedHistory; }
            set
            {
                bool changeFailure = true;
                DataHistory dh = value as DataHistory;
                if (dh != null && History.Contains(dh) && dh != _SelectedHistory)
                {
                    OnHotPathChanging(false);
                    _SelectedHistory = dh;
                    OnHotPathChanged(false);
                    changeFailure = false;
                }
                if (changeFailure == false)
                {
                    OnPropertyChanged("SelectedHistory");
                }
            }
        }

        /// <summary>
        /// Keeps at least one history: it returns false when only one exists and true otherwise.
        /// </summary>
        public bool RemoveHistory(DataHistory dh)
        {
            if (_History.Count > 1)
            {
                int index = History.IndexOf(dh);
                if (_History.Remove(dh))
                {
                    RemoveChildComponentEvents(dh, true);
                    // If the removed history was selected, selection goes to the item that moved
                    // into its index, or to the previous one if it was last. For example, removing
                    // index 2 of 3 selects index 1.
                    if (dh == SelectedHistory)
                    {
                        if (index < History.Count)
                        {
                            SelectedHistory = History[index];
                        }
                        else
                        {
                            SelectedHistory = History[index - 1];
                        }
                    }
                    OnWorkflowReordred();
                    dh.Dispose();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns this layout's position within its category, or -1 when the parent is not a
        /// LayoutCategory.
        /// </summary>
        public int GetLayoutIndex()
        {
            LayoutCategory cat = Parent as LayoutCategory;
            if (cat != null)
            { return cat.Layouts.IndexOf(this); }
            return -1;
        }

        /// <summary>
        /// Copies the layout's run type onto every history.
        /// </summary>
        protected override void UpdateChildRunType()
        {
            foreach (DataHistory i in History)
            {
                i.RunTypeProp.CurrentRunType = RunTypeProp.CurrentRunType;
            }
        }

        public override void ClearData()
        {
            foreach (DataHistoryReportPageBase h in History) { h.ClearData(); }
        }

        /// <summary>
        /// Unhooks the handlers from BuildLayoutOptions, then disposes each history from a snapshot
        /// array. The collections, selection and options are released before the base dispose runs.
        /// </summary>
        protected override void ManagedDispose()
        {
            SupressPatterns.PropertyChanged -= SupressPatterns_PropertyChanged;
            MainAppContext.GlobalHardware.PropertyChanged -= MainAppContext_PropertyChanged;

            DataHistory[] disposalHistory = _History.Cast<DataHistory>().ToArray();
            foreach (DataHistory h in disposalHistory)
            {
                RemoveChildComponentEvents(h, true);
                h.Dispose();
            }
            History = null;
            _History = null;
            _SelectedHistory = null;

            LayoutColorspaceOptions.Dispose();
            LayoutColorspaceOptions = null;
            base.ManagedDispose();
        }

        /// <summary>
        /// Builds save data for a default layout: numbered 1 with a single empty history, no saved
        /// options and no gamut override set.
        /// </summary>
        public static XML_Layout GetEmptyLayout_XML()
        {
            XML_Layout emptyLayout = new XML_Layout();
            emptyLayout.Type = XML_LayoutType.Layout;
            emptyLayout.Title = Localizer.LOC("DEFAULT_LAYOUT_NAME") + " " + 1;
            emptyLayout.Type = XML_LayoutType.Layout;
            emptyLayout.History = new List<XML_DataHistory>(1) { DataHistory.GetEmptyDataHistory() };
            return emptyLayout;
        }

        /// <summary>
        /// Delegates to the selected history, which the constructors guarantee exists.
        /// </summary>
        public override CalContext GetSelectedContext()
        {
            return SelectedHistory.GetSelectedContext();
        }
    }
}
