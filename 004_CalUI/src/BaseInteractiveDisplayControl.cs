using System.ComponentModel;
using Cal.CalIO;

namespace CalUI
{
    /// <summary>
    /// Bindable wrapper over one display control: its value as ControlValue (written back to the
    /// display), and the visual that edits it.
    /// </summary>
    public abstract class BaseInteractiveDisplayControl : INotifyPropertyChanged
    {
        private readonly DynamicControl control;

        public event PropertyChangedEventHandler PropertyChanged;

        protected BaseInteractiveDisplayControl(DynamicControl control)
        {
            this.control = control;
            control.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "Value")
                    OnPropertyChanged("ControlValue");
            };
        }

        public DisplayControlTypes ControlType { get; protected set; }

        public string Label { get { return control.Label; } }

        public double ControlValue
        {
            get { return control.Value; }
            set { control.SetControlValue(value); }
        }

        public abstract object GetVisuals();

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
