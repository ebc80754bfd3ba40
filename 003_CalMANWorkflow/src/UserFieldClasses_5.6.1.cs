/*
 * Keeps a workflow's user fields as an observable list of IUserFields, seeded with three read-only
 * warm-up fields, and serves them by key to data consumers. TrySetField checks text against each
 * field's type before storing it, and GetPropertyValue wraps a field in a bound value object so
 * edits go straight to the field. Adding or removing fields moves the per-field change handlers
 * and raises "PropertyNames". Value changes are forwarded only for string fields, named by the
 * field's key. GetSave and ResotoreFields convert to and from XML_UserFields through
 * UserFieldSaveRestore. Restore updates fields that match on key and type and appends all others.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Cal.CalIO;
using CalAppPlatform;
using System.Reflection;
using System.Linq;

namespace CalMAN_Workflow
{
    #region WorkFlow User Fields

    public class WorkflowUserFields : IDisposable, ICalDataSourceProvider, INotifyPropertyChanged
    {
        private bool _disposed;
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<IUserFields> UserFields { get; private set; }

        //These are pretty much for default instantiation
        public const string WarmUpKey = "WarmUp";
        public const string WarmUpTimeKey = "WarmUpTime";
        public const string WarmUpMaxDevKey = "WarmUpMaxDev";

        #region Construction Destructor

        public WorkflowUserFields()
        {
            UserFields = new ObservableCollection<IUserFields>();
            // The defaults are added before CollectionChanged is hooked, so they never get
            // UserFieldUpdated handlers. They are bool and numeric fields, which that handler
            // would ignore anyway.
            AddDefaultFields();

            UserFields.CollectionChanged += UserFieldsAddRemove;
        }

        private void AddDefaultFields()
        {
            //this stuff should _probably_ not be stored in the xml at all and should be rebuilt each time 
            //from the values actually measured.  But for now, we're just saving it
            UserFields.Add(new BoolUserField(WarmUpKey) { IsReadOnly = true });
            UserFields.Add(new NumericUserField(WarmUpTimeKey) { IsReadOnly = true });
            UserFields.Add(new NumericUserField(WarmUpMaxDevKey) { IsReadOnly = true });
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from removed items to added items. It then raises
        /// "PropertyNames", because any add or remove can change the list of keys.
        /// </summary>
        private void UserFieldsAddRemove(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    (item as IUserFields).PropertyChanged -= UserFieldUpdated;
                }
            }
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    (item as IUserFields).PropertyChanged += UserFieldUpdated;
                }
            }
            OnPropertyChanged("PropertyNames");
        }

        /// <summary>
        /// Only StringUserField changes are forwarded, and the event carries the field's Key rather
        /// than "Value", so a listener can tell which field changed. Changes to numeric, bool and
        /// multi-value fields raise nothing here.
        /// </summary>
        private void UserFieldUpdated(object sender, PropertyChangedEventArgs e)
        {
            if (sender is StringUserField)
            {
                OnPropertyChanged((sender as StringUserField).Key);
            }
            //It might be better to pass the Key out in this event, but they want the name of the fields to change, not the
            //values in them, but they don't have a name to put out there instead of their values ugh
        }

        #endregion

        #region ICalDataSourceProvider
        public string[] PropertyNames
        {
            get
            {
                // Keys come out in collection order, and a key held by two fields appears twice.
                return UserFields.Select(p => p.Key).ToArray();
            }
        }

        //This is the function that triggers an update, I think
        public bool TrySetField(string fieldName, string value)
        {
            // The match is exact and case-sensitive, and the first matching field wins. An unknown
            // key falls through to return false.
            var field = UserFields.FirstOrDefault(userField => userField.Key == fieldName);
            if (field != null)
            {
                switch (field.ValueType)
                {
                    case DataFieldTypes.Numeric:
                        double tempValue;
                        // The original text is stored, not the parsed double. NumericUserField
                        // parses it again, so "1.50" becomes NumericValue 1.5 and Value then reads
                        // back as "1.5". Parsing follows the current culture.
                        if (Double.TryParse(value, out tempValue))
                        {
                            field.Value = value;
                            return true;
                        }
                        break;
                    case DataFieldTypes.Bool:
                        bool tempBoolValue;
                        // bool.TryParse ignores case, so "TRUE" is accepted and stored as "True".
                        if (bool.TryParse(value, out tempBoolValue))
                        {
                            field.Value = tempBoolValue.ToString();
                            return true;
                        }
                        break;
                    case DataFieldTypes.MultipleValue:
                        var multiField = field as MultiValueUserField;
                        // The value must match one of the options exactly. A field that reports
                        // MultipleValue but is not a MultiValueUserField is rejected.
                        if (multiField != null && multiField.ValueOptions.Contains(value))
                        {
                            multiField.Value = value;
                            return true;
                        }
                        break;
                    // String fields take any text. IsReadOnly is not checked anywhere in this
                    // method, which is what lets a restore write into the read-only warm-up
                    // fields.
                    default:
                        field.Value = value;
                        return true;
                }
            }
            // Reached for an unknown key or rejected text. In both cases the field keeps its
            // previous value.
            return false;
        }

        /// <summary>
        /// This is the reflection handle for IUserFields.Value. It serves as the fallback binding
        /// for field types that have no dedicated property here. It is looked up once per type.
        /// </summary>
        private static readonly PropertyInfo fieldValInfo = typeof(IUserFields).GetProperties().First(prop => prop.Name == "Value");
        public IFieldValue GetPropertyValue(string propertyName)
        {
            // The default result is a localized error string with a tooltip naming the key. It is
            // returned unchanged when no field has that key.
            IFieldValue returnVal = new StringFieldValue(Localizer.LOC("ERR")) { FieldToolTip = string.Format(Localizer.LOC("FIELD_NOT_FOUND"), propertyName) };
            var field = UserFields.FirstOrDefault(UserField => UserField.Key == propertyName);
            if (field != null)
            {
                switch (field.ValueType)
                {
                    case DataFieldTypes.Numeric:
                        // Numeric fields bind to the double NumericValue rather than the string
                        // Value, so edits are typed numbers.
                        returnVal = new BoundDoubleFieldValue(field, NumericUserField.NumericProp, field.IsReadOnly);
                        break;
                    case DataFieldTypes.Bool:
                        returnVal = new BoundBoolFieldValue(field, BoolUserField.BoolProp, field.IsReadOnly);
                        break;
                    case DataFieldTypes.MultipleValue:
                        // Binds both the selected value and the option list. No read-only flag is
                        // passed here, unlike the other cases.
                        returnVal = new BoundMultiObjFieldValue(field, MultiValueUserField.ValueProp, field, MultiValueUserField.ValueOptionsProp);
                        break;
                    case DataFieldTypes.String:
                        returnVal = new BoundStringFieldValue(field, StringUserField.ValueProp, field.IsReadOnly);
                        break;
                    default:
                        returnVal = new BoundStringFieldValue(field, fieldValInfo, field.IsReadOnly);
                        break;
                }
            }
            return returnVal;
        }

        #endregion

        #region IXMLSave/Restore


        /// <summary>
        /// Writes one record per field in collection order, including the three defaults.
        /// </summary>
        public XML_UserFields[] GetSave()
        {
            var returnList = new List<XML_UserFields>();
            foreach (var item in UserFields)
            {
                returnList.Add(UserFieldSaveRestore.SaveUserField(item));
            }
            return returnList.ToArray();
        }

        /// <summary>
        /// A saved field updates an existing one only when both key and concrete type match. For
        /// example, a saved Numeric "WarmUpTime" of "30" meets the default field and goes through
        /// TrySetField, which sets NumericValue to 30. A saved field whose key matches but whose
        /// type differs is appended, and key lookups then reach whichever field comes first.
        /// </summary>
        public void ResotoreFields(XML_UserFields[] savedFields)
        {
            foreach (var item in savedFields)
            {
                var tempField = UserFieldSaveRestore.RestoreUserField(item);
                //if it's in the default list, update it, else just add it
                if (!UserFields.Any(t => t.Key == tempField.Key && tempField.GetType() == t.GetType()))
                {
                    UserFields.Add(tempField);
                }
                else //Update that field in the same Collection
                {
                    // Updating through TrySetField re-checks the value. For a matched multi-value
                    // field, only the value is applied: the saved options are not merged, so a
                    // value outside the existing options is dropped.
                    TrySetField(tempField.Key, tempField.Value);
                }
            }
        }

        #endregion

        #region INotifyPropertyChanged Event Members

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            // Use SupressFinalize in case a subclass 
            // of this type implements a finalizer.
            GC.SuppressFinalize(this);
        }
        ~WorkflowUserFields()
        {
            Dispose(false);
        }

        /// <summary>
        /// Detaches the collection handler and clears the collection and all event subscribers.
        /// After this, UserFields is null, so PropertyNames, TrySetField and the save and restore
        /// methods would throw.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (UserFields != null)
                {
                    UserFields.CollectionChanged -= UserFieldsAddRemove;
                }

                // Note disposing has been done.
                UserFields = null;
                PropertyChanged = null;
                _disposed = true;
            }
        }
        #endregion
    }

    /// <summary>
    /// Serialized form of one field. Key, Value and FieldType are XML attributes. ValueOptions is
    /// an element holding ValueOption children and is filled only for multi-value fields.
    /// </summary>
    public class XML_UserFields
    {
        [XmlAttribute]
        public string Key { get; set; }
        [XmlAttribute]
        public string Value { get; set; }
        [XmlAttribute]
        public string FieldType { get; set; }
        [XmlArray, XmlArrayItem("ValueOption")]
        public string[] ValueOptions { get; set; }
    }

    #region Static User Field Methods
    
    public static class UserFieldSaveRestore
    {
        public static IUserFields RestoreUserField(XML_UserFields savedData)
        {
            IUserFields returnField = null;
            if (savedData != null)
            {
                DataFieldTypes tempEnum;
                // A FieldType that is missing or not an enum name falls back to String, so unknown
                // saved types load as plain text fields.
                if (!AppUtility.EnumTryParse(savedData.FieldType, out tempEnum))
                {
                    tempEnum = DataFieldTypes.String;
                }
                switch (tempEnum)
                {
                    case DataFieldTypes.Bool:
                        returnField = new BoolUserField(savedData.Key) { Value = savedData.Value };
                        break;
                    case DataFieldTypes.Numeric:
                        // Text that does not parse leaves NumericValue at 0.
                        returnField = new NumericUserField(savedData.Key) { Value = savedData.Value };
                        break;
                    case DataFieldTypes.MultipleValue:
                        // The options are added first and the saved value is applied afterwards,
                        // so a saved selection that is among the options is kept. A saved value
                        // missing from a non-empty option list leaves the first option selected.
                        returnField = new MultiValueUserField(savedData.Key);
                        if (savedData.ValueOptions != null)
                        {
                            savedData.ValueOptions.ForEach(tempString => (returnField as MultiValueUserField).ValueOptions.Add(tempString));
                        }
                        var multiField = returnField as MultiValueUserField;
                        // When there are no options, the saved value is kept as is, since there is
                        // nothing to check it against.
                        if (multiField.ValueOptions.Count == 0 || multiField.ValueOptions.Contains(savedData.Value))
                        {
                            multiField.Value = savedData.Value;
                        }
                        break;
                    default:
                        returnField = new StringUserField(savedData.Key) { Value = savedData.Value };
                        break;
                }
            }
            return returnField;
        }

        /// <summary>
        /// FieldType is written as the enum name, which is the same form RestoreUserField parses
        /// back.
        /// </summary>
        public static XML_UserFields SaveUserField(IUserFields fieldInfo)
        {
            var returnField = new XML_UserFields
            {
                Key = fieldInfo.Key,
                Value = fieldInfo.Value,
                FieldType = fieldInfo.ValueType.ToString()
            };
            if (fieldInfo.ValueType == DataFieldTypes.MultipleValue)
            {
                returnField.ValueOptions = (fieldInfo as MultiValueUserField).ValueOptions.ToArray();
            }
            return returnField;
        }
    }

    #endregion

    #region User Fields

    /// <summary>
    /// A free-text field. Value starts as "", and change events fire only when the text actually
    /// differs.
    /// </summary>
    public class StringUserField : INotifyPropertyChanged, IUserFields
    {
        private string _Key;
        private string _Value;
        public event PropertyChangedEventHandler PropertyChanged;

        //Construction
        public StringUserField(string Key)
        {
            this.Key = Key;
            Value = "";
        }

        //Interface implementation
        public string Key
        {
            get { return _Key; }
            set
            {
                if (_Key != value)
                {
                    _Key = value;
                    NotifyPropertyChanged("Key");
                }
            }
        }

        public string Value
        {
            get { return _Value; }
            set
            {
                if (_Value != value)
                {
                    _Value = value;
                    NotifyPropertyChanged("Value");
                }
            }
        }

        public DataFieldTypes ValueType { get { return DataFieldTypes.String; } }
        public bool IsReadOnly { get; set; }

        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Reflection handle used by GetPropertyValue to bind string fields to Value.
        /// </summary>
        public static readonly PropertyInfo ValueProp = typeof(StringUserField).GetProperties().First(prop => prop.Name == "Value");
    }

    /// <summary>
    /// A field whose value is meant to be one of ValueOptions. The option list's change handler
    /// re-selects a value whenever the list changes.
    /// </summary>
    public class MultiValueUserField : IUserFields, INotifyPropertyChanged
    {
        private string _Key;
        private string _Value;
        public ObservableCollection<string> ValueOptions { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        #region Construction
        public MultiValueUserField()
        {
            Key = "";
            Value = "";
            ValueOptions = new ObservableCollection<string>();
            ValueOptions.CollectionChanged += ValueOptions_CollectionChanged;
        }

        public MultiValueUserField(string Key)
        {
            this.Key = Key;
            Value = "";
            ValueOptions = new ObservableCollection<string>();
            ValueOptions.CollectionChanged += ValueOptions_CollectionChanged;
        }
        /// <summary>
        /// Runs on every add, remove or clear. Starting from no options and Value "", adding "A"
        /// selects "A" and adding "B" leaves it there. Removing "A" then selects "B", the new first
        /// option, and clearing the list sets Value back to "".
        /// </summary>
        private void ValueOptions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (ValueOptions.Count > 0)
            {
                if (!ValueOptions.Contains(Value))
                {
                    Value = ValueOptions[0];
                }
            }
            else
            {
                Value = "";
            }
        }
        #endregion

        [XmlAttribute]
        public string Key
        {
            get { return _Key; }
            set
            {
                if (_Key != value)
                {
                    _Key = value;
                    OnPropertyChanged("Key");
                }

            }
        }

        /// <summary>
        /// The setter does not check ValueOptions. TrySetField and RestoreUserField do that check
        /// before assigning.
        /// </summary>
        [XmlAttribute]
        public string Value
        {
            get { return _Value; }
            set
            {
                if (_Value != value)
                {
                    _Value = value;
                    OnPropertyChanged("Value");
                }

            }
        }

        [XmlIgnore]
        public DataFieldTypes ValueType
        {
            get { return DataFieldTypes.MultipleValue; }
        }

        public bool IsReadOnly { get; set; }

        protected void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(info));
            }
        }

        public static readonly PropertyInfo ValueProp = typeof(MultiValueUserField).GetProperties().First(prop => prop.Name == "Value");
        /// <summary>
        /// Binding handle for the option list, passed alongside ValueProp so a view can show the
        /// choices.
        /// </summary>
        public static readonly PropertyInfo ValueOptionsProp = typeof(MultiValueUserField).GetProperties().First(prop => prop.Name == "ValueOptions");
    }

    /// <summary>
    /// Stores a double, and the string Value is a view of it. Text that does not parse never
    /// changes the stored number.
    /// </summary>
    public class NumericUserField : INotifyPropertyChanged, IUserFields
    {
        private string _Key;
        private double _NumericValue;

        public event PropertyChangedEventHandler PropertyChanged;

        public DataFieldTypes ValueType
        {
            get { return DataFieldTypes.Numeric; }
        }

        public NumericUserField(string Key)
        {
            this.Key = Key;
            // "" does not parse, so NumericValue stays 0 and the initial Value reads "0".
            Value = "";
        }

        public string Key
        {
            get { return _Key; }
            set
            {
                if (_Key != value)
                {
                    _Key = value;
                    OnPropertyChanged("Key");
                }

            }
        }

        public string Value
        {
            // Uses the current culture's default format, so 2.50 reads back as "2.5".
            get { return NumericValue.ToString(); }
            set
            {
                double tempDouble;
                if (Double.TryParse(value, out tempDouble))
                {
                    NumericValue = tempDouble;
                }
                else
                {
                    // A failed parse still raises "Value", so bound views reread it and show the
                    // unchanged number.
                    OnPropertyChanged("Value");
                }
            }
        }

        public double NumericValue
        {
            get { return _NumericValue; }
            set
            {
                // Setting the same number raises nothing. A change raises both NumericValue and
                // Value, because the string is derived from the number.
                if (value != _NumericValue)
                {
                    _NumericValue = value;
                    OnPropertyChanged("NumericValue");
                    OnPropertyChanged("Value");
                }
            }
        }

        public bool IsReadOnly { get; set; }

        protected void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Binding handle for the typed numeric value, used instead of the string Value.
        /// </summary>
        public static readonly PropertyInfo NumericProp = typeof(NumericUserField).GetProperties().First(prop => prop.Name == "NumericValue");
    }
    #endregion

    #endregion
}
