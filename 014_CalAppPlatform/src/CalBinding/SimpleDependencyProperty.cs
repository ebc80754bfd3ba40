namespace CalBinding
{
    using System;

    public delegate void PropertyChangedCallback(SimpleDependencyObject d, DependencyPropertyChangedEventArgs e);

    /// <summary>
    /// Gets the chance to replace a value before it is stored; the returned value is stored.
    /// </summary>
    public delegate object CoerceValueCallback(SimpleDependencyObject d, object baseValue);

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        public DependencyPropertyChangedEventArgs(SimpleDependencyProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public SimpleDependencyProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    /// <summary>
    /// Describes a property whose value a SimpleDependencyObject stores, with its default and the
    /// callbacks run when it is set.
    /// </summary>
    public class SimpleDependencyProperty
    {
        private SimpleDependencyProperty(string name, Type propertyType, Type ownerType, PropertyChangedCallback changed, CoerceValueCallback coerce, object defaultValue)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
            ChangedCallback = changed;
            CoerceCallback = coerce;
            // A value type without a given default starts at its zero value, so reading it never
            // unboxes null.
            if (defaultValue == null && propertyType.IsValueType)
            {
                defaultValue = Activator.CreateInstance(propertyType);
            }
            DefaultValue = defaultValue;
        }

        public string Name { get; private set; }
        public Type PropertyType { get; private set; }
        public Type OwnerType { get; private set; }
        public object DefaultValue { get; private set; }
        public PropertyChangedCallback ChangedCallback { get; private set; }
        public CoerceValueCallback CoerceCallback { get; private set; }

        public static SimpleDependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyChangedCallback changed = null, CoerceValueCallback coerce = null, object defaultValue = null)
        {
            return new SimpleDependencyProperty(name, propertyType, ownerType, changed, coerce, defaultValue);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
