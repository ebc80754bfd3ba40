using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace Cal.CalIO
{
    /// <summary>
    /// Shared base for dynamic control objects, raising commit and property-change notifications.
    /// </summary>
    public abstract class DynamicControlObjectBase : IDynamicControlObject, INotifyPropertyChanged
    {
        #region Events
        public event EventHandler ControlsCommitted;
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        private void OnControlsCommitted()
        {
            // The commit event sends an empty EventArgs and does nothing when nobody is
            // subscribed.
            ControlsCommitted?.Invoke(this, new EventArgs());
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
