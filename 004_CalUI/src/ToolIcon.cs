using System.Windows;

namespace CalUI
{
    /// <summary>
    /// The name a tool button shows in the status line while the mouse is over it.
    /// </summary>
    public static class ToolIcon
    {
        public static readonly DependencyProperty IconNameProperty =
            DependencyProperty.RegisterAttached("IconName", typeof(string), typeof(ToolIcon), new PropertyMetadata(""));

        public static string GetIconName(DependencyObject element)
        {
            return (string)element.GetValue(IconNameProperty);
        }

        public static void SetIconName(DependencyObject element, string value)
        {
            element.SetValue(IconNameProperty, value);
        }
    }
}
