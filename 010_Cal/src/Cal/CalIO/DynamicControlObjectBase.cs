/*
 * Keeps control values in memory, keyed by control name, in two maps: one for numbers and one for
 * text. Every setter raises PropertyChanged for its key. A write then either marks the object
 * dirty or, when immediate, clears the dirty flag and raises ControlsCommitted. Reads never throw
 * for an unknown key: they return NaN or null instead.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace Cal.CalIO
{
    public abstract class DynamicControlObjectBase : IDynamicControlObject, INotifyPropertyChanged
    {
        #region Events
        public event EventHandler ControlsCommitted;
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        private void OnControlsCommitted()
        {
            ControlsCommitted?.Invoke(this, new EventArgs());
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A key can sit in both maps at once, and GetControlTextValue then returns the text entry
        /// in place of the number.
        /// </summary>
        private readonly Dictionary<string, double> values = new Dictionary<string, double>();
        private readonly Dictionary<string, string> textValues = new Dictionary<string, string>();

        public bool IsFastUpdate { get; protected set; }

        public bool IsControlsDirty { get; private set; }

        /// <summary>
        /// NaN for a control that has no value.
        /// </summary>
        public double GetControlValue(string key)
        {
            double value;
            // A missing key yields NaN, so callers must test it with double.IsNaN, because NaN ==
            // NaN is false.
            return values.TryGetValue(key, out value) ? value : double.NaN;
        }

        public bool SetControlValue(string key, double value, bool immediate)
        {
            values[key] = value;
            // Dropping the text entry lets the new number show through GetControlTextValue. For
            // example, after text "auto" and then SetControlValue(key, 2.5), the text read returns
            // 2.5's ToString() rather than "auto".
            textValues.Remove(key);
            Changed(key, immediate);
            return true;
        }

        public string GetControlTextValue(string key)
        {
            string text;
            if (textValues.TryGetValue(key, out text))
                return text;
            double value;
            return values.TryGetValue(key, out value) ? value.ToString() : null;
        }

        public bool SetControlStringValue(string key, string value, bool immediate)
        {
            textValues[key] = value;
            Changed(key, immediate);
            return true;
        }

        /// <summary>
        /// No control here offers a list of values.
        /// </summary>
        public string GetControlValuesList(string key)
        {
            return null;
        }

        public bool ClearCache(string key)
        {
            // values.Remove runs first and outside the ||, so both maps are always cleared. With
            // values.Remove on the right of the ||, it would be skipped whenever a text entry
            // existed.
            bool hadValue = values.Remove(key);
            return textValues.Remove(key) || hadValue;
        }

        /// <summary>
        /// An immediate write commits every pending change with it.
        /// </summary>
        private void Changed(string key, bool immediate)
        {
            // PropertyChanged fires before any ControlsCommitted, so listeners see the key change
            // before the commit.
            OnPropertyChanged(key);
            if (immediate)
            {
                IsControlsDirty = false;
                OnControlsCommitted();
            }
            else
                IsControlsDirty = true;
        }
    }
}
