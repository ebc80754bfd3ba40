namespace CalBinding
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    /// <summary>
    /// Holds the values of its SimpleDependencyProperty fields: setting one coerces it, runs the
    /// property's changed callback and raises PropertyChanged when the value differs; a property
    /// can instead follow a source through a Binding.
    /// </summary>
    public class SimpleDependencyObject : INotifyPropertyChanged, IDisposable
    {
        private readonly Dictionary<SimpleDependencyProperty, object> values = new Dictionary<SimpleDependencyProperty, object>();
        private readonly Dictionary<SimpleDependencyProperty, BindingExpression> bindings = new Dictionary<SimpleDependencyProperty, BindingExpression>();
        private bool disposed = false;

        public event PropertyChangedEventHandler PropertyChanged;

        public object GetValue(SimpleDependencyProperty property)
        {
            object value;
            if (values.TryGetValue(property, out value))
            {
                return value;
            }
            return property.DefaultValue;
        }

        public void SetValue(SimpleDependencyProperty property, object value)
        {
            if (property.CoerceCallback != null)
            {
                value = property.CoerceCallback(this, value);
            }
            object oldValue = GetValue(property);
            if (!Equals(oldValue, value))
            {
                OnPropertyChanging(property.Name);
            }
            values[property] = value;
            if (!Equals(oldValue, value))
            {
                if (property.ChangedCallback != null)
                {
                    property.ChangedCallback(this, new DependencyPropertyChangedEventArgs(property, oldValue, value));
                }
                OnPropertyChanged(property.Name);
            }
        }

        /// <summary>
        /// Makes the property follow the binding's source path, replacing any earlier binding of it;
        /// the current source value is applied at once.
        /// </summary>
        public void SetBinding(SimpleDependencyProperty property, Binding binding)
        {
            ClearBinding(property);
            BindingExpression expression = new BindingExpression(this, property, binding);
            bindings[property] = expression;
            expression.Attach();
        }

        /// <summary>
        /// Stops the property following its source; the value last taken from it stays.
        /// </summary>
        public void ClearBinding(SimpleDependencyProperty property)
        {
            BindingExpression expression;
            if (bindings.TryGetValue(property, out expression))
            {
                bindings.Remove(property);
                expression.Detach();
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Runs once, from Dispose, after the bindings are detached.
        /// </summary>
        protected virtual void DisposeManaged()
        {
        }

        /// <summary>
        /// Runs once, from Dispose, after DisposeManaged.
        /// </summary>
        protected virtual void DisposeNative()
        {
        }

        protected virtual void OnPropertyChanging(string propertyName)
        {
        }

        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                foreach (BindingExpression expression in new List<BindingExpression>(bindings.Values))
                {
                    expression.Detach();
                }
                bindings.Clear();
                DisposeManaged();
                DisposeNative();
            }
            GC.SuppressFinalize(this);
        }
    }
}
