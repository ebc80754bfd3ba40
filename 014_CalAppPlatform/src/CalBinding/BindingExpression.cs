namespace CalBinding
{
    using System.ComponentModel;
    using System.Globalization;
    using System.Reflection;

    /// <summary>
    /// One live binding: walks the path from the source, listens to PropertyChanged of every
    /// object along it and pushes the value at its end into the target property. A step that
    /// cannot be read leaves the target's value as it is.
    /// </summary>
    internal class BindingExpression
    {
        private readonly SimpleDependencyObject target;
        private readonly SimpleDependencyProperty property;
        private readonly Binding binding;
        private readonly string[] steps;
        private readonly INotifyPropertyChanged[] listened;

        public BindingExpression(SimpleDependencyObject target, SimpleDependencyProperty property, Binding binding)
        {
            this.target = target;
            this.property = property;
            this.binding = binding;
            string path = binding.Path == null ? "" : binding.Path.Path;
            this.steps = path.Length == 0 ? new string[0] : path.Split('.');
            this.listened = new INotifyPropertyChanged[this.steps.Length];
        }

        public void Attach()
        {
            Update();
        }

        public void Detach()
        {
            for (int i = 0; i < listened.Length; i++)
            {
                if (listened[i] != null)
                {
                    listened[i].PropertyChanged -= Step_PropertyChanged;
                    listened[i] = null;
                }
            }
        }

        private void Step_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            int index = System.Array.IndexOf(listened, sender);
            if (index >= 0 && (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == steps[index]))
            {
                Update();
            }
        }

        /// <summary>
        /// Re-reads the whole path, moving the listeners to the objects now on it.
        /// </summary>
        private void Update()
        {
            Detach();
            object current = binding.Source;
            bool resolved = current != null;
            for (int i = 0; i < steps.Length && resolved; i++)
            {
                listened[i] = current as INotifyPropertyChanged;
                if (listened[i] != null)
                {
                    listened[i].PropertyChanged += Step_PropertyChanged;
                }
                PropertyInfo info = current.GetType().GetProperty(steps[i]);
                if (info == null || info.GetIndexParameters().Length != 0)
                {
                    resolved = false;
                    break;
                }
                current = info.GetValue(current, null);
                resolved = current != null || i == steps.Length - 1;
            }
            if (!resolved)
            {
                return;
            }
            if (binding.Converter != null)
            {
                current = binding.Converter.Convert(current, property.PropertyType, binding.ConverterParameter, CultureInfo.CurrentCulture);
            }
            target.SetValue(property, current);
        }
    }
}
