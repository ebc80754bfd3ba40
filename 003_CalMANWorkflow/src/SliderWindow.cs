/*
 * Presents a slider that follows the pattern cursor and run index of the data set for the current
 * run type. ResetDataSetBinding binds CurrentDataSet and CurrentOptions to the child context's
 * data, and it runs again whenever CurrentRunType changes. DataSetChanged then moves the
 * CursorMoved subscription to the new set, copies its cursor and run index into the backing
 * fields, and binds SliderPoints to that set's points. Setting SliderValue or RunValue stores
 * nothing directly. It disables the slider and sends an asynchronous PatternSourceDirectCommand
 * through IOManager, and the command's callback reads the real cursor back and enables the slider
 * again.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

using Cal.CalIO;
using CalBinding;

namespace CalMAN_Workflow
{
    public class SliderWindow : ChildWindow
    {

		#region Constructor
        /// <summary>
        /// Passes SLIDER as the window type, with NOSUBTYPE as its single sub-type and the run
        /// types that ResetDataSetBinding can map to a data set.
        /// </summary>
        public SliderWindow(ChildWindowBaseVM childContext, 
            DataHistoryReportPageBase parent,
            ChildWindowSaved saveData)
            : base(childContext, ChildWindowTypes.SLIDER, parent, saveData, new ChartSubType[] { ChartSubType.NOSUBTYPE }, new RunType[] {
                                                                             RunType.GrayScale,
                                                                             RunType.Gamut,
                                                                             RunType.GamutLuminanceRamps,
                                                                             RunType.GamutSaturationRamps,
                                                                             RunType.Cube,
                                                                             RunType.Spectrum,
                                                                             RunType.ColorChecker,
                                                                             RunType.Uniformity,
                                                                             RunType.History})
        {
            // Subscribes before the first binding so that any later run-type change rebinds the
            // data set.
            RunTypeProp.PropertyChanged += RunTypeProp_PropertyChanged;
            // Binds the initial data set, which runs DataSetChanged and sets the starting slider
            // and run values.
            ResetDataSetBinding();

            IsSliderEnabled = true;
        }

 
        #endregion

        #region  Data Binding Set up Methods

        /// <summary>
        /// Picks the path to the data set from the current run type, for example RunType.Cube binds
        /// "ChildCalContext.Data.CubeData". GrayScale, and any run type not listed, falls to
        /// GrayScaleData. Every binding uses childWindowContext as its source.
        /// </summary>
        private void ResetDataSetBinding()
        {

            switch (RunTypeProp.CurrentRunType)
            {
                case RunType.Spectrum:
                    this.SetBinding(CurrentDataSetProperty,
                        new Binding("ChildCalContext.Data.SpectrumData") { Source = this.childWindowContext });
                    break;
                case RunType.GamutLuminanceRamps:
                    this.SetBinding(CurrentDataSetProperty,
                       new Binding("ChildCalContext.Data.GamutLuminanceData") { Source = this.childWindowContext });
                    break;
                case RunType.GamutSaturationRamps:
                    this.SetBinding(CurrentDataSetProperty,
                        new Binding("ChildCalContext.Data.GamutSaturationData") { Source = this.childWindowContext });
                    break;
                case RunType.Gamut:
                    this.SetBinding(CurrentDataSetProperty,
                        new Binding("ChildCalContext.Data.GamutData") { Source = this.childWindowContext });
                    break;
                case RunType.ColorChecker:
                    this.SetBinding(CurrentDataSetProperty,
                        new Binding("ChildCalContext.Data.ColorCheckerData") { Source = this.childWindowContext });
                    break;
                case RunType.Cube:
                    this.SetBinding(CurrentDataSetProperty,
                        new Binding("ChildCalContext.Data.CubeData") { Source = this.childWindowContext });
                    break;
                case RunType.Uniformity:
                    this.SetBinding(CurrentDataSetProperty,
                       new Binding("ChildCalContext.Data.UniformityData") { Source = this.childWindowContext });
                    break;
                case RunType.History:
                    this.SetBinding(CurrentDataSetProperty,
                       new Binding("ChildCalContext.Data.HistoryData") { Source = this.childWindowContext });
                    break;
                case RunType.GrayScale:
                default:
                    this.SetBinding(CurrentDataSetProperty,
                       new Binding("ChildCalContext.Data.GrayScaleData") { Source = this.childWindowContext });
                    break;

            }

            // Rebinds the options on each call, whatever the run type.
            this.SetBinding(CurrentOptionsProperty,
                   new Binding("ChildCalContext.Options") { Source = this.childWindowContext });
  
    

        }

        #endregion


        #region Data Properties

        /// <summary>
        /// CurrentOptions property
        /// </summary>
        public static readonly SimpleDependencyProperty CurrentOptionsProperty
            = SimpleDependencyProperty.Register("CurrentOptions", typeof(IOptions), typeof(SliderWindow),
                                            new PropertyChangedCallback(DataSetChanged));
        /// <summary>
        /// Shares DataSetChanged as its change callback. That callback only acts on values it can
        /// cast to CalDataSet, so for an options value that is not a CalDataSet both casts give
        /// null and nothing happens.
        /// </summary>
        public IOptions CurrentOptions
        {
            get { return (IOptions)GetValue(CurrentOptionsProperty); }
            set { SetValue(CurrentOptionsProperty, value); }
        }
        /// <summary>
        /// CurrentDataSet property
        /// </summary>
		public static readonly SimpleDependencyProperty CurrentDataSetProperty 
			= SimpleDependencyProperty.Register("CurrentDataSet", typeof(CalDataSet), typeof(SliderWindow),
                                            new PropertyChangedCallback(DataSetChanged));
        /// <summary>
        /// Set through the binding from ResetDataSetBinding, and every change runs DataSetChanged.
        /// </summary>
        public CalDataSet CurrentDataSet
        {
            get { return (CalDataSet)GetValue(CurrentDataSetProperty); }
            set { SetValue(CurrentDataSetProperty, value); }
        }

        /// <summary>
        /// Slider Points Property
        /// </summary>
        public static readonly SimpleDependencyProperty SliderPointsProperty
            = SimpleDependencyProperty.Register("SliderPoints", typeof(IEnumerable<MeasureDataPoint>), typeof(SliderWindow),
                                            new PropertyChangedCallback(SliderPointsReset));
        /// <summary>
        /// Bound by DataSetChanged to FilteredPoints for filterable data sets, and to Measurements
        /// for all others.
        /// </summary>
        public IEnumerable<MeasureDataPoint> SliderPoints
        {
            get { return (IEnumerable<MeasureDataPoint>)GetValue(SliderPointsProperty); }
            set { SetValue(SliderPointsProperty, value); }
        }
        private static void SliderPointsReset(SimpleDependencyObject propertyOwner, DependencyPropertyChangedEventArgs e)
        {
            var oldValue = e.OldValue;
            var newValue = e.NewValue;
        }


        /// <summary>
        ///  DataSet Changed Callback
        /// </summary>
        private static void DataSetChanged(SimpleDependencyObject propertyOwner, DependencyPropertyChangedEventArgs e)
        {
            // As a static callback it receives the owner as a parameter, and it ignores owners
            // that are not a SliderWindow.
            if (propertyOwner is SliderWindow)
            {
                var oldDS = e.OldValue as CalDataSet;
                var newDS = e.NewValue as CalDataSet;
                var pSlider = propertyOwner as SliderWindow;

                if (oldDS != null)
                {
                    // Detaching from the old set means cursor moves in a data set that is no
                    // longer shown do not change this slider.
                    oldDS.CursorMoved -= pSlider.CursorMoved;
                }
                if (newDS != null)
                {
                    newDS.CursorMoved += pSlider.CursorMoved;

                    // Writes the backing fields rather than the properties, because the setters
                    // would send a pattern command back to the hardware.
                    pSlider._SliderValue = newDS.PatternCursor;
                    if (newDS is IMultiRunDataSet)
                    {
                        pSlider._RunValue = (newDS as IMultiRunDataSet).CurrentRunIndex;
                    }
                    else
                    {
                        // Uses -1 for data sets without runs, the same value as before any set is
                        // bound.
                        pSlider._RunValue = -1;
                    }

                    // Raises both notifications so that bound controls read the new values from
                    // the getters.
                    pSlider.OnPropertyChanged("SliderValue");
                    pSlider.OnPropertyChanged("RunValue");

                    // Clears the old binding first, because the path depends on whether the new
                    // set is filterable.
                    pSlider.ClearBinding(SliderPointsProperty);
                    if (pSlider.CurrentDataSet is IFilterableDataset)
                    {
                        // Uses the window itself as the binding source, so the path follows
                        // CurrentDataSet through later changes.
                        pSlider.SetBinding(SliderPointsProperty,
                        new Binding("CurrentDataSet.FilteredPoints") { Source = pSlider });
                    }
                    else
                    {
                        pSlider.SetBinding(SliderPointsProperty,
                        new Binding("CurrentDataSet.Measurements") { Source = pSlider });
                    }
                }
            }
        }


        #endregion

        #region  Data events

        /// <summary>
        /// Rebinds only when CurrentRunType changes, and ignores changes to other properties of
        /// RunTypeProp.
        /// </summary>
        private void RunTypeProp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentRunType")
            {
                ResetDataSetBinding();
                
            }
        }
        #endregion

        #region Bindable Window Properties


        /// <summary>
        /// -1 means no run index, either because no data set is bound yet or because the bound set
        /// is not an IMultiRunDataSet.
        /// </summary>
        int _RunValue = -1;
        /// <summary>
        /// The getter returns the last run index the data set reported. The setter only asks for a
        /// change, so the getter keeps its old value until the data set reports back.
        /// </summary>
        public int RunValue
        {
            get
            {
                return _RunValue;
            }
            set
            {
                UpdateDataSetForRunValue(value);
            }
        }

        /// <summary>
        /// Stays -1 until a data set is bound. After that it holds the cursor position the data set
        /// last reported.
        /// </summary>
        int _SliderValue = -1;
        /// <summary>
        /// As with RunValue, setting this sends a request, and the getter changes only after
        /// CursorMoved or ReEnableSlider updates the field.
        /// </summary>
        public int SliderValue
        {
            get
            {
                return _SliderValue;
            }
            set
            {
                UpdateDataSetForSlideValue(value);
            }
        }


        /// <summary>
        /// Sends the pattern at the requested position for the current run type.
        /// </summary>
        private void UpdateDataSetForSlideValue(int value)
        {
            // Disables the slider until the command's callback calls ReEnableSlider.
            IsSliderEnabled = false;


            // The as cast gives null when the child context is not a CalContext. In that case no
            // command is sent and IsSliderEnabled stays false.
            CalContext context = childWindowContext.ChildCalContext as CalContext;
            if (context != null)
            {
                ContextIOCommand pCmd = new ContextIOCommand(new PatternSourceDirectCommand(
                  RunTypeProp.CurrentRunType, value, PatternShowTypes.DEFAULT), context, new SendOrPostCallback((object b) =>
                      {
                          ReEnableSlider();
                      }), null);
                // Returns before the command finishes, and the SendOrPostCallback passed above
                // runs ReEnableSlider when it completes.
                Cal.CalIO.IOManager.Instance.ExecuteAsyncCommand(pCmd);
            }
        }

        /// <summary>
        /// Keeps the current cursor position and changes only the run index. For example, with
        /// SliderValue 3, setting RunValue to 2 sends a command with the current run type, position
        /// 3 and run 2.
        /// </summary>
        private void UpdateDataSetForRunValue(int value)
        {
            IsSliderEnabled = false;


            CalContext context = childWindowContext.ChildCalContext as CalContext;
            if (context != null)
            {
                ContextIOCommand pCmd = new ContextIOCommand(new PatternSourceDirectCommand(
                  RunTypeProp.CurrentRunType, SliderValue, value, PatternShowTypes.DEFAULT), context, new SendOrPostCallback((object b) =>
                  {
                      ReEnableSlider();
                  }), null);
                Cal.CalIO.IOManager.Instance.ExecuteAsyncCommand(pCmd);
            }
        }

        /// <summary>
        /// Handles cursor moves from the data set that DataSetChanged subscribed to, for example
        /// ones caused by other windows. It updates the fields without sending a command.
        /// </summary>
        void CursorMoved(object sender, PatternCursorEventArgs e)
        {
            _SliderValue = e.CursorPosition;

            // For data sets that are not multi-run, _RunValue keeps its current value.
            if (CurrentDataSet is IMultiRunDataSet)
            {
                _RunValue = (CurrentDataSet as IMultiRunDataSet).CurrentRunIndex;
            }
            OnPropertyChanged("SliderValue");
            OnPropertyChanged("RunValue");
        }

        void ReEnableSlider(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            ReEnableSlider();
        }

        /// <summary>
        /// Reads the cursor position back from the data set, which can differ from the value that
        /// was requested. It then enables the slider, and without a data set it only enables the
        /// slider.
        /// </summary>
        void ReEnableSlider()
        {
            if (CurrentDataSet != null)
            {
                _SliderValue = CurrentDataSet.GetCursorPosition();
                OnPropertyChanged("SliderValue");
            }
            IsSliderEnabled = true;
        }




        private bool _IsSliderEnabled;

        /// <summary>
        /// Raises a notification only when the value really changes.
        /// </summary>
        public bool IsSliderEnabled
        {
            get
            {
                return _IsSliderEnabled;
            }
            set
            {
                if (_IsSliderEnabled != value)
                {
                    _IsSliderEnabled = value;
                    OnPropertyChanged("IsSliderEnabled");
                }
            }
        }


        #endregion
    }
}
