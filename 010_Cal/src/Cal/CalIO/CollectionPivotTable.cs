/*
 * Turns a measurement collection into a DataTable with one row per user-visible property and one
 * column per distinct value of a chosen pivot property, formatted to a configurable number of
 * decimals. Setting Measurements moves the event subscriptions from the old collection to the new
 * one, picks the property list from the new collection's concrete type and rebuilds the table. A
 * collection change rebuilds the table again, while a property change inside one measurement only
 * rewrites the matching cell under a lock. PivotATable drives BuildPivotTable, which lays out the
 * empty grid, and then fills the cells through the UpdateTable overloads.
 */
namespace Cal.CalIO {
    using CalAppPlatform;
    using CalBinding;
    using System;
    using System.Data;
    using System.Linq;
    using System.Reflection;

    public class CollectionPivotTable : SimpleDependencyObject, IDisposable, System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// Registered with MeasurementsChanged as its callback, so setting the value, directly or
        /// through a binding, rewires events and rebuilds the table.
        /// </summary>
        public static readonly SimpleDependencyProperty MeasurementsProperty = SimpleDependencyProperty.Register(nameof(Measurements), typeof(IMeasureCollection), typeof(CollectionPivotTable),
                                                                                                                              new PropertyChangedCallback(MeasurementsChanged), null, null);
        /// <summary>
        /// Property names that never get a row in the table, in addition to the pivot property
        /// itself.
        /// </summary>
        private static string[] NonUserProps = new string[] { "Index", "PatternIndex", "ColorspaceIndex", "SpectralData", "IsBlack", "IsWhite", "IsGray", "IsSet", "N",
            "Higher_L_Color", "Higher_C_Color", "Higher_H_Color", "Lower_L_Color", "Lower_C_Color", "Lower_H_Color", "PC_Red", "PC_Green", "PC_Blue", "PC_Color" };

        /// <summary>
        /// Properties read from each measurement, for both row names and cell values;
        /// MeasurementsChanged picks them from the collection type. A collection of any other
        /// IMeasureCollection type leaves the previous array in place.
        /// </summary>
        private PropertyInfo[] MeasurementTypeProps;
        /// <summary>
        /// Name of the property whose per-measurement values become column headers; when no
        /// property has this name, PivotATable falls back to the first property.
        /// </summary>
        private readonly string PivotColumnName;
        private uint _Decimals = 4;
        /// <summary>
        /// Kept in step with _Decimals by SetFormatString; this default matches the default of 4
        /// decimals.
        /// </summary>
        private string formatString = "0.0000";
        private DataTable _PivotTable;
        /// <summary>
        /// Serializes single-cell updates from MeasurementPropertyChanged; full rebuilds don't take
        /// this lock.
        /// </summary>
        private readonly object UpdateLocker = new object();

        public CollectionPivotTable(string pivotColumnName) {
            this.PivotColumnName = pivotColumnName;
        }

        /// <summary>
        /// Unhooks the old collection first so it no longer writes into this table. The property
        /// array must be set before SetDataTable, which returns early while it is null.
        /// </summary>
        public static void MeasurementsChanged(SimpleDependencyObject obj, DependencyPropertyChangedEventArgs e) {
            if (obj is CollectionPivotTable myObj) {
                if (e.OldValue is IMeasureCollection) {
                    myObj.UnwireMeasurements(e.OldValue as IMeasureCollection);
                }

                // A null new value only unhooks, and the last table stays in place.
                if (e.NewValue is IMeasureCollection) {
                    if (e.NewValue is UniformityCollection) {
                        myObj.MeasurementTypeProps = (e.NewValue as UniformityCollection).ColorspaceProperties;
                    }
                    else if (e.NewValue is MeasureCollection) {
                        myObj.MeasurementTypeProps = (e.NewValue as MeasureCollection).ColorspaceProperties;
                    }
                    else if (e.NewValue is CompositeDataPoints) {
                        myObj.MeasurementTypeProps = (e.NewValue as CompositeDataPoints).GetCompositeDataProperties();
                    }
                    else if (e.NewValue is ColorSpace.GamutRingVolumes) {
                        myObj.MeasurementTypeProps = (e.NewValue as ColorSpace.GamutRingVolumes).GetGamutRingVolumesDataProperties();
                    }

                    myObj.WireInMeasurements(e.NewValue as IMeasureCollection);
                    myObj.SetDataTable();
                }
            }
        }

        public IMeasureCollection Measurements {
            get {
                return (IMeasureCollection)GetValue(MeasurementsProperty);
            }
            set {
                SetValue(MeasurementsProperty, value);
            }
        }

        private void UnwireMeasurements(IMeasureCollection oldMeasurements) {
            if (oldMeasurements != null) {
                oldMeasurements.MeasurementPropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(Measurements_MeasurementChanged);
                oldMeasurements.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(myMeasurements_CollectionChanged);
            }
        }

        private void WireInMeasurements(IMeasureCollection newMeasurements) {
            if (newMeasurements != null) {
                newMeasurements.MeasurementPropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Measurements_MeasurementChanged);
                newMeasurements.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(myMeasurements_CollectionChanged);
            }
        }

        /// <summary>
        /// Replaced as a whole on every rebuild; cell edits made by UpdatePivotTable change the
        /// current table without raising this notification.
        /// </summary>
        public DataTable PivotTable {
            get {
                return this._PivotTable;
            }
            private set {
                // Each rebuild creates a new DataTable, so every rebuild raises the notification.
                if (!ReferenceEquals(this._PivotTable, value)) {
                    this._PivotTable = value;
                    base.OnPropertyChanged(nameof(PivotTable));
                }
            }
        }

        /// <summary>
        /// A new value rebuilds the whole table with the new format.
        /// </summary>
        public uint Decimals {
            get {
                return this._Decimals;
            }
            set {
                if (this._Decimals != value) {
                    this._Decimals = value;
                    SetFormatString();
                    base.OnPropertyChanged(nameof(Decimals));
                }
            }
        }

        /// <summary>
        /// Builds a custom numeric format with one "0" per decimal: 3 gives "0.000", so 1.23456
        /// shows as "1.235"; 0 gives "0", which rounds to whole numbers. It then rebuilds the table
        /// so the existing cells take the new format.
        /// </summary>
        private void SetFormatString() {
            if (this.Decimals == 0) {
                this.formatString = "0";
            }
            else {
                var format = "0.";

                for (var i = 0; i < this.Decimals; i++) {
                    format += "0";
                }

                this.formatString = format;
            }

            SetDataTable();
        }

        /// <summary>
        /// Full rebuild entry point; it does nothing until both a collection and its property list
        /// are known.
        /// </summary>
        public void SetDataTable() {
            if (Measurements == null || MeasurementTypeProps == null) {
                return;
            }

            PivotTable = PivotATable(Measurements, MeasurementTypeProps, formatString, PivotColumnName);
        }

        /// <summary>
        /// The sender is the measurement whose property changed, and its pivot value selects the
        /// column to update.
        /// </summary>
        private void Measurements_MeasurementChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            UpdatePivotTable(sender, e.PropertyName);
        }

        /// <summary>
        /// Any add, remove or reset rebuilds the whole table, because the columns depend on the
        /// current set of pivot values.
        /// </summary>
        private void myMeasurements_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            PivotTable = PivotATable(Measurements, MeasurementTypeProps, formatString, PivotColumnName);
        }

        /// <summary>
        /// Builds the empty layout, then fills it row by row: each row's property is looked up by
        /// the name in column 0, and each measurement's cell goes into the column named by the text
        /// of its pivot value.
        /// </summary>
        protected static DataTable PivotATable(IMeasureCollection sourceCollection, PropertyInfo[] dataTypeProps, string formatString, string pivotColumnName) {
            int propID = -1;
            for (int j = 0; j < dataTypeProps.Length; j++) {
                if (dataTypeProps[j].Name == pivotColumnName) {
                    propID = j;
                    break;
                }
            }

            // An unknown pivot name makes the first property the pivot.
            if (propID == -1)
            {
                propID = 0;
            }

            var returnTable = BuildPivotTable(sourceCollection, dataTypeProps, propID);
            for (int atPropOrderedID = 0; atPropOrderedID < returnTable.Rows.Count; atPropOrderedID++) {
                // Column 0 holds the property name written by BuildPivotTable, so this maps the
                // row back to its PropertyInfo.
                PropertyInfo currentProp = dataTypeProps.FirstOrDefault(prop => prop.Name == returnTable.Rows[atPropOrderedID][0].ToString());
                if (currentProp != null) {
                    // Columns 0 and 1 hold the key and the label; each measurement's column is
                    // found by its pivot value. Repeated pivot values share a single column.
                    for (int measureID = 0; measureID < sourceCollection.Count; measureID++)
                    {
                        var measurement = sourceCollection[measureID];
                        var pivotValue = dataTypeProps[propID].GetValue(measurement, null);
                        var atMeasureID = returnTable.Columns.IndexOf(pivotValue != null ? pivotValue.ToString() : "");
                        // A negative index means no column has that name. An index of 0 or 1 comes
                        // up only when a measurement's pivot text equals "Key" or the pivot
                        // property's own name; such measurements get no cells rather than
                        // overwriting the fixed columns.
                        if (atMeasureID < 2) {
                            continue;
                        }

                        var currentValue = currentProp.GetValue(measurement, null);
                        // When several measurements share a column, the last one in collection
                        // order sets the cell.
                        UpdateTable(returnTable.Rows[atPropOrderedID], atMeasureID, currentValue, formatString);
                    }
                }
            }

            return returnTable;
        }

        /// <summary>
        /// Formats anything whose text parses as a double, so numeric values and numeric strings
        /// both go through formatString; for example 0.123456 with "0.0000" becomes "0.1235". Any
        /// other value is stored as the object itself.
        /// </summary>
        private static void UpdateTable(DataRow returnTable, int columnID, object value, string formatString) {
            if (double.TryParse(value.ToString(), out var doubleVal)) {
                returnTable[columnID] = doubleVal.ToString(formatString);
            }
            else {
                returnTable[columnID] = value;
            }
        }

        /// <summary>
        /// Used for live single-cell updates. Only values of numeric types are formatted here, and
        /// a numeric string is stored as its plain text. The cell is written only when the new text
        /// differs from the current one.
        /// </summary>
        private static void UpdateTable(DataRow returnTable, string columnName, object value, string formatString) {
            string current = (string)returnTable[columnName];
            string newValue;
            if (value.GetType().IsNumericType()) {
                // A conversion to double, which accepts any boxed numeric type.
                newValue = Convert.ToDouble(value).ToString(formatString);
            }
            else {
                newValue = value.ToString();
            }

            if (newValue != current) {
                returnTable[columnName] = newValue;
            }
        }

        /// <summary>
        /// Lays out the table without data. It has a string "Key" column, a second column named
        /// after the pivot property, then one column per distinct pivot text in collection order,
        /// with null giving "". Each property that is neither the pivot nor in NonUserProps gets a
        /// row with its name in both fixed columns.
        /// </summary>
        protected static DataTable BuildPivotTable(IMeasureCollection sourceTable, PropertyInfo[] properties, int pivotColumnID) {
            var pivotTable = new DataTable();
            // Makes value comparisons case-sensitive, including the Key lookup done by Rows.Find
            // in UpdatePivotTable.
            pivotTable.CaseSensitive = true;
            var ignoreColor = false;
            var colorColumnName = " ";

            // ignoreColor is false here, so the second column takes the pivot property's name.
            var permanentCol = ignoreColor != true ? 1 : 0;
            DataColumn MeasureType = new DataColumn("Key", typeof(string));
            pivotTable.Columns.Add(MeasureType);

            if (permanentCol != 0) {
                MeasureType = new DataColumn(properties[pivotColumnID].Name, typeof(object));
            }
            else {
                MeasureType = new DataColumn(colorColumnName, typeof(object));
            }

            pivotTable.Columns.Add(MeasureType);

            for (int i = 0; i < sourceTable.Count; i++) {
                var measurement = sourceTable[i];
                var value = properties[pivotColumnID].GetValue(measurement, null);
                var columnName = value != null ? value.ToString() : "";
                MeasureType = new DataColumn(columnName, typeof(object));
                // Skips repeated pivot values, and also any value whose text matches a column
                // already present, including the two fixed columns.
                if (!pivotTable.Columns.Contains(MeasureType.ColumnName)) {
                    pivotTable.Columns.Add(MeasureType);
                }
            }

            for (int i = 0; i < properties.Length; i++) {
                // For example, properties Name, L, a and b with Name as the pivot produce rows L,
                // a and b, in that order.
                if (i != pivotColumnID && !NonUserProps.Contains(properties[i].Name)) {
                    var tempRow = pivotTable.NewRow();
                    tempRow[0] = properties[i].Name;
                    tempRow[1] = properties[i].Name;
                    pivotTable.Rows.Add(tempRow);
                }
            }

            return pivotTable;
        }

        /// <summary>
        /// Updates one cell without a rebuild. The measurement's pivot value gives the column and
        /// the changed property's name gives the row. Any exception is logged and not passed back
        /// to the code that raised the event.
        /// </summary>
        protected void UpdatePivotTable(object value, string propertyName) {
            lock (UpdateLocker) {
                try {
                    var pivotColumnProps = MeasurementTypeProps.FirstOrDefault(PropertyInfo => PropertyInfo.Name == PivotColumnName);
                    var changedProp = MeasurementTypeProps.FirstOrDefault(PropertyInfo => PropertyInfo.Name == propertyName);

                    if (pivotColumnProps != null && changedProp != null) {
                        var newColumnKey = pivotColumnProps.GetValue(value, null);
                        if (newColumnKey != null) {
                            string newColumnName = newColumnKey.ToString();
                            // A change to the pivot property itself finds no row, because
                            // BuildPivotTable gives that property none. Only a rebuild moves a
                            // measurement to a new column.
                            if (PivotTable.Columns.Contains(newColumnName)) {
                                //save old key
                                var oldKey = PivotTable.PrimaryKey;
                                //use the Key column as unique key in PivotTable 
                                PivotTable.PrimaryKey = new DataColumn[] { PivotTable.Columns["Key"] };
                                // Rows.Find needs a primary key, so Key serves as the key just for
                                // this lookup and the previous key is restored afterwards. A
                                // property without a row, such as one in NonUserProps, finds no
                                // row and fails the range check below.
                                var RowToChangeIndex = PivotTable.Rows.IndexOf(PivotTable.Rows.Find(propertyName));
                                if (RowToChangeIndex >= 0 && RowToChangeIndex < PivotTable.Rows.Count) {
                                    UpdateTable(PivotTable.Rows[RowToChangeIndex], newColumnName, changedProp.GetValue(value, null), formatString);
                                }

                                PivotTable.PrimaryKey = oldKey;
                            }
                        }
                    }
                }
                catch (Exception e) {
                    AppLogger.WriteExceptionMessage(e);
                }
            }
        }

        /// <summary>
        /// Unhooks from the collection before clearing the binding and the value. Setting
        /// Measurements to null then runs MeasurementsChanged with the old collection as OldValue.
        /// </summary>
        protected override void DisposeManaged() {
            this.UnwireMeasurements(this.Measurements);
            this.ClearBinding(MeasurementsProperty);
            this.Measurements = null;
            this._PivotTable = null;

            base.DisposeManaged();
        }
    }
}
