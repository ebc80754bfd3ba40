/*
 * Holds a boolean user field that is also reachable as text. Value formats BoolValue, and
 * assigning Value parses the text into BoolValue. A real change of BoolValue raises notices for
 * both BoolValue and Value, so bindings to either form stay in step. Key raises its own notice on
 * change. BoolProp gives reflection access to BoolValue.
 */
using Cal.CalIO;
using CalAppPlatform;
using CalBinding;
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Reflection;

namespace CalMAN_Workflow
{
    public class BoolUserField : INotifyPropertyChanged, IUserFields
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// nameof keeps the lookup in step with a rename; First throws during type initialisation
        /// if no property has that name.
        /// </summary>
        public static readonly PropertyInfo BoolProp = typeof(BoolUserField).GetProperties().First(prop => prop.Name == nameof(BoolValue));
        public DataFieldTypes ValueType { get { return DataFieldTypes.BoolValue; } }

        string _Key = null;

        public BoolUserField(string Key)
        {
            this.Key = Key;
            // "" does not parse as a bool, so BoolValue stays false and only a Value notice is
            // raised.
            this.Value = "";
        }

        public string Key
        {
            get
            {
                return _Key;
            }
            set
            {
                if (_Key != value)
                {
                    _Key = value;
                    OnPropertyChanged(nameof(Key));
                }
            }
        }
        

        public string Value
        {
            get
            {
                // bool.ToString yields "True" or "False".
                return BoolValue.ToString();
            }
            set
            {
                bool val;
                // bool.TryParse ignores case and surrounding white space, so " TRUE " sets
                // BoolValue to true.
                if (bool.TryParse(value, out val))
                {
                    BoolValue = val;
                }
                else
                {
                    // The stored bool is kept on unparsable text; the notice lets a bound editor
                    // re-read and show the last valid text.
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        bool _BoolValue;
        public bool BoolValue
        {
            get
            {
                return _BoolValue;
            }
            set
            {
                // Assigning the current value raises no notice.
                if (value != _BoolValue)
                {
                    _BoolValue = value;
                    OnPropertyChanged(nameof(BoolValue));
                    // Value is derived from BoolValue, so its bindings must be told as well.
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        public bool IsReadOnly
        {
            get;
            set;
        }

        

        protected void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
