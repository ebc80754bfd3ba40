using System.Collections;
using System.Windows;
using System.Windows.Controls;
using CalMAN_Workflow;

namespace CalUI
{
    /// <summary>
    /// Lists the display controls (DDC) of one chart sub type; ShowTitle shows the sub type above
    /// the list.
    /// </summary>
    public class DisplayDatagridControl : UserControl
    {
        public static readonly DependencyProperty SubTypeProperty =
            DependencyProperty.Register("SubType", typeof(ChartSubType), typeof(DisplayDatagridControl),
            new PropertyMetadata((o, e) => ((DisplayDatagridControl)o).title.Text = e.NewValue.ToString()));

        private readonly TextBlock title = new TextBlock() { Visibility = Visibility.Collapsed };
        private readonly DataGrid grid = new DataGrid() { IsReadOnly = true };
        private DDC_FilteredList _ControlsList;

        public DisplayDatagridControl()
        {
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(title, Dock.Top);
            panel.Children.Add(title);
            panel.Children.Add(grid);
            Content = panel;
        }

        public ChartSubType SubType
        {
            get { return (ChartSubType)GetValue(SubTypeProperty); }
            set { SetValue(SubTypeProperty, value); }
        }

        public DDC_FilteredList ControlsList
        {
            get { return _ControlsList; }
            set
            {
                _ControlsList = value;
                grid.ItemsSource = value as IEnumerable;
            }
        }

        public bool ShowTitle
        {
            get { return title.Visibility == Visibility.Visible; }
            set { title.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }
    }
}
