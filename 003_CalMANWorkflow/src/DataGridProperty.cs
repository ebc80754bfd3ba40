using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The rows of a data grid: one per data point property (uniformity points for the uniform
    /// run type, measured points otherwise) except the pivot column, each with its position and
    /// whether it is filtered out. The order and filters are saved per row key.
    /// </summary>
    public class DataGridProperty : PropertiesControlVM
    {
        private const string ROW_KEY_PREFIX = "DataGridRow_";
        private readonly IRunTypeProvider runTypeProvider;

        public ChildWindowBaseVM ChildContext { get; private set; }

        public string PivotColumnName { get; private set; }

        public ObservableCollection<DataTableRowState> CurrentRowsAndPositions { get; private set; }

        public DataGridProperty(IRunTypeProvider runTypeProvider, ChildWindowBaseVM childContext, ChildWindowSaved restoreData, string pivotColumnName)
        {
            this.DisplayOrder = 5;
            this.runTypeProvider = runTypeProvider;
            ChildContext = childContext;
            PivotColumnName = pivotColumnName;
            CurrentRowsAndPositions = new ObservableCollection<DataTableRowState>();
            SetupRows();
            RestoreData(restoreData);
            runTypeProvider.RunTypeProp.PropertyChanged += RunTypeProp_PropertyChanged;
        }

        private void RunTypeProp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentRunType")
            {
                SetupRows();
            }
        }

        /// <summary>
        /// Rebuilds the rows for the current run type; a row already present keeps its filter.
        /// </summary>
        private void SetupRows()
        {
            PropertyInfo[] properties = (runTypeProvider.RunTypeProp.CurrentRunType == RunType.Set_Uniform)
                ? UniformityDataPoint.ColorspaceProperties
                : MeasureDataPoint.ColorspaceProperties;
            DataTableRowState[] oldRows = CurrentRowsAndPositions.ToArray();
            CurrentRowsAndPositions.Clear();
            int index = 0;
            foreach (PropertyInfo property in properties.Where(p => p.Name != PivotColumnName))
            {
                DataTableRowState old = oldRows.FirstOrDefault(row => row.RowKey == property.Name);
                CurrentRowsAndPositions.Add(new DataTableRowState(property.Name, property.Name, index++, old != null && old.Filtered));
            }
        }

        /// <summary>
        /// Moves the row at position oldIndex to newIndex; the row there takes oldIndex.
        /// </summary>
        public void ReOrder(int oldIndex, int newIndex)
        {
            DataTableRowState moving = CurrentRowsAndPositions.FirstOrDefault(row => row.RowIndex == oldIndex);
            DataTableRowState other = CurrentRowsAndPositions.FirstOrDefault(row => row.RowIndex == newIndex);
            if (moving != null && other != null)
            {
                moving.RowIndex = newIndex;
                other.RowIndex = oldIndex;
            }
        }

        /// <summary>
        /// Puts the rows in the order of their positions.
        /// </summary>
        public void SetFilterAndOrder()
        {
            DataTableRowState[] ordered = CurrentRowsAndPositions.OrderBy(row => row.RowIndex).ToArray();
            for (int i = 0; i < ordered.Length; i++)
            {
                int current = CurrentRowsAndPositions.IndexOf(ordered[i]);
                if (current != i)
                {
                    CurrentRowsAndPositions.Move(current, i);
                }
            }
            OnPropertyChanged("CurrentRowsAndPositions");
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
            if (restoreData == null)
            {
                return;
            }
            foreach (DataTableRowState row in CurrentRowsAndPositions)
            {
                ChildWindowSavedProperty node;
                if (restoreData.Properties.TryFindNode(ROW_KEY_PREFIX + row.RowKey, out node) && node.Value != null)
                {
                    string[] parts = node.Value.Split(',');
                    int index;
                    bool filtered;
                    if (parts.Length == 2 && int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out index) && bool.TryParse(parts[1], out filtered))
                    {
                        row.RowIndex = index;
                        row.Filtered = filtered;
                    }
                }
            }
            SetFilterAndOrder();
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            foreach (DataTableRowState row in CurrentRowsAndPositions)
            {
                saveData.Properties.Add(new ChildWindowSavedProperty(ROW_KEY_PREFIX + row.RowKey,
                    row.RowIndex.ToString(CultureInfo.InvariantCulture) + "," + row.Filtered.ToString()));
            }
        }

        protected override void DisposeManaged()
        {
            runTypeProvider.RunTypeProp.PropertyChanged -= RunTypeProp_PropertyChanged;
            base.DisposeManaged();
        }
    }
}
