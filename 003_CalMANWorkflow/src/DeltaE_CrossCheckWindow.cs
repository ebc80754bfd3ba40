using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Panel that checks the colour errors of a measured data set against each other: it follows
    /// the data set of its run type (CurrentDataset) and keeps ComparisionArray, the colour
    /// difference of every pair of its points, up to date. ECIDS_CheckWindow builds on it with its
    /// own window type.
    /// </summary>
    public class DeltaE_CrossCheckWindow : ChildWindow
    {
        private CalDataSet _CurrentDataset;
        public CalDataSet CurrentDataset { get { return _CurrentDataset; } }

        private PointComparision[,] _ComparisionArray = new PointComparision[0, 0];
        /// <summary>
        /// [i, j] compares point i (the reference) with point j of CurrentDataset.
        /// </summary>
        public PointComparision[,] ComparisionArray { get { return _ComparisionArray; } }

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
            if (_CurrentDataset != null)
            {
                _CurrentDataset.DataChanged -= CurrentDataset_DataChanged;
            }
            IContextInfo context = childWindowContext.ChildCalContext;
            _CurrentDataset = (context != null) ? CalData.GetDataSets(context.Data, RunTypeProp.CurrentRunType) : null;
            if (_CurrentDataset != null)
            {
                _CurrentDataset.DataChanged += CurrentDataset_DataChanged;
            }
            OnPropertyChanged("CurrentDataset");
            Compare();
        }

        private void CurrentDataset_DataChanged(object sender, System.EventArgs e)
        {
            Compare();
        }

        private void Compare()
        {
            int count = (_CurrentDataset != null) ? _CurrentDataset.Measurements.Count : 0;
            PointComparision[,] comparisions = new PointComparision[count, count];
            if (count > 0)
            {
                IXnYnZn white = _CurrentDataset.ColorSpace.CS_Options.GamutCoordinates.White;
                for (int i = 0; i < count; i++)
                {
                    for (int j = 0; j < count; j++)
                    {
                        comparisions[i, j] = new PointComparision(_CurrentDataset.Measurements[i], _CurrentDataset.Measurements[j], white);
                    }
                }
            }
            _ComparisionArray = comparisions;
            OnPropertyChanged("ComparisionArray");
        }

        protected override void DisposeManaged()
        {
            if (RunTypeProp != null)
            {
                RunTypeProp.PropertyChanged -= RunTypeProp_PropertyChanged;
            }
            if (_CurrentDataset != null)
            {
                _CurrentDataset.DataChanged -= CurrentDataset_DataChanged;
            }
            base.DisposeManaged();
        }
    }
}
