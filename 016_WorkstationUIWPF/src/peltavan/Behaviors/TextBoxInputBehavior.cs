/*
 * Filters characters typed into a TextBox. Each PreviewTextInput chunk is matched against a
 * regular expression, and a chunk that does not match is marked handled and so discarded. Only the
 * newly typed text is tested, never the box's full contents. List and decimal separators can be
 * let through before the regex, depending on two flags. When Pattern is empty at attach time,
 * OnAttached builds a default numeric pattern, choosing the negative form from AllowNegative as it
 * stands at that moment.
 */
using hpdca.ux.Extensions;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace WorkstationUI_WPF.peltavan.Behaviors
{
    public class TextBoxInputBehavior : Behavior<TextBox>
    {
        public static readonly DependencyProperty PatternProperty =
            DependencyProperty.Register(nameof(Pattern), typeof(string), typeof(TextBoxInputBehavior),
                new PropertyMetadata(default(string)));

        public string Pattern
        {
            get { return (string)GetValue(PatternProperty); }
            set { SetValue(PatternProperty, value); }
        }

        public static readonly DependencyProperty AcceptsListSeparatorProperty =
            DependencyProperty.Register(nameof(AcceptsListSeparator), typeof(bool), typeof(TextBoxInputBehavior),
                new PropertyMetadata(false));

        public bool AcceptsListSeparator
        {
            get { return (bool)GetValue(AcceptsListSeparatorProperty); }
            set { SetValue(AcceptsListSeparatorProperty, value); }
        }

        public static readonly DependencyProperty AcceptsDecimalSeparatorProperty =
            DependencyProperty.Register(nameof(AcceptsDecimalSeparator), typeof(bool), typeof(TextBoxInputBehavior),
                new PropertyMetadata(true));

        public bool AcceptsDecimalSeparator
        {
            get { return (bool)GetValue(AcceptsDecimalSeparatorProperty); }
            set { SetValue(AcceptsDecimalSeparatorProperty, value); }
        }

        public static readonly DependencyProperty AllowNegativeProperty =
            DependencyProperty.Register(nameof(AllowNegative), typeof(bool), typeof(TextBoxInputBehavior),
                new PropertyMetadata(false));

        public bool AllowNegative
        {
            get { return (bool)GetValue(AllowNegativeProperty); }
            set { SetValue(AllowNegativeProperty, value); }
        }
    
        protected override void OnAttached()
        {
            AssociatedObject.PreviewTextInput += AssociatedObject_PreviewTextInput;

            // The default is built only once, here. Setting AllowNegative after attach does not
            // rebuild it, and an explicit Pattern always wins.
            if (string.IsNullOrEmpty(Pattern))
            {
                // The separator is escaped so the regex reads it literally. Single keystrokes such
                // as "7" or "0" match; "-" matches only in the negative form; a lone separator
                // never matches and gets through only via AcceptsDecimalSeparator.
                Pattern = AllowNegative
                    ? $@"^(-|0|[1-9]\d*)(\{StringExtentions.DefaultDecimalSeparator}\d+)?$"
                    : $@"^(0|[1-9]\d*)(\{StringExtentions.DefaultDecimalSeparator}\d+)?$";
            }
        }

        private void AssociatedObject_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Both separator checks return without setting Handled, so an accepted separator
            // always reaches the TextBox regardless of Pattern.
            if (AcceptsListSeparator && e.Text.IsListSeparator())
            {
                return;
            }

            if (AcceptsDecimalSeparator && e.Text.IsDecimalSeparator())
            {
                return;
            }

            // Handled set to true swallows the input. With the default pattern, "a" is dropped and
            // "12" passes.
            e.Handled = !Regex.IsMatch(e.Text, Pattern);
        }
    }
}
