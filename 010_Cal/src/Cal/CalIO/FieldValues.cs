using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Cal.CalIO
{
    /// <summary>
    /// A fixed text field.
    /// </summary>
    public class StringFieldValue : IFieldValue
    {
        string _ValueAsString;

        public StringFieldValue(string value) : this(value, null, null)
        {
        }

        public StringFieldValue(string value, string fieldToolTip, object formatter)
        {
            _ValueAsString = value;
            FieldToolTip = fieldToolTip;
            Formatter = formatter;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public DataFieldTypes ValueType { get { return DataFieldTypes.StringField; } }
        public string FieldToolTip { get; set; }
        public bool ReadOnly { get { return true; } }
        public int Precision { get; set; } = 8;
        public object Formatter { get; set; }

        public string ValueAsString
        {
            get { return _ValueAsString; }
            set
            {
                if (_ValueAsString != value)
                {
                    _ValueAsString = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValueAsString)));
                }
            }
        }
    }

    /// <summary>
    /// A field that shows, and where writable sets, one property of a source object. A change
    /// notification of the source for that property is passed on as a change of ValueAsString.
    /// </summary>
    public abstract class BoundFieldValue : IFieldValue
    {
        protected readonly object source;
        protected readonly PropertyInfo property;
        readonly bool readOnly;

        protected BoundFieldValue(object source, PropertyInfo property, bool readOnly)
        {
            this.source = source;
            this.property = property;
            this.readOnly = readOnly || !property.CanWrite;
            var notifier = source as INotifyPropertyChanged;
            if (notifier != null)
            {
                notifier.PropertyChanged += Source_PropertyChanged;
            }
        }

        void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == property.Name)
            {
                OnPropertyChanged(nameof(ValueAsString));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public abstract DataFieldTypes ValueType { get; }
        public string FieldToolTip { get; set; }
        public bool ReadOnly { get { return readOnly; } }
        public object Formatter { get; set; }

        int _Precision = 8;
        public int Precision
        {
            get { return _Precision; }
            set
            {
                if (_Precision != value)
                {
                    _Precision = value;
                    OnPropertyChanged(nameof(Precision));
                    OnPropertyChanged(nameof(ValueAsString));
                }
            }
        }

        protected object Value
        {
            get { return source == null ? null : property.GetValue(source, null); }
        }

        public virtual string ValueAsString
        {
            get { return Convert.ToString(Value, CultureInfo.InvariantCulture); }
            set
            {
                if (!ReadOnly)
                {
                    property.SetValue(source, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture), null);
                }
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class BoundStringFieldValue : BoundFieldValue
    {
        public BoundStringFieldValue(object source, PropertyInfo property) : this(source, property, false)
        {
        }

        public BoundStringFieldValue(object source, PropertyInfo property, bool readOnly) : base(source, property, readOnly)
        {
        }

        public override DataFieldTypes ValueType { get { return DataFieldTypes.StringField; } }
    }

    /// <summary>
    /// A numeric property, shown rounded to Precision decimals; unparsable text is ignored.
    /// </summary>
    public class BoundDoubleFieldValue : BoundFieldValue
    {
        public BoundDoubleFieldValue(object source, PropertyInfo property) : this(source, property, false)
        {
        }

        public BoundDoubleFieldValue(object source, PropertyInfo property, bool readOnly) : base(source, property, readOnly)
        {
        }

        public override DataFieldTypes ValueType { get { return DataFieldTypes.DoubleField; } }

        public override string ValueAsString
        {
            get
            {
                object value = Value;
                return value == null ? "" : Math.Round(Convert.ToDouble(value, CultureInfo.InvariantCulture), Precision).ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                double parsed;
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
                {
                    base.ValueAsString = parsed.ToString("R", CultureInfo.InvariantCulture);
                }
            }
        }
    }

    public class BoundBoolFieldValue : BoundFieldValue
    {
        public BoundBoolFieldValue(object source, PropertyInfo property) : this(source, property, false)
        {
        }

        public BoundBoolFieldValue(object source, PropertyInfo property, bool readOnly) : base(source, property, readOnly)
        {
        }

        public override DataFieldTypes ValueType { get { return DataFieldTypes.BoolField; } }
    }

    /// <summary>
    /// A choice field: its value is one property of a source and its list of choices another
    /// property, read live each time.
    /// </summary>
    public class BoundMultiObjFieldValue : BoundFieldValue
    {
        readonly object optionsSource;
        readonly PropertyInfo optionsProperty;

        public BoundMultiObjFieldValue(object source, PropertyInfo property, object optionsSource, PropertyInfo optionsProperty) : base(source, property, false)
        {
            this.optionsSource = optionsSource;
            this.optionsProperty = optionsProperty;
        }

        public override DataFieldTypes ValueType { get { return DataFieldTypes.MultiObjField; } }

        public object ValueOptions
        {
            get { return optionsSource == null ? null : optionsProperty.GetValue(optionsSource, null); }
        }
    }
}
