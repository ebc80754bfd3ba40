/*
 * Shows one value from a chosen data source as formatted text. The constructor restores and
 * registers field-chooser, scaling, alignment and tab-stop properties, then binds two dependency
 * properties to the chooser's current field name and current value. A new non-null value, a
 * scaling change or a format-string change each raise UpdateVisualsRequest so that listeners can
 * redraw. When the chosen field changes, a format string still in the form "FieldName: {0}" is
 * rewritten for the new field, and any other format is left alone.
 */
using CalAppPlatform;
using System.Collections.Generic;
using System.ComponentModel;
using System;
using Cal.CalIO;
using CalBinding;

namespace CalMAN_Workflow
{
    public class DataFieldWindow : ChildWindow, IChangeVisualsRequest
    {
        public TabStopProperty TabStopProp { get; private set; }
        public DataProviderProperty FieldChooserProp { get; private set; }
        public ScalingProperty ScalingProp { get; private set; }
        public TextAlignmentProperty TextAlignmentProp { get; private set; }

        /// <summary>
        /// Bound to the chooser's current value in the constructor; each change runs FieldChanged.
        /// </summary>
        public static readonly SimpleDependencyProperty CurrentDataFieldProperty = SimpleDependencyProperty.Register("CurrentDataField", typeof(IFieldValue), typeof(DataFieldWindow), new PropertyChangedCallback( FieldChanged), null);

      
        public DataFieldWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData) : base (newContext, ChildWindowTypes.DATAFIELD, parent, restoreData, new ChartSubType[1], new RunType[] { RunType.WF_7 })
        {
            FieldChooserProp = new DataProviderProperty(childWindowContext);
            FieldChooserProp.RestoreData(restoreData);
            FieldChooserProp.PropertyChanged += FieldChooserPropertyChanged;
            _Properties.Add(FieldChooserProp);

            // Four scaling choices are offered, and ShrinkToHeight is used unless restored data
            // picks another.
            ScalingProp = new ScalingProperty(new ScalingTypes[] { ScalingTypes.ShrinkToFit, ScalingTypes.FixedSize, ScalingTypes.ShrinkToHeight, ScalingTypes.MultiLineShrinkToHeight }, ScalingTypes.ShrinkToHeight);
            ScalingProp.RestoreData(restoreData);
            ScalingProp.PropertyChanged += ScalingProp_PropertyChanged;
            _Properties.Add(ScalingProp);

            TextAlignmentProp = new TextAlignmentProperty();
            TextAlignmentProp.RestoreData(restoreData);
            _Properties.Add(TextAlignmentProp);

            TabStopProp = new TabStopProperty();
            TabStopProp.RestoreData(restoreData);
            _Properties.Add(TabStopProp);

            // The path starts from this window and walks through FieldChooserProp, so each
            // field-name change reaches CurrentFieldNameChanged.
            SetBinding(CurrentFieldNameProperty, new Binding("FieldChooserProp.MyDataSource.CurrentPropertyName") { Source = this });
            SetBinding(CurrentDataFieldProperty, new Binding("MyDataSource.PropertyValue") { Source = FieldChooserProp });

            OnVisualsRequest();
        }

        public IFieldValue CurrentDataField
        {
            get
            {
                return (IFieldValue)GetValue(CurrentDataFieldProperty);
            }
            set
            {
                SetValue(CurrentDataFieldProperty, value);
            }
        }

        private static void FieldChanged(SimpleDependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var dfw = obj as DataFieldWindow;
            if (dfw != null)
            {
                // A null value raises no request, so clearing the source keeps the last visuals.
                if (e.NewValue != null)
                {
                    dfw.OnVisualsRequest();
                }
            }
        }
    

        private void ScalingProp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedScaling")
            {
                OnVisualsRequest();
            }
        }

        private void FieldChooserPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only format-string changes need a redraw; every other chooser property is
                // ignored.
                case "DataFieldFormatString":
                    OnVisualsRequest();
                    break;
                default:
                    break;
            }
        }

        public event EventHandler UpdateVisualsRequest;

        private string _DataFieldContent;
        public string DataFieldContent
        {
            get
            {
                return _DataFieldContent;
            }
            set
            {
                // Assigning null keeps the stored text but still raises the notification; for
                // example, content "12.3" set to null stays "12.3".
                if (_DataFieldContent != value)
                {
                    if (value != null)
                    {
                        _DataFieldContent = value;
                    }
                    OnPropertyChanged("DataFieldContent");
                }
            }
        }


        /// <summary>
        /// Its change callback receives the old and new field entries as key/value pairs and hands
        /// them to UpdateFieldFormat.
        /// </summary>
        protected static SimpleDependencyProperty CurrentFieldNameProperty = SimpleDependencyProperty.Register("SourceFieldName", typeof(KeyValuePair<string, string>), typeof(DataFieldWindow), new PropertyChangedCallback(CurrentFieldNameChanged));
        protected string SourceFieldName
        {
            get
            {
                return (string)GetValue(CurrentFieldNameProperty);

            }
            set
            {
                SetValue(CurrentFieldNameProperty, value);
            }
        }

        protected static void CurrentFieldNameChanged(SimpleDependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ( d is DataFieldWindow)
            {
                (d as DataFieldWindow).UpdateFieldFormat(e);
            }
        }

        //THis code is a best guess - if the format matches the pattern for the old value, then we'll assume that we are just wanting to update it to the new value.
        protected void UpdateFieldFormat(DependencyPropertyChangedEventArgs e)
        {
            var valueOld   = (KeyValuePair<string,string>) e.OldValue;
            var valueNew = (KeyValuePair<string, string>)e.NewValue;

            // With old value "Luminance" and new value "Gamma", the format "Luminance: {0}"
            // becomes "Gamma: {0}", while "Luminance = {0}" stays unchanged.
            if ( FieldChooserProp.DataFieldFormatString == string.Format("{0}: {1}", valueOld.Value,"{0}"))
            {
                FieldChooserProp.DataFieldFormatString = string.Format("{0}: {1}", valueNew.Value, "{0}");
            }
        }

        public override void RestoreChildWindow2(ChildWindowSaved restoreData)
        {
            base.RestoreChildWindow2(restoreData);
            RestoreLocalData(restoreData);
        }

        private void RestoreLocalData(ChildWindowSaved restoreData)
        {
            // Only the chooser and scaling reload here; alignment and tab stop keep their
            // constructor-restored values.
            InRestore = true;
            FieldChooserProp.RestoreData(restoreData);
            ScalingProp.RestoreData(restoreData);
            InRestore = false;
        }

        protected override void DisposeManaged()
        {
            // Handlers are removed before base disposal, so later property changes do not call
            // back into this window.
            FieldChooserProp.PropertyChanged -= FieldChooserPropertyChanged;
            ScalingProp.PropertyChanged -= ScalingProp_PropertyChanged;
            base.DisposeManaged();
        }

        private void OnVisualsRequest()
        {
            // Copying the delegate first keeps the null check and the call on the same handler
            // list.
            var ev = UpdateVisualsRequest;

            if (ev != null)
                ev(this, new EventArgs());
        }
    }
}
