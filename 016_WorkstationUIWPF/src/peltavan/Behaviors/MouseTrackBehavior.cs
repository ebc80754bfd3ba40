/*
 * Watches every mouse-down in the application's main window and runs a bound command when the
 * click lands outside the attached element. OnAttached registers the window handler with
 * handledEventsToo set to true, so clicks that other controls already handled still count.
 * OnDetaching removes the handler. The command runs only while the element is visible and while
 * its CanExecute accepts the click point.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace WorkstationUI_WPF.peltavan.Behaviors
{
    [ExcludeFromCodeCoverage]
    public class MouseTrackBehavior : Behavior<UIElement>
    {
        public static DependencyProperty MouseClickedOutsideCommandProperty =
            DependencyProperty.Register("MouseClickedOutsideCommand",
                typeof(ICommand), typeof(MouseTrackBehavior));

        public ICommand MouseClickedOutsideCommand
        {
            get { return (ICommand)GetValue(MouseClickedOutsideCommandProperty); }
            set { SetValue(MouseClickedOutsideCommandProperty, value); }
        }

        private Window mainWindow;
        
        protected override void OnAttached()
        {
            base.OnAttached();
            // The window is read once at attach time. If it is null then, this instance tracks no
            // clicks; if the main window changes later, the old one stays watched.
            this.mainWindow = Application.Current.MainWindow;
            if (null != this.mainWindow)
            {
                this.mainWindow.AddHandler(Mouse.MouseDownEvent, 
                    new RoutedEventHandler(this.Window_MouseDown), true);
            }
        }

        protected override void OnDetaching()
        {
            if (null != this.mainWindow) 
            {
                // A fresh delegate still removes the earlier one, because delegates with the same
                // target and method compare equal.
                this.mainWindow.RemoveHandler(Mouse.MouseDownEvent, 
                    new RoutedEventHandler(this.Window_MouseDown));
            }
            base.OnDetaching();
        }

        /// <summary>
        /// The point is relative to the element, so "within" means 0 to ActualWidth by 0 to
        /// ActualHeight, edges inclusive. For example, (-1, 5) counts as outside and (0, 0) as
        /// inside.
        /// </summary>
        private static bool IsMouseClickWithin(FrameworkElement element, Point point)
        {
            // Check mouse position against element boundaries.
            if ((point.X >= 0d && point.X <= element.ActualWidth) &&
                (point.Y >= 0d && point.Y <= element.ActualHeight))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handler for Window.MouseDown.
        /// </summary>
        /// <param name="sender">The Event Sender</param>
        /// <param name="e">The Event Arguments</param>
        private void Window_MouseDown(object sender, RoutedEventArgs e)
        {
            if ((this.AssociatedObject.IsVisible) &&
                (null != this.MouseClickedOutsideCommand))
            {
                // Gets the position relative to the element, not the window, which the bounds test
                // below relies on.
                Point point = Mouse.GetPosition(this.AssociatedObject);

                // If we clicked outside our target control, perform the specified command.
                if (!IsMouseClickWithin(this.AssociatedObject as FrameworkElement, point) &&
                    this.MouseClickedOutsideCommand.CanExecute(point))
                {
                    // CanExecute receives the click point, but Execute is passed null.
                    this.MouseClickedOutsideCommand.Execute(null);
                }
            }
        }
    }
}
