/*
 * Computes the margin for the main content area from the widths of a left and a right side panel
 * and whether each is pinned. The constructor binds the two width properties to the panels' Width.
 * Any change to a pinned flag or a width runs UpdateMargin, which rebuilds MainMargin, and that
 * property raises PropertyChanged so a binding can apply it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.ComponentModel;

namespace CalUI
{
    public class MainWindowMarginManager : FrameworkElement, INotifyPropertyChanged
    {
        /// <summary>
        /// All four properties share one change callback, so setting any of them recomputes the
        /// margin.
        /// </summary>
        public static DependencyProperty LeftPinnedProperty = DependencyProperty.Register("LeftPinned", typeof(bool), typeof(MainWindowMarginManager), new PropertyMetadata(new PropertyChangedCallback(UpdateMargin)));
        public static DependencyProperty RightPinnedProperty = DependencyProperty.Register("RightPinned", typeof(bool), typeof(MainWindowMarginManager), new PropertyMetadata(new PropertyChangedCallback(UpdateMargin)));
        public static DependencyProperty LeftWidthProperty = DependencyProperty.Register("LeftWidth", typeof(double), typeof(MainWindowMarginManager), new PropertyMetadata(new PropertyChangedCallback(UpdateMargin)));
        public static DependencyProperty RightWidthProperty = DependencyProperty.Register("RightWidth", typeof(double), typeof(MainWindowMarginManager), new PropertyMetadata(new PropertyChangedCallback(UpdateMargin)));
        private Window1VM mainAppContext;

        public event PropertyChangedEventHandler PropertyChanged;

        public MainWindowMarginManager(Window1VM mainAppContext, UIElement leftPanel, UIElement rightPanel)
        {
            this.mainAppContext = mainAppContext;

            // These bindings keep LeftWidth and RightWidth equal to each panel's Width, so
            // resizing a pinned panel moves the margin with it.
            BindingOperations.SetBinding(this, LeftWidthProperty, new Binding("Width") { Source = leftPanel });
            BindingOperations.SetBinding(this, RightWidthProperty, new Binding("Width") { Source = rightPanel });
        }

        public bool LeftPinned
        {
            get { return (bool)GetValue(LeftPinnedProperty); }
            set { SetValue(LeftPinnedProperty, value); }
        }

        public bool RightPinned
        {
            get { return (bool)GetValue(RightPinnedProperty); }
            set { SetValue(RightPinnedProperty, value); }
        }

        public double LeftWidth
        {
            get { return (double)GetValue(LeftWidthProperty); }
            set { SetValue(LeftWidthProperty, value); }
        }

        public double RightWidth
        {
            get { return (double)GetValue(RightWidthProperty); }
            set { SetValue(RightWidthProperty, value); }
        }

        /// <summary>
        /// Runs on the instance whose property changed and reads all four current values, not just
        /// the one in the event arguments.
        /// </summary>
        static private void UpdateMargin(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var m = obj as MainWindowMarginManager;
            if (m != null)
            {
                // Only pinned panels reserve space. For example, LeftPinned true with LeftWidth
                // 250 and RightPinned false gives Left 250 and Right 0, and Top and Bottom stay 0.
                var margin = new Thickness
                {
                    Left = m.LeftPinned ? m.LeftWidth : 0,
                    Right = m.RightPinned ? m.RightWidth : 0
                };

                m.MainMargin = margin;
            }
        }

        Thickness _MainMargin;
        public Thickness MainMargin
        {
            get { return _MainMargin; }
            set
            {
                // Thickness compares by value, so recomputing an identical margin raises no
                // notification.
                if(_MainMargin != value)
                {
                    _MainMargin = value;
                    OnPropertyChanged("MainMargin");
                }
            }
        }
        protected void OnPropertyChanged(string info)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(info));
        }
    }
}
