using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using Cal.CalIO;
using CalMAN_Workflow;

namespace CalUI
{
    /// <summary>
    /// The data grid window: its rows not filtered out, in their order, each with the row's value
    /// for every point of the data set of the window's run type, one column per point headed by the
    /// point's pivot value. The grid is built again on the UI thread whenever the rows, the run
    /// type, the context or the data (measured on the IO thread) change.
    /// </summary>
    public class DatagridControl : UserControl
    {
        private readonly DataGrid grid = new DataGrid() { IsReadOnly = true, AutoGenerateColumns = false };
        private DatagridWindow window;
        private CalDataSet dataSet;
        private DataTableRowState[] rows = new DataTableRowState[0];

        public DatagridControl()
        {
            Content = grid;
            DataContextChanged += (s, e) =>
            {
                if (window != null)
                {
                    window.RunTypeProp.PropertyChanged -= Changed;
                    window.DataGridProp.ChildContext.PropertyChanged -= Changed;
                    window.DataGridProp.CurrentRowsAndPositions.CollectionChanged -= Changed;
                }
                window = DataContext as DatagridWindow;
                if (window != null)
                {
                    window.RunTypeProp.PropertyChanged += Changed;
                    window.DataGridProp.ChildContext.PropertyChanged += Changed;
                    window.DataGridProp.CurrentRowsAndPositions.CollectionChanged += Changed;
                }
                Show();
            };
        }

        private void Changed(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(Show));
        }

        private void Show()
        {
            foreach (DataTableRowState row in rows)
                row.PropertyChanged -= Changed;
            if (dataSet != null)
            {
                dataSet.DataChanged -= Changed;
                dataSet.Measurements.CollectionChanged -= Changed;
            }
            IContextInfo context = window == null ? null : window.DataGridProp.ChildContext.ChildCalContext;
            dataSet = context == null ? null : CalData.GetDataSets(context.Data, window.RunTypeProp.CurrentRunType);
            rows = window == null ? new DataTableRowState[0] : window.DataGridProp.CurrentRowsAndPositions.ToArray();
            foreach (DataTableRowState row in rows)
                row.PropertyChanged += Changed;
            if (dataSet != null)
            {
                dataSet.DataChanged += Changed;
                dataSet.Measurements.CollectionChanged += Changed;
            }

            MeasureDataPoint[] points = dataSet == null ? new MeasureDataPoint[0] : dataSet.Measurements.ToArray();
            grid.Columns.Clear();
            if (window == null)
            {
                grid.ItemsSource = null;
                return;
            }
            string pivot = window.DataGridProp.PivotColumnName;
            grid.Columns.Add(new DataGridTextColumn() { Header = pivot, Binding = new Binding("[0]") });
            for (int i = 0; i < points.Length; i++)
                grid.Columns.Add(new DataGridTextColumn() { Header = Value(points[i], pivot), Binding = new Binding("[" + (i + 1) + "]") { StringFormat = "{0:0.0000}" } });
            grid.ItemsSource = rows.Where(row => !row.Filtered)
                .Select(row => new object[] { row.RowName }.Concat(points.Select(point => Value(point, row.RowKey))).ToArray())
                .ToList();
        }

        private static object Value(MeasureDataPoint point, string propertyName)
        {
            System.Reflection.PropertyInfo property = point.GetType().GetProperty(propertyName);
            return property == null ? null : property.GetValue(point, null);
        }
    }
}
