/*
 * Holds a table row's fixed key and name plus a mutable index and filtered flag, and raises
 * PropertyChanged whenever either mutable value actually changes so bound views can refresh.
 */
using System.ComponentModel;

namespace CalMAN_Workflow {
    public class DataTableRowState : INotifyPropertyChanged {
        private bool _Filtered;
        private int _RowIndex;

        public string RowKey { get; private set;}
        public string RowName {get; private set;}

        public event PropertyChangedEventHandler PropertyChanged;

        public DataTableRowState(string RowKey, string RowName, int RowIndex, bool Filtered)
        {
            this.RowKey = RowKey;
            this.RowName = RowName;
            // These go through the property setters, but no handler can be attached yet, so
            // construction raises no events.
            this.RowIndex = RowIndex;
            this.Filtered = Filtered;
        }

        public bool Filtered {
            get { return _Filtered; }
            set {
                // Only a real change notifies, so setting the same value again is silent.
                if (_Filtered != value) {
                    _Filtered = value;
                    OnPropertyChanged("Filtered");
                }
            }
        }

        public int RowIndex {
            get { return _RowIndex; }
            set {
                if (_RowIndex != value) {
                    _RowIndex = value;
                    OnPropertyChanged("RowIndex");
                }
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // The local copy makes the null check and the call use the same delegate even if
            // subscribers change between them.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
