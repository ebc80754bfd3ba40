/*
 * Manages one report source inside a workflow. It restores its title and data-source selection
 * from saved XML, keeps a list of report contexts that follows the contexts selected in the data
 * source, and writes itself back to XML. The first list entry is the primary context exposed as
 * ReportData, and OptionsVM_PropertyChanged copies any option change on it to the other entries.
 * ImportData resizes and refreshes the list from DataSourceProp.SelectedContexts, creating
 * contexts with their own child options when the list grows. Dispose releases the data source
 * property, the contexts and the option tree; the finalizer runs the same cleanup but skips
 * DataSourceProp and the contexts.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using CalBinding;

using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Carries a report request type to event handlers. The value is fixed once the object is
    /// built.
    /// </summary>
    public class ReportRequestEventArgs : EventArgs
    {
        public readonly ReportRequestType Request;
        public ReportRequestEventArgs(ReportRequestType request)
        {
            this.Request = request;
        }
    }

    public class ReportSource : IDisposable, INotifyPropertyChanged
    {
        #region IDisposable Support

        public event PropertyChangedEventHandler PropertyChanged;
        private CalAppContext mainAppContext;
        /// <summary>
        /// The option node owned by this source: a child of the workflow's colorspace options,
        /// named after the title. Every report context's options are created beneath it.
        /// </summary>
        private IOptionParent reportSourceOptions;
        protected bool disposedValue = false;        // To detect redundant calls
        public TitleProperty TitleProp { get; private set; }
        public DataSourceProperty DataSourceProp { get; private set; }

        public Workflow ParentWorkflow { get; private set; }
        public DataHistoryReportPageBase ParentHistory { get { return null; } }

        public ColorspaceOptionsProperty OptionsProp { get; private set; }
        public bool Removable { get; private set; }

        /// <summary>
        /// Backing list for SelectedReportData. Callers see it read-only, and only this class adds,
        /// refreshes or removes entries.
        /// </summary>
        private ObservableCollection<IContextInfo> ReadWriteSelectedReportData = new ObservableCollection<IContextInfo>();

        /// <summary>
        /// Still true while the constructor runs, so a template restore always copies the data
        /// source context's options.
        /// </summary>
        bool _ImportSourceOptions = true;

       
        /// <summary>
        /// Throws if restoreData is null. The title is restored first because it names the option
        /// nodes created next. The options are restored before OptionsProp and the report view
        /// options are derived from them. The list leaves the constructor with exactly one entry.
        /// </summary>
        public ReportSource(Workflow parentWorkflow, CalAppContext mainAppContext, XML_ReportSource restoreData, WorkflowSaveRestoreTypes restoreType, bool removable)
        {
            if (restoreData == null)
                throw new Exception("restore data cannot be null");
            TitleProp = new TitleProperty();
            TitleProp.RestoreData(restoreData.Properties);

            Removable = removable;

            SelectedReportData = new ReadOnlyObservableCollection<IContextInfo>(ReadWriteSelectedReportData);

            this.mainAppContext = mainAppContext;
            ParentWorkflow = parentWorkflow;
            this.reportSourceOptions = ParentWorkflow.ColorspaceOptions.GetChildOptions(TitleProp.Title,
                WorkflowColorspaceProperties.ReportSourceColorspaceOptions,
                WorkflowColorspaceProperties.IsolateLevelsOptions);

            // Saved option data may be missing; then the child options keep whatever
            // GetChildOptions produced.
            if (restoreData.ReportData != null && restoreData.ReportData.ContextOptions != null)
            {
                reportSourceOptions.RestoreSerializedData(restoreData.ReportData.ContextOptions);
            }

            
            OptionsProp = new ColorspaceOptionsProperty(false, reportSourceOptions, mainAppContext);
            IOptionParent reportViewOptions = reportSourceOptions.GetChildOptions(TitleProp.Title + " Report Options",
                WorkflowColorspaceProperties.ReportSourceColorspaceOptions,
                WorkflowColorspaceProperties.IsolateLevelsOptions);

            DataSourceProp = new DataSourceProperty(parentWorkflow, null);
            // Set before RestoreData, so the restored selection is read with multi mode already
            // on.
            DataSourceProp.MultiModeEnabled = true;
            DataSourceProp.RestoreData(restoreData.Properties);

            // A template restore starts a blank context, optionally seeded with the options of the
            // data source's current context. Other restore types rebuild the context from the
            // saved ReportData.
            if (restoreType == WorkflowSaveRestoreTypes.Template)
            {
                var newReportContext = mainAppContext.TheContextManager.GetNewReportContext(reportViewOptions);

                if (ImportSourceOptions)
                {
                    newReportContext.Options.RestoreSerializedData(DataSourceProp.CurrentContext.Options.GetSerializedData());
                }
                ReadWriteSelectedReportData.Add(newReportContext);
            }
            else
            {
                ReadWriteSelectedReportData.Add(mainAppContext.TheContextManager.GetNewReportContext(reportViewOptions, restoreData.ReportData));
            }

            // Only the first context's options are watched; OptionsVM_PropertyChanged pushes their
            // changes to the rest.
            ReportData.Options.PropertyChanged += OptionsVM_PropertyChanged;
        }

        /// <summary>
        /// Public properties of IOptions, read once for the type. A notification whose name matches
        /// none of them is ignored.
        /// </summary>
        static PropertyInfo[] optionProps = typeof(IOptions).GetProperties();

        /// <summary>
        /// Copies the changed option from the first context onto every other context. The loop
        /// starts at 1 because index 0 is the source. With three contexts, a change to a matching
        /// property on the first one is written to entries 1 and 2.
        /// </summary>
        void OptionsVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyInfo prop = optionProps.FirstOrDefault(propx => propx.Name == e.PropertyName);

            if (prop != null)
            {
                var newValue = prop.GetValue(ReportData.Options, null);
                for (int i = 1; i < ReadWriteSelectedReportData.Count; ++i)
                    prop.SetValue(ReadWriteSelectedReportData[i].Options, newValue, null);
            }
        }

        /// <summary>
        /// Template saves keep only the option tree, wrapped in a new XML_ContextData as
        /// ContextOptions; this is what the constructor restores into reportSourceOptions. Other
        /// saves serialize the whole primary context. Only the first context is saved, even when
        /// ImportData created several.
        /// </summary>
        public XML_ReportSource GetSaveData(WorkflowSaveRestoreTypes saveType)
        {
            XML_ReportSource saveData = new XML_ReportSource();
            TitleProp.SaveData(saveData.Properties);
            DataSourceProp.SaveData(saveData.Properties);
            if (saveType == WorkflowSaveRestoreTypes.Template)
            {
                saveData.ReportData = new XML_ContextData();
                saveData.ReportData.ContextOptions = reportSourceOptions.GetSerializedData();
            }
            else
            {
                saveData.ReportData = ReportData.GetSerializedData();
            }
            return saveData;
        }

        public ReportContext ReportData
        {
            get
            {
                // Null when the list is empty, which ImportData produces when nothing is selected.
                // It is also null when the first entry is not a ReportContext.
                if (ReadWriteSelectedReportData.Count == 0)
                    return null;
                return ReadWriteSelectedReportData[0] as ReportContext;
            }
        }

        public ReadOnlyObservableCollection<IContextInfo> SelectedReportData { get; private set; }

        public bool ImportSourceOptions
        {
            get
            {
                return _ImportSourceOptions;
            }
            set
            {
                if (value != _ImportSourceOptions)
                {
                    _ImportSourceOptions = value;
                    OnPropertyChanged("ImportSourceOptions");
                }
            }
        }

        /// <summary>
        /// Brings the list into line with the selected contexts by position. Existing entries are
        /// refreshed in place, and missing ones are appended with a new child option node named
        /// after the incoming data. With one existing entry and three selected contexts, entry 0 is
        /// refreshed and entries 1 and 2 are created.
        /// </summary>
        public void ImportData()
        {
            for (int i = 0; i < DataSourceProp.SelectedContexts.Count; ++i)
            {
                var newData = DataSourceProp.SelectedContexts[i].GetSerializedData();
                if (ReadWriteSelectedReportData.Count <= i)
                {
                    var options = reportSourceOptions.GetChildOptions("Report Context " + newData.Name,
                        WorkflowColorspaceProperties.ReportSourceColorspaceOptions,
                        WorkflowColorspaceProperties.IsolateLevelsOptions);
                    var newReportContext = mainAppContext.TheContextManager.GetNewReportContext(options);
                    newReportContext.RestoreSerializedData(newData, ImportSourceOptions);
                    ReadWriteSelectedReportData.Add(newReportContext);
                }
                else
                {
                    ReadWriteSelectedReportData[i].RestoreSerializedData(newData, ImportSourceOptions, i);
                }
            }
            // Trims surplus entries from the end: with three report contexts and one selected
            // context, the loop removes two.
            while (ReadWriteSelectedReportData.Count > DataSourceProp.SelectedContexts.Count)
            {
                ReadWriteSelectedReportData.RemoveAt(ReadWriteSelectedReportData.Count - 1);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposing is true from Dispose and false from the finalizer. The managed part runs only
        /// in the first case, while the option tree is released and the references are cleared in
        /// both. disposedValue makes any later call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    DataSourceProp.Dispose();
                    // The first context may be gone. ImportData with no selected contexts
                    // leaves ReportData null, so it is checked first.
                    if (ReportData != null)
                        ReportData.Options.PropertyChanged -= OptionsVM_PropertyChanged;
                    // Each context is disposed in turn; the list itself is not cleared.
                    foreach (var item in ReadWriteSelectedReportData)
                    {
                        (item as ReportContext).Dispose();
                    }
                }

                // Released in both paths, then set to null so that no later access reaches a
                // disposed node.
                if (reportSourceOptions != null)
                    reportSourceOptions.Dispose();
                reportSourceOptions = null;
                SelectedReportData = null;
                PropertyChanged = null;

                this.ParentWorkflow = null;
                this.DataSourceProp= null;
                disposedValue = true;
            }
        }

        ~ReportSource()
        {
            Dispose(false);
        }

        #endregion
    }
}
