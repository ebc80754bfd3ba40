using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace WorkstationUI_WPF.peltavan.Controls
{
    /// <summary>
    /// Lays a RenameAdornerVisual over the adorned element; initialize gets the visual to fill in
    /// its text and commands.
    /// </summary>
    public class RenameAdorner : Adorner
    {
        private readonly RenameAdornerVisual visual = new RenameAdornerVisual();

        public RenameAdorner(UIElement adornedElement, Action<object> initialize)
            : base(adornedElement)
        {
            initialize?.Invoke(visual);
            AddVisualChild(visual);
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return visual;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            visual.Measure(constraint);
            return visual.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            visual.Arrange(new Rect(new Point(0, 0), visual.DesiredSize));
            return finalSize;
        }
    }

    /// <summary>
    /// A name box with accept and cancel buttons; accept passes the edited text to AcceptCommand.
    /// </summary>
    public class RenameAdornerVisual : StackPanel
    {
        private readonly TextBox nameBox = new TextBox() { MinWidth = 150 };
        private readonly Button acceptButton = new Button() { Content = "OK", IsDefault = true };
        private readonly Button cancelButton = new Button() { Content = "Cancel", IsCancel = true };

        public RenameAdornerVisual()
        {
            Orientation = Orientation.Horizontal;
            Background = Brushes.White;
            acceptButton.SetBinding(ButtonBase.CommandParameterProperty, new Binding(nameof(TextBox.Text)) { Source = nameBox });
            Children.Add(nameBox);
            Children.Add(acceptButton);
            Children.Add(cancelButton);
        }

        public string Text
        {
            get { return nameBox.Text; }
            set { nameBox.Text = value; }
        }

        public ICommand AcceptCommand
        {
            get { return acceptButton.Command; }
            set { acceptButton.Command = value; }
        }

        public ICommand CancelCommand
        {
            get { return cancelButton.Command; }
            set { cancelButton.Command = value; }
        }
    }
}
