/*
 * Mirrors a source DataTable into a target DataTable by replaying the source's events in the
 * target: column adds and removes, cell edits, added rows, deletions and clears. TableSubscriber
 * matches rows by position. ReorderableTableSubscriber matches rows by the string value of column
 * 0, so the target's rows can be in a different order. Each deletion takes two events: RowDeleting
 * records the target index, then RowDeleted, which goes to the RowChanged handler, removes that
 * row. Only the source is subscribed, and disposing detaches those handlers.
 */
using System;
using System.Data;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Cal.CalIO
{
    public class TableSubscriber : IDisposable
    {
        /// <summary>
        /// No tables are set. SourceTable must be assigned to attach the handlers, and TargetTable
        /// must be set before source events arrive.
        /// </summary>
        public TableSubscriber()
        {
        }

        public TableSubscriber(DataTable SourceTable, DataTable TargetTable)
        {
            sourceTable = SourceTable;
            targetTable = TargetTable;

            // Changes made directly to the target are not sent back to the source.
            AttachEvents(sourceTable);
        }

        /// <summary>
        /// Needed for UI bindings
        /// </summary>
        public DataTable SourceTable
        {
            get
            {
                return sourceTable;
            }
            set
            {
                // Assigning the same table again does nothing, which avoids subscribing twice. The
                // old table is detached first, so it stops writing into the target.
                if ((sourceTable != value))
                {
                    DetachEvents(sourceTable);
                    sourceTable = value;
                    AttachEvents(sourceTable);
                }
            }
        }

        public virtual DataTable TargetTable
        {
            get
            {
                return targetTable;
            }
            set
            {
                // Setting a target copies no existing rows; only later source events are mirrored
                // into it.
                targetTable = value;
            }
        }

        #region private members

        protected DataTable sourceTable;
        protected DataTable targetTable;
        /// <summary>
        /// The index in the target of the row being deleted. RowDeleting sets it and the RowDeleted
        /// handler uses it.
        /// </summary>
        protected int deletingTargetIndex = -1;

        protected void AttachEvents(DataTable eventTable)
        {
            // we are only monitoring the columns and rows
            if(eventTable != null)
            {
                eventTable.Columns.CollectionChanged += ColumnsCollectionChanged;
                eventTable.ColumnChanged += ColumnChangedEvent;
                eventTable.RowChanged += DataTable_RowChanged;
                eventTable.TableCleared += DataTable_TableCleared;
                eventTable.RowDeleting += DataTable_RowDeleting;
                eventTable.RowDeleted += DataTable_RowChanged;
            }
        }

        protected void ColumnsCollectionChanged(object sender, CollectionChangeEventArgs e)
        {
            var col = ((DataColumn)e.Element);
            if ((e.Action == CollectionChangeAction.Add))
            {
                // Only the column's name and type are copied. AcceptChanges commits every pending
                // change in the target, row edits included.
                targetTable.Columns.Add(new DataColumn(col.ColumnName, col.DataType));
                targetTable.AcceptChanges();
            }
            if ((e.Action == CollectionChangeAction.Remove))
            {
                // The target column is found by name, so both tables must use the same column
                // names.
                targetTable.Columns.Remove(col.ColumnName);
                targetTable.AcceptChanges();
            }
        }

        protected void DetachEvents(DataTable eventTable)
        {
            if (eventTable != null)
            {
                eventTable.Columns.CollectionChanged -= ColumnsCollectionChanged;
                eventTable.ColumnChanged -= ColumnChangedEvent;
                eventTable.RowChanged -= DataTable_RowChanged;
                eventTable.TableCleared -= DataTable_TableCleared;
                eventTable.RowDeleting -= DataTable_RowDeleting;
                eventTable.RowDeleted -= DataTable_RowChanged;
            }
        }

        protected virtual void ColumnChangedEvent(object sender, DataColumnChangeEventArgs e)
        {
            // Rows and columns are mapped by position, so the target must keep the source's order.
            // The event fires before the value is committed, so ProposedValue holds the new value.
            int rowIndex = sourceTable.Rows.IndexOf(e.Row);
            int columnIndex = sourceTable.Columns.IndexOf(e.Column);

            // A row that is not yet in the source (for example, one made by NewRow but not yet
            // added) gives -1 and is skipped. Its values are copied by the Add handler instead.
            if (rowIndex < 0 || columnIndex < 0)
            {
                return;
            }

            if (targetTable != null)
            {
                targetTable.Rows[rowIndex][columnIndex] = e.ProposedValue;
            }
        }

        void DataTable_TableCleared(object sender, DataTableClearEventArgs e)
        {
            if (targetTable != null)
            {
                // Only the rows are removed; the target's columns stay.
                targetTable.Rows.Clear();
            }
        }

        protected virtual void DataTable_RowChanged(object sender, DataRowChangeEventArgs e)
        {
            if (DataRowAction.Delete == e.Action)
            {
                // The index is looked up in the source table before the delete, so the same
                // position is removed in the target.
                targetTable.Rows.RemoveAt(deletingTargetIndex);
            }
            // Cell edits are handled in ColumnChangedEvent, so only adds and deletes are acted on
            // here.
            if (DataRowAction.Add == e.Action)
            {
                if (targetTable != null)
                {
                    DataRow newRow = targetTable.NewRow();
                    // If the column counts differ, nothing is copied and the new target row keeps
                    // its default values.
                    TransferRowData(e.Row, newRow);
                    targetTable.Rows.Add(newRow);
                }
            }
        }

        /// <summary>
        /// Trace: source rows A, B (pending delete) and C. Deleting C takes A and B, counts only A,
        /// and gives index 1, which is C's position in the target.
        /// </summary>
        protected virtual void DataTable_RowDeleting(object sender, DataRowChangeEventArgs e)
        {
            // Rows pending deletion in the source are already gone from the target, so they are
            // not counted.
            deletingTargetIndex = e.Row.Table.Rows.Cast<DataRow>().TakeWhile(r => r != e.Row).Count(r => r.RowState != DataRowState.Deleted);
        }

        protected virtual void TransferRowData(DataRow sourceRow, DataRow targetRow)
        {
            if (sourceRow.Table.Columns.Count != targetRow.Table.Columns.Count)
            {
                return;
            }

            for (int i = 0; i < sourceRow.Table.Columns.Count; i++)
            {
                // Values are copied by ordinal, so the column order must match in both tables.
                targetRow[i] = sourceRow[i];
            }
        }

        #endregion

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Handlers are detached only on an explicit Dispose; the finalizer path just
                    // marks the object disposed.
                    DetachEvents(sourceTable);
                }
                
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~TableSubscriber()
        {
            Dispose(false);
        }
        #endregion
    }

    /// <summary>
    /// Treats column 0 as the row key. Target rows are found by a linear search on its string
    /// value, and the first match wins, so keys are expected to be unique.
    /// </summary>
    public class ReorderableTableSubscriber : TableSubscriber
    {
        public ReorderableTableSubscriber()
        {

        }

        public ReorderableTableSubscriber(DataTable SourceTable, DataTable TargetTable)
            : base(SourceTable, TargetTable)
        {
            AddSourceIndexColumn();
        }

        public override DataTable TargetTable
        {
            get
            {
                return targetTable;
            }
            set
            {
                targetTable = value;
                AddSourceIndexColumn();
            }
        }

        private void AddSourceIndexColumn()
        {
        }

        protected override void ColumnChangedEvent(object sender, DataColumnChangeEventArgs e)
        {
            int rowIndex = sourceTable.Rows.IndexOf(e.Row);
            int columnIndex = sourceTable.Columns.IndexOf(e.Column);

            if (rowIndex < 0 || columnIndex < 0)
            {
                return;
            }

            if (targetTable != null)
            {
                // When column 0 itself is being edited, the Current version still holds the old
                // key that the target has. Trace: renaming "R1" to "R2" looks up "R1", finds that
                // target row, and sets its column 0 to "R2".
                int targetIndex = FindCurrentTargetIndex((columnIndex == 0 ? e.Row[0, DataRowVersion.Current] : e.Row[0]).ToString());

                // If no target row has the key, the edit is dropped.
                if (targetIndex != -1 && targetIndex < targetTable.Rows.Count)
                {
                    targetTable.Rows[targetIndex][columnIndex] = e.ProposedValue;
                }
            }
        }

        /// <summary>
        /// Scans all target rows, whatever the view filter shows. It returns the first row whose
        /// column 0 text equals the label, or -1 if none does.
        /// </summary>
        private int FindCurrentTargetIndex(string sourceLabel)
        {
            for (int rowIndex = 0; rowIndex < targetTable.Rows.Count; rowIndex++)
            {
                if (targetTable.Rows[rowIndex][0].ToString() == sourceLabel)
                {
                    return rowIndex;
                }
            }

            return -1;
        }

        protected override void DataTable_RowDeleting(object sender, DataRowChangeEventArgs e)
        {
            // This runs before the row is marked deleted, so its key can still be read. A -1 here
            // (no target table or no matching key) makes the delete handler skip the removal.
            deletingTargetIndex = targetTable != null ? FindCurrentTargetIndex(e.Row[0].ToString()) : -1;
        }

        protected override void DataTable_RowChanged(object sender, DataRowChangeEventArgs e)
        {
            if (DataRowAction.Delete == e.Action)
            {
                // store the existing row filter on the view object
                string viewFilter = targetTable.DefaultView.RowFilter;

                // remove the existing row filter
                targetTable.DefaultView.RowFilter = "";

                if (deletingTargetIndex != -1)
                {
                    // The index comes from the key lookup, so the removed target row can sit at a
                    // different position from the source row.
                    targetTable.Rows.RemoveAt(deletingTargetIndex);
                }

                // reset the old row filter
                targetTable.DefaultView.RowFilter = viewFilter;
            }
            if (DataRowAction.Add == e.Action)
            {
                if (targetTable != null)
                {
                    // store the existing row filter on the view object
                    string viewFilter = targetTable.DefaultView.RowFilter;

                    // remove the existing row filter
                    targetTable.DefaultView.RowFilter = "";

                    DataRow newRow = targetTable.NewRow();
                    TransferRowData(e.Row, newRow);
                    // The values are passed as an array in source column order and match target
                    // columns by position. Rows.Add throws if the array has more values than the
                    // target has columns.
                    targetTable.Rows.Add(GetRowObjects(e.Row));

                    // reset the old row filter
                    targetTable.DefaultView.RowFilter = viewFilter;
                }
            }
        }

        protected override void TransferRowData(DataRow sourceRow, DataRow targetRow)
        {
            if (sourceRow.Table.Columns.Count != targetRow.Table.Columns.Count)
            {
                return;
            }

            for (int i = 0; i < sourceRow.Table.Columns.Count; i++)
            {
                targetRow[i] = sourceRow[i];
            }
        }

        protected static object[] GetRowObjects(DataRow sourceRow)
        {
            // The array is sized to the source's column count and filled by ordinal.
            object[] rowObjects = new object[sourceRow.Table.Columns.Count];

            for (int i = 0; i < sourceRow.Table.Columns.Count; i++)
            {
                rowObjects[i] = sourceRow[i];
            }

            return rowObjects;
        }

        ~ReorderableTableSubscriber()
        {
            Dispose(false);
        }
    }
}
