/*
 * Attached properties that let each side of a FrameworkElement's Margin be set or bound
 * separately. Setting any of the four side values runs UpdateMargin, which builds a Thickness from
 * the four values. It keeps the element's existing margin for any side that has no local value and
 * is not the one that changed, replaces NaN with zero, and assigns Margin only when the result
 * differs.
 */
using System.Windows;

namespace CalUI
{
    public class MarginBindingHelper
    {
        /// <summary>
        /// Each attached value defaults to 0 and triggers UpdateMargin whenever it changes on an
        /// element.
        /// </summary>
        public static DependencyProperty LeftWidthProperty = DependencyProperty.RegisterAttached("LeftWidth", typeof(double), typeof(MarginBindingHelper), new PropertyMetadata(new PropertyChangedCallback(UpdateMargin)));
        public static DependencyProperty RightWidthProperty = DependencyProperty.RegisterAttached("RightWidth", typeof(double), typeof(MarginBindingHelper), new PropertyMetadata(new PropertyChangedCallback(UpdateMargin)));
        public static DependencyProperty TopWidthProperty = DependencyProperty.RegisterAttached("TopWidth", typeof(double), typeof(MarginBindingHelper), new PropertyMetadata(new PropertyChangedCallback(UpdateMargin)));
        public static DependencyProperty BottomWidthProperty = DependencyProperty.RegisterAttached("BottomWidth", typeof(double), typeof(MarginBindingHelper), new PropertyMetadata(new PropertyChangedCallback(UpdateMargin)));

        public static double GetLeftWidth(DependencyObject obj)
        {
            return (double)obj.GetValue(LeftWidthProperty);
        }

        public static void SetLeftWidth(DependencyObject obj, double value)
        {
            obj.SetValue(LeftWidthProperty, value);
        }

        public static double GetRightWidth(DependencyObject obj)
        {
            return (double)obj.GetValue(RightWidthProperty);
        }

        public static void SetRightWidth(DependencyObject obj, double value)
        {
            obj.SetValue(RightWidthProperty, value);
        }

        public static double GetTopWidth(DependencyObject obj)
        {
            return (double)obj.GetValue(TopWidthProperty);
        }

        public static void SetTopWidth(DependencyObject obj, double value)
        {
            obj.SetValue(TopWidthProperty, value);
        }

        public static double GetBottomWidth(DependencyObject obj)
        {
            return (double)obj.GetValue(BottomWidthProperty);
        }

        public static void SetBottomWidth(DependencyObject obj, double value)
        {
            obj.SetValue(BottomWidthProperty, value);
        }

        /// <summary>
        /// Objects that are not FrameworkElements have no Margin, so they are ignored.
        /// </summary>
        static private void UpdateMargin(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var f = obj as FrameworkElement;
            if (f != null)
            {
                // The current margin is captured before any side is replaced, so untouched sides
                // can be copied from it.
                var origMargin = f.Margin;
                var margin = new Thickness
                {
                    Left  = (double)obj.GetValue(LeftWidthProperty),
                    Top = (double)obj.GetValue(TopWidthProperty),
                    Right = (double)obj.GetValue(RightWidthProperty),
                    Bottom = (double)obj.GetValue(BottomWidthProperty)
                };
                // A side is copied from the old margin only when it has no local value and is not
                // the property that changed. A bound side counts as set, because it has a binding
                // expression. For example, with only LeftWidth set to 20 on an element whose
                // margin was 5,5,5,5, the result is 20,5,5,5 rather than 20,0,0,0. Clearing a side
                // still fires the callback for that side, and the second check then lets it fall
                // to 0.
                if (obj.ReadLocalValue(LeftWidthProperty) == DependencyProperty.UnsetValue && e.Property != LeftWidthProperty)
                    margin.Left = origMargin.Left;
                if (obj.ReadLocalValue(TopWidthProperty) == DependencyProperty.UnsetValue && e.Property != TopWidthProperty)
                    margin.Top = origMargin.Top;
                if (obj.ReadLocalValue(RightWidthProperty) == DependencyProperty.UnsetValue && e.Property != RightWidthProperty)
                    margin.Right = origMargin.Right;
                if (obj.ReadLocalValue(BottomWidthProperty) == DependencyProperty.UnsetValue && e.Property != BottomWidthProperty)
                    margin.Bottom = origMargin.Bottom;

                // A bound source such as an unset Width reads as NaN, and Margin does not accept
                // NaN sides, so each NaN side becomes 0.
                if (double.IsNaN(margin.Left))
                    margin.Left = 0;
                if (double.IsNaN(margin.Top))
                    margin.Top = 0;
                if (double.IsNaN(margin.Right))
                    margin.Right = 0;
                if (double.IsNaN(margin.Bottom))
                    margin.Bottom = 0;

                // Skipping an equal assignment avoids a needless layout update.
                if (f.Margin != margin)
                    f.Margin = margin;
            }
        }
    }
}
