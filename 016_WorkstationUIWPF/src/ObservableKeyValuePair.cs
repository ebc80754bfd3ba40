using System.ComponentModel;

namespace WorkstationUI_WPF
{
    // You can't very easily see the status of a KeyValuePair, so a current selection 
    // of a ComboBox populated by a Dictionary has to be done in the code behind
    // Observable Key-Value pair solves this problem.
    [System.Serializable]
    public class ObservableKeyValuePair<TKey, TValue> : INotifyPropertyChanged
    {
        private TKey key;
        private TValue value;

        /// <summary>
        /// The setters raise PropertyChanged, but no handler can be attached yet during
        /// construction.
        /// </summary>
        public ObservableKeyValuePair(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        public TKey Key
        {
            get { return key; }
            set
            {
                key = value;
                OnPropertyChanged("Key");
            }
        }

        /// <summary>
        /// Raising the change lets a ComboBox using DisplayMemberPath="Value" redraw a renamed
        /// entry in place.
        /// </summary>
        public TValue Value
        {
            get { return this.value; }
            set
            {
                this.value = value;
                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// The event's backing field is excluded from serialization, so subscribers are not
        /// serialized with the pair.
        /// </summary>
        [field: System.NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string name)
        {
            // Copied to a local so that a handler removed between the check and the call cannot
            // cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
