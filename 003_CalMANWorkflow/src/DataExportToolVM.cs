/*
 * View model that exports calibration data to a file. The constructor lists every export format
 * and offers check boxes only for licensed and enabled run types from a fixed list. It then
 * restores the last saved export settings. DataSave builds export options from the current
 * settings and the data grid's chosen rows, asks the user for a path and collects the data sets of
 * the checked run types. It then writes the formatter's bytes and, on success, stores the settings
 * back in the app preferences. XML_DataExportSettings is the serialized form of those settings,
 * with enums kept as string attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cal.CalDB;
using Cal.CalIO;
using CalBinding;
using System.Reflection;
using CalAppPlatform;
using System.Xml.Serialization;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    public class DataExportToolVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Used for license checks in the constructor and for reading and writing the saved export
        /// preferences.
        /// </summary>
        private CalAppContext Context;

        private DataExportFormat _CurrentExportFormat;
        private DataOrientations _ExportOrientation;
        private CSV_DelimeterOptions _Delimeter;
        private string _CustomDelimeter;
        private bool _IncludeSpectralData;
        private bool _ShowDataHeaders;
        private bool _ShowRunTypeHeaders;

        /// <summary>
        /// Gives the data grid a run-type provider fixed to Set_Uniform, whichever run types the
        /// user ticks for export.
        /// </summary>
        private class BasicRunTypeProvider : IRunTypeProvider
        {
            public BasicRunTypeProvider(CalAppContext context)
            {
                RunTypeProp = new RunTypeProperty(new RunType[] { RunType.Set_Uniform}, context);
            }

            public RunTypeProperty RunTypeProp
            {
                get;
                private set;
            }
        }

        #region Properties

        public DataExportFormat[] AvailableFormats { get; private set; }
        public RunTypeCheckBox[] AvailableRunTypes { get; private set; }
        public DataGridProperty DataGridProp { get; private set; }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        public DataExportToolVM(CalAppContext context, DataHistory history)
        {
            Context = context;
            ChildWindowBaseVM basicContext = new ChildWindowBaseVM(context, history);

            // The grid's unfiltered rows and its pivot column later decide which columns
            // GetExportProperties exports.
            DataGridProp = new DataGridProperty(new BasicRunTypeProvider(context), basicContext, null, "RGB_Triplet");

            // Enum.GetValues lists every format, sorted by numeric value.
            AvailableFormats = (DataExportFormat[])Enum.GetValues(typeof(DataExportFormat));


            // Order here sets the order of the check boxes, and so the order of data sets in the
            // export.
            RunType[] types = new RunType[]
            {
                RunType.CAL1D,
                RunType.CAL2D,
                RunType.CAL3D,
                RunType.Gamma_Track_Verification,
                RunType.Grayscale_Verification,
                RunType.ECIDS_Check,
                RunType.Set_Uniform,
                RunType.CalCSMS            
            };

            List<RunTypeCheckBox> availableTypes = new List<RunTypeCheckBox>();
            foreach(var type in types)
            {
                // A run type missing from the license table, or present but disabled, gets no
                // check box.
                if (context.LicensedFeatures.CurrentPermissions.RunTypes.LicensedRunTypes.ContainsKey(type) &&
                    context.LicensedFeatures.CurrentPermissions.RunTypes.LicensedRunTypes[type].Enabled)
                {
                    availableTypes.Add(new RunTypeCheckBox() { RunType = type, Name = Localizer.LOC(type.ToString()) });
                }
            }
            AvailableRunTypes = availableTypes.ToArray();


            // Must run after AvailableRunTypes is built, because restoring sets IsChecked on those
            // boxes.
            RestoreSettings(Context.CurrentAppSettings.UI_Preferences.DataExport);
            

        }

        #region Properties
        #region Format
        public DataExportFormat CurrentExportFormat
        {
            get
            {
                return _CurrentExportFormat;
            }
            set
            {
                // Every setter here raises PropertyChanged only when the value actually changes.
                if (value != _CurrentExportFormat)
                {
                    _CurrentExportFormat = value;
                    OnPropertyChanged("CurrentExportFormat");
                }
            }
        }

        public DataOrientations ExportOrientation
        {
            get
            {
                return _ExportOrientation;
            }
            set
            {
                if (value != _ExportOrientation)
                {
                    _ExportOrientation = value;
                    OnPropertyChanged("ExportOrientation");
                }
            }
        }

        public CSV_DelimeterOptions Delimeter
        {
            get { return _Delimeter; }
            set
            {
                if (_Delimeter != value)
                {
                    _Delimeter = value;
                    OnPropertyChanged("Delimeter");
                }
            }
        }

        /// <summary>
        /// Read only when Delimeter is Other.
        /// </summary>
        public string CustomDelimeter
        {
            get { return _CustomDelimeter; }
            set
            {
                if (value != _CustomDelimeter)
                {
                    _CustomDelimeter = value;
                    OnPropertyChanged("CustomDelimeter");
                }
            }
        }

        public bool IncludeSpectralData
        {
            get { return _IncludeSpectralData; }
            set
            {
                if (value != _IncludeSpectralData)
                {
                    _IncludeSpectralData = value;
                    OnPropertyChanged("IncludeSpectralData");
                }
            }
        }

        public bool ShowDataHeaders
        {
            get { return _ShowDataHeaders; }
            set
            {
                if (value != _ShowDataHeaders)
                {
                    _ShowDataHeaders = value;
                    OnPropertyChanged("ShowDataHeaders");
                }
            }
        }

        public bool ShowRunTypeHeaders
        {
            get { return _ShowRunTypeHeaders; }
            set
            {
                if (value != _ShowRunTypeHeaders)
                {
                    _ShowRunTypeHeaders = value;
                    OnPropertyChanged("ShowRunTypeHeaders");
                }
            }
        }
        #endregion
        #endregion

       

        private void RestoreSettings(XML_DataExportSettings settings)
        {
            // Null settings leave every field at its default and every run-type box unchecked.
            if (settings != null)
            {
                CurrentExportFormat = settings.CurrentExportFormat;
                ExportOrientation = settings.ExportOrientation;
                Delimeter = settings.Delimeter;
                CustomDelimeter = settings.CustomDelimeter;
                IncludeSpectralData = settings.IncludeSpectralData;
                ShowDataHeaders = settings.ShowDataHeaders;
                ShowRunTypeHeaders = settings.ShowRunTypeHeaders;
                // Only boxes currently offered are visited, so a saved run type that is no longer
                // licensed is simply dropped.
                if(settings.SelectedDataTypes != null)
                {
                    foreach(var type in AvailableRunTypes)
                    {
                            var run = type.RunType;
                            if (settings.SelectedDataTypes.Contains(run))
                            {
                                type.IsChecked = true;
                            }
                            else
                            {
                                type.IsChecked = false;
                            }                        
                    }
                }
                if(settings.SelectedData != null)
                {
                    // Gives the grid back the row and column state that GetSaveSettings stored.
                    DataGridProp.RestoreData(settings.SelectedData);
                }
            }
        }

        /// <summary>
        /// Returns one data set per checked box, in AvailableRunTypes order, skipping run types for
        /// which GetDataSets returns null. The array is empty when the history's calContext is not
        /// a CalContext or when nothing is checked.
        /// </summary>
        public CalDataSet[] GetSelectedDataSets(DataHistory exportHistory)
        {
            
            List<CalDataSet> datasets = new List<CalDataSet>();
            CalContext calContext = exportHistory.calContext as CalContext;
            if(calContext != null)
            {
                foreach (RunTypeCheckBox check in this.AvailableRunTypes)
                {
                    if (check.IsChecked)
                    {
                        var set = CalData.GetDataSets(calContext.Data, check.RunType);
                        if (set != null)
                        {
                            datasets.Add(set);
                        }
                    }
                }
            }
                
                 
            
            return datasets.ToArray();
        }


        public bool DataSave(DataHistory exportHistory)
        {

            // The formatter depends on the current options; its Format and Extension also fill the
            // dialog's filter and default file name.
            ICalDataExportFormat formatter = DataFormatterFactory.GetExportFormatter(GetExportOptions());
            // A history titled Pass1 in a workflow titled Panel, exported with extension csv, is
            // offered as <yyyy_MM_dd>-Panel-Pass1.csv.
            string saveName = DateTime.Now.ToString("yyyy_MM_dd") + "-" + GetNameFromHistory(exportHistory);

            string filePath;
            System.Windows.Forms.SaveFileDialog saveDialog = new SaveFileDialog();
            // Starts in the user's personal documents folder.
            saveDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            saveDialog.Filter = $"{Localizer.LOC("EXPORT_"+formatter.Format)} (*.{formatter.Extension})|*.{formatter.Extension}";
            saveDialog.DefaultExt = saveDialog.DefaultExt = formatter.Extension;
            filePath = saveName + "." + saveDialog.DefaultExt;
            saveDialog.FileName = filePath;
            var res = saveDialog.ShowDialog();
            // Cancelling writes nothing, leaves the saved settings unchanged and returns false.
            if (res == System.Windows.Forms.DialogResult.OK)
            {
                return WriteFiles(saveDialog.FileName, formatter.GetSaveData(GetSelectedDataSets(exportHistory), null));
            }

            return false;
        }
        /// <summary>
        /// For CSV, the base options are wrapped to add the field separator and the run-type header
        /// flag. Every other format gets the base options alone, so Delimeter, CustomDelimeter and
        /// ShowRunTypeHeaders only affect CSV.
        /// </summary>
        private ICalDataExportOptions GetExportOptions()
        {
            ICalDataExportOptions export;
            BaseCalDataExportOptions baseOptions = new BaseCalDataExportOptions(this.CurrentExportFormat);
            baseOptions.Properties = this.GetExportProperties();
            baseOptions.DataOrientation = this.ExportOrientation;
            baseOptions.ShowDataHeaders = this.ShowDataHeaders;
            baseOptions.IncludeSpectralData = this.IncludeSpectralData;

            if (CurrentExportFormat == DataExportFormat.CSV)
            {
                export = new CSV_ExportOptions(baseOptions) { FeildSeperator = this.GetDelimeter() ,  ShowRunTypeHeaders = this.ShowRunTypeHeaders };
            }
            else
            {
                export = baseOptions;
            }

            return export;
        }

        /// <summary>
        /// Tab gives "\t". Other returns CustomDelimeter exactly as entered, which is "" unless the
        /// user or restored settings set it. Any unlisted value falls back to a comma.
        /// </summary>
        private string GetDelimeter()
        {
            switch (Delimeter)
            {
                case CSV_DelimeterOptions.Comma:
                    return ",";
                case CSV_DelimeterOptions.SemiColon:
                    return ";";
                case CSV_DelimeterOptions.Tab:
                    return "\t";
                case CSV_DelimeterOptions.Other:
                    return CustomDelimeter;
                default:
                    return ",";
            }
        }

        /// <summary>
        /// Builds the export columns. The pivot column comes first, if its name matches a
        /// MeasureDataPoint colorspace property. Then come the unfiltered grid rows in RowIndex
        /// order, each matched by name to a UniformityDataPoint colorspace property. Names that
        /// match nothing are dropped. Example: rows Y (index 2, unfiltered) and x (index 1,
        /// filtered) give only Y after the pivot.
        /// </summary>
        PropertyInfo[] GetExportProperties()
        {
            var rows = this.DataGridProp.CurrentRowsAndPositions.Where(row => row.Filtered == false).OrderBy(row => row.RowIndex);


            List<PropertyInfo> exportCols = new List<PropertyInfo>();
            

            var pivotCol = MeasureDataPoint.ColorspaceProperties
                .FirstOrDefault(prop => prop.Name == DataGridProp.PivotColumnName);
            if (pivotCol != null)
            {
                exportCols.Add(pivotCol);
            }

            foreach (var row in rows)
            {
                var prop = UniformityDataPoint.ColorspaceProperties.FirstOrDefault(p => p.Name == row.RowName);
                if(prop != null)
                {
                    exportCols.Add(prop);
                }
            }
            

            return exportCols.ToArray();

        }

        /// <summary>
        /// Saving/Exporting
        /// </summary>
        /// <returns>returns history name</returns>
        string GetNameFromHistory(DataHistory exportHistory)
        {
            // An exception while reading the titles is swallowed, and whatever was built so far is
            // returned. That is "" if the history title fails, or just the history title if the
            // workflow title fails.
            string filePath = "";
            try
            {
                filePath = exportHistory.TitleProp.Title;
                if (exportHistory.ParentWorkflow != null)
                {
                    filePath = exportHistory.ParentWorkflow.TitleProp.Title + "-" + filePath;
                }
            }
            catch
            {

            }

            return filePath;
        }


        /// <summary>
        /// The preferences are updated only after the file is written. Any exception, including one
        /// from storing the settings after a successful write, shows the error message with the
        /// path and returns false.
        /// </summary>
        bool WriteFiles(string filePath, byte[] data)
        {
            try
            {
                                                
                File.WriteAllBytes(filePath, data);
                
                Context.CurrentAppSettings.UI_Preferences.DataExport = this.GetSaveSettings();
                
                
                return true;
            }
            catch
            {
                UI_IUserInteraction.ShowUserMessage(string.Format(Localizer.LOC("EXPORT_SAVE_ERROR"), filePath), Localizer.LOC("ERROR"), MessageBoxIcon.Asterisk);
                return false;
            }
        }

        /// <summary>
        /// Mirrors RestoreSettings. The checked run types are kept in AvailableRunTypes order, and
        /// the grid writes its own state into a ChildWindowSaved.
        /// </summary>
        XML_DataExportSettings GetSaveSettings()
        {
            XML_DataExportSettings save = new XML_DataExportSettings();
            save.CurrentExportFormat = this.CurrentExportFormat;
            save.ExportOrientation = this.ExportOrientation;
            save.Delimeter = this.Delimeter;
            save.CustomDelimeter = this.CustomDelimeter;
            save.IncludeSpectralData = this.IncludeSpectralData;
            save.ShowDataHeaders = this.ShowDataHeaders;
            save.ShowRunTypeHeaders = this.ShowRunTypeHeaders;
            save.SelectedDataTypes = this.AvailableRunTypes.Where(box => box.IsChecked).Select(box => box.RunType).ToArray();
            ChildWindowSaved saved = new ChildWindowSaved();
            DataGridProp.SaveData(saved);
            save.SelectedData = saved;
            return save;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

 
   

    /// <summary>
    /// Serializable export settings. Each enum lives in an [XmlIgnore] field with a string
    /// attribute twin, so the XML holds enum names. Text that does not parse leaves the field at
    /// its current value. Field initialisers supply the defaults for attributes missing from the
    /// file.
    /// </summary>
    public class XML_DataExportSettings
    {
        [XmlElement]
        public ChildWindowSaved SelectedData;
        [XmlIgnore]
        public DataExportFormat CurrentExportFormat;
        [XmlAttribute("CurrentExportFormat")]
        public string CurrentExportFormat_XML
        {
            get
            {
                return CurrentExportFormat.ToString();
            }
            set
            {
                DataExportFormat format;
                // Rejected text keeps the previous value, which for a new object is the field
                // default.
                if (AppUtility.EnumTryParse<DataExportFormat>(value, out format))
                {
                    this.CurrentExportFormat = format;
                }
            }
        }

        [XmlIgnore]
        public DataOrientations ExportOrientation = DataOrientations.Columns;
        [XmlAttribute("ExportOrientation")]
        public string ExportOrientation_XML
        {
            get
            {
                return ExportOrientation.ToString();
            }
            set
            {
                DataOrientations format;
                if (AppUtility.EnumTryParse<DataOrientations>(value, out format))
                {
                    this.ExportOrientation = format;
                }
            }
        }


        [XmlIgnore]
        public CSV_DelimeterOptions Delimeter;
        [XmlAttribute("Delimeter")]
        public string Delimeter_XML
        {
            get
            {
                return Delimeter.ToString();
            }
            set
            {
                CSV_DelimeterOptions format;
                if (AppUtility.EnumTryParse<CSV_DelimeterOptions>(value, out format))
                {
                    this.Delimeter = format;
                }
            }
        }
        [XmlAttribute]
        public string CustomDelimeter = "";
        [XmlIgnore]
        public RunType[] SelectedDataTypes = new RunType[] { RunType.CAL1D, RunType.CAL2D };
        [XmlAttribute("SelectedDataTypes")]
        public string SelectedDataTypes_XML
        {
            get
            {
                // Example: { CAL1D, CAL2D } is written as "CAL1D,CAL2D".
                return string.Join(",", this.SelectedDataTypes.Select(runType => runType.ToString()).ToArray());
                
            }
            set
            {
                if (value != null)
                {
                    // Split always returns at least one element, so the Length check never skips.
                    // Entries that EnumTryParse rejects are dropped, so "CAL1D,Bogus" keeps only
                    // the entries it accepts.
                    string[] types = value.Split(',');
                    if (types.Length > 0)
                    {
                        List<RunType> outvalues = new List<RunType>();
                        foreach (string val in types)
                        {
                            RunType type;
                            if (AppUtility.EnumTryParse<RunType>(val, out type))
                            {
                                outvalues.Add(type);
                            }
                        }

                        this.SelectedDataTypes = outvalues.ToArray();

                    }
                }
            }
        }



        [XmlAttribute]
        public bool IncludeSpectralData = true;
        [XmlAttribute]
        public bool ShowDataHeaders = true;
        [XmlAttribute]
        public bool ShowRunTypeHeaders = true;

        /// <summary>
        /// XmlSerializer requires a public parameterless constructor.
        /// </summary>
        public XML_DataExportSettings()
        {

        }
    }
}
