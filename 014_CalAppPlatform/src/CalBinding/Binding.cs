namespace CalBinding
{
    using System;
    using System.Globalization;

    public interface ISimpleValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    /// <summary>
    /// A dotted chain of property names, read from the binding source one step at a time.
    /// </summary>
    public class PropertyPath
    {
        public PropertyPath(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }

    /// <summary>
    /// Describes what a bound property follows: the Path read from Source, optionally passed
    /// through a Converter.
    /// </summary>
    public class Binding
    {
        public Binding()
        {
        }

        public Binding(string path)
        {
            Path = new PropertyPath(path);
        }

        public Binding(string path, object source) : this(path)
        {
            Source = source;
        }

        public object Source { get; set; }
        public PropertyPath Path { get; set; }
        public ISimpleValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
    }

    public static class BindingOperations
    {
        public static void SetBinding(SimpleDependencyObject target, SimpleDependencyProperty property, Binding binding)
        {
            target.SetBinding(property, binding);
        }

        public static void ClearBinding(SimpleDependencyObject target, SimpleDependencyProperty property)
        {
            target.ClearBinding(property);
        }
    }
}
