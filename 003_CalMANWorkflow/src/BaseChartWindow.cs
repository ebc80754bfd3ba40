using System;
using System.ComponentModel;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Base of the chart panels: adds the axis settings and the single-point box to the panel's
    /// properties, follows the data set of the selected run type (its cursor and data changes) and
    /// builds the chart view model (GetChartVMObj) as the last step of construction, so a derived
    /// constructor can use CurrentChartVM.
    /// </summary>
    public abstract class BaseChartWindow : ChildWindow, IBaseChartWindow
    {
        public AxisProperty AxisProp { get; private set; }

        public CheckBoxProperty SinglePoint { get; private set; }

        public BaseChartVM CurrentChartVM { get; private set; }

        private CalDataSet _CurrentDataset;
        public CalDataSet CurrentDataset { get { return _CurrentDataset; } }

        private IOptions gamutOptions;

        /// <summary>
        /// The saved panel, kept while the constructor builds the chart view model.
        /// </summary>
        protected ChildWindowSaved RestoreSource { get; private set; }

        public BaseChartWindow(ChildWindowBaseVM newContext, ChildWindowTypes windowType, DataHistoryReportPageBase parent,
            ChildWindowSaved restoreData, AxisProperty axisProp, ChartSubType[] chartSubTypes, params RunType[] chartRunTypes)
            : base(newContext, windowType, parent, restoreData, chartSubTypes, chartRunTypes)
        {
            AxisProp = axisProp;
            AxisProp.RestoreData(restoreData);
            _Properties.Add(AxisProp);

            SinglePoint = new CheckBoxProperty(CheckBoxTypes.SINGLEPOINT, restoreData);
            CheckBoxProps.CheckBoxes.Add(SinglePoint);

            RunTypeProp.PropertyChanged += ChartRunTypeProp_PropertyChanged;
            childWindowContext.PropertyChanged += ChartContext_PropertyChanged;
            ResetDataset();

            RestoreSource = restoreData;
            CurrentChartVM = GetChartVMObj();
            RestoreSource = null;
        }

        protected abstract BaseChartVM GetChartVMObj();

        /// <summary>
        /// Works out the axis limits. The base has nothing to scale.
        /// </summary>
        protected virtual void SetScale()
        {
        }

        protected virtual void DataCursorMoved(object sender, PatternCursorEventArgs e)
        {
        }

        protected virtual void DataChanged(object sender, EventArgs e)
        {
            if (AxisProp.CurrentMode == AxisMode.Auto)
            {
                SetScale();
            }
        }

        protected virtual void GamutUpdated(object sender, EventArgs e)
        {
        }

        private void ChartRunTypeProp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentRunType")
            {
                ResetDataset();
            }
        }

        private void ChartContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ChildCalContext")
            {
                ResetDataset();
            }
        }

        /// <summary>
        /// Moves the cursor, data and gamut handlers to the data set of the current run type of
        /// the current context.
        /// </summary>
        private void ResetDataset()
        {
            if (_CurrentDataset != null)
            {
                _CurrentDataset.CursorMoved -= Dataset_CursorMoved;
                _CurrentDataset.DataChanged -= Dataset_DataChanged;
            }
            if (gamutOptions != null)
            {
                gamutOptions.ColorSpacePropertyChanged -= Options_ColorSpacePropertyChanged;
            }

            IContextInfo context = childWindowContext.ChildCalContext;
            _CurrentDataset = (context != null) ? CalData.GetDataSets(context.Data, RunTypeProp.CurrentRunType) : null;
            gamutOptions = (context != null) ? context.Options : null;

            if (_CurrentDataset != null)
            {
                _CurrentDataset.CursorMoved += Dataset_CursorMoved;
                _CurrentDataset.DataChanged += Dataset_DataChanged;
            }
            if (gamutOptions != null)
            {
                gamutOptions.ColorSpacePropertyChanged += Options_ColorSpacePropertyChanged;
            }
            OnPropertyChanged("CurrentDataset");
        }

        private void Dataset_CursorMoved(object sender, PatternCursorEventArgs e)
        {
            DataCursorMoved(sender, e);
        }

        private void Dataset_DataChanged(object sender, EventArgs e)
        {
            DataChanged(sender, e);
        }

        private void Options_ColorSpacePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            GamutUpdated(sender, e);
        }

        protected override void DisposeManaged()
        {
            if (RunTypeProp != null)
            {
                RunTypeProp.PropertyChanged -= ChartRunTypeProp_PropertyChanged;
            }
            if (childWindowContext != null)
            {
                childWindowContext.PropertyChanged -= ChartContext_PropertyChanged;
            }
            if (_CurrentDataset != null)
            {
                _CurrentDataset.CursorMoved -= Dataset_CursorMoved;
                _CurrentDataset.DataChanged -= Dataset_DataChanged;
                _CurrentDataset = null;
            }
            if (gamutOptions != null)
            {
                gamutOptions.ColorSpacePropertyChanged -= Options_ColorSpacePropertyChanged;
                gamutOptions = null;
            }
            base.DisposeManaged();
        }
    }
}
