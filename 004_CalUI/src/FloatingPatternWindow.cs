using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Cal.CalIO;
using CalAppPlatform;

namespace CalUI
{
    /// <summary>
    /// The window the patterns are shown in, created once by the main view model and reused:
    /// closing it only hides it. It is filled with the colour of the last pattern the current
    /// context's source showed.
    /// </summary>
    public class FloatingPatternWindow : Window
    {
        private CalContext followedContext;
        private CalPatternSource followedSource;

        public FloatingPatternWindow(Window1VM mainAppContext)
        {
            MainAppContext = mainAppContext;
            DataContext = mainAppContext;
            Title = "Pattern";
            Background = Brushes.Black;
            Width = 640;
            Height = 480;
            mainAppContext.PropertyChanged += PatternChanged;
            FollowPattern();
        }

        public Window1VM MainAppContext { get; private set; }

        /// <summary>
        /// The main view model raises CurrentIOContext and the context raises Source on the thread
        /// that changes them; the source raises LastPattern on the thread that shows the pattern
        /// (the IO worker). The window follows them on its own thread.
        /// </summary>
        private void PatternChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentIOContext" || e.PropertyName == "Source" || e.PropertyName == "LastPattern")
                Dispatcher.BeginInvoke((Action)FollowPattern);
        }

        /// <summary>
        /// Follows the current context's source and shows its last pattern's levels as full-range
        /// 8-bit colour; a pattern without levels (ANSI) leaves the colour as it is.
        /// </summary>
        private void FollowPattern()
        {
            CalContext context = MainAppContext.CurrentIOContext;
            if (context != followedContext)
            {
                if (followedContext != null)
                    followedContext.PropertyChanged -= PatternChanged;
                followedContext = context;
                if (context != null)
                    context.PropertyChanged += PatternChanged;
            }
            CalPatternSource source = context == null ? null : context.Source;
            if (source != followedSource)
            {
                if (followedSource != null)
                    followedSource.PropertyChanged -= PatternChanged;
                followedSource = source;
                if (source != null)
                    source.PropertyChanged += PatternChanged;
            }
            Brush brush = (Brush)new PatternBrushConverter().Convert(source == null ? null : source.LastPattern, typeof(Brush), null, null);
            if (brush != null)
                Background = brush;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
            base.OnClosing(e);
        }
    }
}
