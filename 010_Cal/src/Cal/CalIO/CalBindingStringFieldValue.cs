/*
 * Wraps a string in a registered dependency property, ValueAsString, and presents it as a
 * read-only string field with precision, tooltip and formatter settings. Precision and
 * FieldToolTip raise change notices only when the new value differs. A Precision change also
 * announces ValueAsString, so bound views re-read the text.
 */
using System;
using System.ComponentModel;

namespace Cal.CalIO
{
    public class CalBindingStringFieldValue : CalBinding.SimpleDependencyObject, IFieldValue, INotifyPropertyChanged
    {
        public static readonly CalBinding.SimpleDependencyProperty ValueAsStringProperty = CalBinding.SimpleDependencyProperty.Register("ValueAsString", typeof(string), typeof(CalBindingStringFieldValue));

        private string _FieldToolTip = null;
        private int _Precision = 8;

        public CalBindingStringFieldValue() { }

        public string ValueAsString
        {
            get { return (string)GetValue(ValueAsStringProperty); }
            set { SetValue(ValueAsStringProperty, value); }
        }

        /// <summary>
        /// Announces ValueAsString again without changing the stored value, so listeners fetch it
        /// afresh through GetValue.
        /// </summary>
        protected virtual void BoundFieldValuechanged()
        {
            OnPropertyChanged("ValueAsString");
        }

        public bool ReadOnly { get { return true; } }

        public int Precision
        {
            get { return _Precision; }
            set
            {
                // Skipping equal values keeps redundant notifications, and re-reads of
                // ValueAsString, from firing.
                if (value != _Precision)
                {
                    _Precision = value;
                    OnPropertyChanged("Precision");
                    OnPropertyChanged("ValueAsString");
                }
            }
        }

        public string FieldToolTip
        {
            get { return _FieldToolTip; }
            set
            {
                if (value != _FieldToolTip)
                {
                    _FieldToolTip = value;
                    OnPropertyChanged("FieldToolTip");
                }
            }
        }

        public object Formatter { get; set; }

        /// <summary>
        /// Always reports StringField, whatever text is stored.
        /// </summary>
        public DataFieldTypes ValueType
        {
            get { return DataFieldTypes.StringField; }
        }
    }
}
