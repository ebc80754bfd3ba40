using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Panel that checks the colour errors of a measured data set against each other; it follows
    /// the data set of its run type (CurrentDataset). ECIDS_CheckWindow builds on it with its own
    /// window type.
    /// </summary>
    public class DeltaE_CrossCheckWindow : ChildWindow
    {
        private CalDataSet _CurrentDataset;
        public CalDataSet CurrentDataset { get { return _CurrentDataset; } }

        public DeltaE_CrossCheckWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
            : this(newContext, parent, restoreData, ChildWindowTypes.dE_CrossCheck)
        {
        }

        protected DeltaE_CrossCheckWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData, ChildWindowTypes windowType)
            : base(newContext, windowType, parent, restoreData, new ChartSubType[] { ChartSubType.NOSUBTYPE },
            new RunType[] { RunType.ColorChecker, RunType.ECIDS_Check })
        {
            RunTypeProp.PropertyChanged += RunTypeProp_PropertyChanged;
            ResetDataset();
        }

        private void RunTypeProp_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentRunType")
            {
                ResetDataset();
            }
        }

        private void ResetDataset()
        {
            IContextInfo context = childWindowContext.ChildCalContext;
            _CurrentDataset = (context != null) ? CalData.GetDataSets(context.Data, RunTypeProp.CurrentRunType) : null;
            OnPropertyChanged("CurrentDataset");
        }

        protected override void DisposeManaged()
        {
            if (RunTypeProp != null)
            {
                RunTypeProp.PropertyChanged -= RunTypeProp_PropertyChanged;
            }
            base.DisposeManaged();
        }
    }
}
