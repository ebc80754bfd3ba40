/*
 * Code-behind for a grid property editor bound to a DataGridProperty. Row buttons move a row one
 * place up or down, then reapply filter and order, and two other handlers set every current row's
 * Filtered flag at once. Each handler reads the view model from DataContext and does nothing when
 * it is not a DataGridProperty.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalUI
{
    /// <summary>
    /// Interaction logic for DataGridPropertyControl.xaml
    /// </summary>
    public partial class DataGridPropertyControl : UserControl, IPropertyControl
    {
        public DataGridPropertyControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The clicked button's DataContext holds the row's RowIndex. The row is swapped with index
        /// + 1, SetFilterAndOrder rebuilds the shown order, and the scroller moves down 20 units to
        /// follow the moved row.
        /// </summary>
        private void Move_Down(object sender, RoutedEventArgs e)
        {
            CalMAN_Workflow.DataGridProperty prop = DataContext as CalMAN_Workflow.DataGridProperty;
            if (prop != null && e.Source is Button && (e.Source as Button).DataContext is CalMAN_Workflow.DataTableRowState)
            {
                int index = ((e.Source as Button).DataContext as CalMAN_Workflow.DataTableRowState).RowIndex;
                if (index < prop.CurrentRowsAndPositions.Count)
                {
                    prop.ReOrder(index, index + 1);
                    prop.SetFilterAndOrder();
                    double Val = GridItemScroller.VerticalOffset;
                    GridItemScroller.ScrollToVerticalOffset(Val + 20);
                }
            }
        }


        private void Move_Up(object sender, RoutedEventArgs e)
        {
            CalMAN_Workflow.DataGridProperty prop = DataContext as CalMAN_Workflow.DataGridProperty;
            if (prop != null && e.Source is Button)
            {
                if ((e.Source as Button).DataContext is CalMAN_Workflow.DataTableRowState)
                {
                    int index = ((e.Source as Button).DataContext as CalMAN_Workflow.DataTableRowState).RowIndex;
                    // Row 0 is already first, so nothing moves.
                    if (index > 0)
                    {
                        prop.ReOrder(index, index - 1);
                        prop.SetFilterAndOrder();
                        double Val = GridItemScroller.VerticalOffset;
                        // At offset 0 the scroller cannot go higher, so the mouse cursor is moved
                        // up 20 screen pixels through WinForms instead.
                        if (Val != 0)
                        {
                            {
                                GridItemScroller.ScrollToVerticalOffset(Val - 20);
                            }
                        }
                        else
                        {
                            //Scroll Up
                            System.Drawing.Point p = System.Windows.Forms.Cursor.Position;
                            System.Windows.Forms.Cursor.Position = new System.Drawing.Point(p.X, p.Y - 20);
                        }
                    }
                }
            }
        }

        public Type ViewModelType
        {
            get { return typeof(CalMAN_Workflow.DataGridProperty); }
        }

        /// <summary>
        /// Select all sets Filtered to false on every current row, and ClearAllClick sets it to
        /// true, so a row counts as selected when its Filtered flag is false.
        /// </summary>
        private void SelectAllClick(object sender, RoutedEventArgs e)
        {
            CalMAN_Workflow.DataGridProperty prop = DataContext as CalMAN_Workflow.DataGridProperty;
            if (prop != null)
            {
                foreach (var Item in prop.CurrentRowsAndPositions)
                {
                    Item.Filtered = false;
                }
            }
        }

        private void ClearAllClick(object sender, RoutedEventArgs e)
        {
            CalMAN_Workflow.DataGridProperty prop = DataContext as CalMAN_Workflow.DataGridProperty;
            if (prop != null)
            {
                foreach (var Item in prop.CurrentRowsAndPositions)
                {
                    Item.Filtered = true;
                }
            }
        }
    }
}
