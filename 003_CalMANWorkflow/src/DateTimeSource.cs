/*
 * Holds one DateTime, which starts at the time the instance is created, and exposes it as five
 * named text fields through the data-source interface. Setting StoredTime raises PropertyChanged
 * only when the value really changes. GetPropertyValue turns each name from PropertyNames into a
 * .NET format string.
 */
using System;
using System.ComponentModel;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    public class DateTimeSource : ICalDataSourceProvider, INotifyPropertyChanged
    {
        #region BINDABLE PROPERTIES
        private DateTime _StoredTime = DateTime.Now;
        public DateTime StoredTime
        {
            get
            {
                return _StoredTime;
            }
            set
            {
                // The equality check suppresses change events when the same time is assigned
                // again.
                if (value != _StoredTime)
                {
                    _StoredTime = value;
                    OnPropertyChanged("StoredTime");
                }
            }
        }
        #endregion
        #region ICalDataSourceProvider
        /// <summary>
        /// Lists whole names for available databound properties
        /// </summary>
        static string[] _PropertyNames = 
        {
            "Short Date",
            "Long Date",
            "Short Date and Time",
            "Long Date and Time",
            "Time Only"
        };

        #region ICalDataSourceProvider Members
        public string[] PropertyNames
        {
            // Returns the shared static array itself, so every instance hands out the same list.
            get { return _PropertyNames; }
        }
        #endregion

        public IFieldValue GetPropertyValue(string propertyName)
        {
            // Names must match exactly and are case-sensitive. Output follows the current culture:
            // "d" short date, "D" long date, "g" short date and time, "f" long date with short
            // time, "t" short time.
            switch(propertyName)
            {
                case "Short Date":
                    return new StringFieldValue(StoredTime.ToString("d"));
                case "Long Date":
                    return new StringFieldValue(StoredTime.ToString("D"));
                case "Short Date and Time":
                    return new StringFieldValue(StoredTime.ToString("g"));
                case "Long Date and Time":
                    return new StringFieldValue(StoredTime.ToString("f"));
                case "Time Only":
                    return new StringFieldValue(StoredTime.ToString("t"));
                default:
                    return new StringFieldValue("");
            }
        }
        #endregion
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        private void OnPropertyChanged(String propertyName)
        {
            // The local copy keeps the null check and the call on the same handler, even if a
            // subscriber is removed between the two.
            PropertyChangedEventHandler changed = PropertyChanged;
            if (changed != null)
                changed(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
