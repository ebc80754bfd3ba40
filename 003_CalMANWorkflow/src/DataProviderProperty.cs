/*
 * Lets a property panel pick a data provider type and a field within it, builds a data source
 * bound into the surrounding context for that choice, and saves and restores the choice. Changing
 * SelectedProviderType runs CreateProvider, which replaces MyDataSource through its setter; the
 * setter hooks the new source's change events, carries the precision across and disposes the old
 * source. Those change events drive ResetCurrentPropName, which keeps the selected field valid
 * when not in a report. SaveData writes provider, field, format string and precision nodes, and
 * RestoreData reads them back, setting the provider first so the field lookup and the old-name
 * tables run against the new source's field list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Linq;
using CalAppPlatform;
using CalBinding;

using Keys = System.Windows.Forms.Keys;
using Binding = CalBinding.Binding;
using System.ComponentModel;

namespace CalMAN_Workflow
{
    /// <summary>
    /// View model for one data-field property. It owns the MyDataSource it creates and disposes it
    /// when the source is replaced or when this object is disposed.
    /// </summary>
    public class DataProviderProperty : PropertiesControlVM, IDisposable
    {
        // Key properties for node elements
        private const string SUBTYPE_KEY = "SubType";
        private const string FIELD_KEY = "Field";
        /// <summary>
        /// Saved node holding the provider type as its enum name. RestoreData prefers it over
        /// SubType.
        /// </summary>
        private const string PROVIDER_KEY = "DataProvider";
        private const string FORMATSTRING_KEY = "FormatString";
        /// <summary>
        /// The stored key text is the same as the constant's name. Its value is written as the
        /// source's Precision and parsed back as an int.
        /// </summary>
        private const string DATAFIELD_PRECISION_KEY = "DATAFIELD_PRECISION_KEY";

        /// <summary>
        /// The context the bindings in CreateProvider use as their Source. It also answers
        /// IsInReport and gives access to TheAppContext. It is cleared on dispose.
        /// </summary>
        private IDataProviderPropSource _DataProviderSource;
        private BaseCalDataSource _MyDataSource;
        /// <summary>
        /// Fixed list of choices offered to the user. Its first entry, GS, is the provider the
        /// constructor selects. Every entry has its own case in CreateProvider.
        /// </summary>
        public DataProviderTypes[] SupportedDataProviders { get; private set; }
        /// <summary>
        /// Backing field of SelectedProviderType. Writing it directly skips the change notification
        /// and the call to CreateProvider.
        /// </summary>
        public DataProviderTypes _SelectedProviderType;
        private string _DataFieldFormatString;

        public DataProviderProperty(IDataProviderPropSource childContext)
        {
            SupportedDataProviders = new [] {
			                        	DataProviderTypes.GS,
			                        	DataProviderTypes.GAMUT,
			                        	DataProviderTypes.GamutLuminanceRamps,
			                        	DataProviderTypes.GamutSaturationRamps,
			                        	DataProviderTypes.Cube,
			                        	DataProviderTypes.ColorChecker,
			                        	DataProviderTypes.Uniformity,
			                        	DataProviderTypes.History,
                                        DataProviderTypes.HARDWARE_CONNECTIONS,
                                        DataProviderTypes.METER,
                                        DataProviderTypes.SOURCE,
                                        DataProviderTypes.DISPLAY,
                                        DataProviderTypes.OPTION,
                                        DataProviderTypes.APP_PREFRENCES,
                                        DataProviderTypes.COMPANY,
                                        DataProviderTypes.CALIBRATOR,
                                        DataProviderTypes.CUSTOMER,
                                        DataProviderTypes.CLIENT_LOCATION,
                                        DataProviderTypes.WORKSTATION,
                                        DataProviderTypes.RECORD_DISPLAY,
                                        DataProviderTypes.CalibrationRecord,
                                        DataProviderTypes.LICENSING,
                                        DataProviderTypes.DATETIME,
                                        DataProviderTypes.USER
                                    };
            _DataProviderSource = childContext;
            // The setter builds a provider only when the value actually changes. So the explicit
            // CreateProvider call that follows guarantees MyDataSource exists before the next line
            // reads it. If the setter did build one, this call simply replaces it with an
            // identical fresh source.
            SelectedProviderType = SupportedDataProviders[0];
        	CreateProvider();
            // Passing "{0}" as an argument keeps the placeholder literal in the result. For
            // example, if the current field's display value is "Y", the format string becomes "Y:
            // {0}".
            DataFieldFormatString =  String.Format("{0}: {1}", MyDataSource.CurrentPropertyName.Value, "{0}");
        }

        /// <summary>
        /// Read live from the context each time. CreateProvider only consults it when a source is
        /// built.
        /// </summary>
        public bool IsInReport { get { return _DataProviderSource.IsInReport; } }

        // This is called in the case of copying and pasting this property between row cells
        public override void RestoreData(ChildWindowSaved restoreData)
        {
            if (restoreData != null)
            {
                // Make sure the subtype is set before restoring DataProvider
                ChildWindowSavedProperty tempVar;
                // Starts at GS so that an unparseable provider name falls back to the same default
                // the constructor uses.
                var TemporarySubType = DataProviderTypes.GS;
                tempVar = restoreData.Properties.FindNode(PROVIDER_KEY);
                if (tempVar != null)
                {
                    if (!AppUtility.EnumTryParse(tempVar.Value, out TemporarySubType))
                    {
                        TemporarySubType = DataProviderTypes.GS;
                    }
                }
                else
                {
                    // Saved data without a DataProvider node stores the type under SubType
                    // instead. The same enum parse with a GS fallback is used for both.
                    tempVar = restoreData.Properties.FindNode(SUBTYPE_KEY);
                    if (!AppUtility.EnumTryParse(tempVar.Value, out TemporarySubType))
                    {
                        TemporarySubType = DataProviderTypes.GS;
                    }
                }

                // Find out if this is one of the database objects
                bool translateOldDB_Names, translateOldCompany_Names, translateOldCalibrator_Names;
                // Assigning the property rebuilds the data source when the type differs. The three
                // flags returned here select which old-name tables the field restore may apply.
                SelectedProviderType = HandleUpdateToNewDB_Restore(restoreData, TemporarySubType, out translateOldDB_Names, out translateOldCompany_Names, out translateOldCalibrator_Names);

                // Must run after the provider is set, because the saved Field key is matched
                // against the new source's PropertyNames.
                tempVar = HandleUpdateToNewDB_FieldKey(restoreData, translateOldDB_Names, translateOldCompany_Names, translateOldCalibrator_Names);

                tempVar = restoreData.Properties.FindNode(FORMATSTRING_KEY);
                if (tempVar != null)
                {
                    DataFieldFormatString = tempVar.Value;
                }

                int precision;
                // Precision is applied only when the node is present and its text parses as an
                // int. Otherwise the value carried over from the previous source stays.
                if (restoreData.Properties.TryFindNode(DATAFIELD_PRECISION_KEY, out tempVar) && int.TryParse(tempVar.Value, out precision))
                {
                    MyDataSource.Precision = (uint)precision;
                }
            }
        }

        /// <summary>
        /// Maps the restored type to translation flags: COMPANY enables the company table,
        /// CALIBRATOR the calibrator table, and CUSTOMER the client table. Every other type sets
        /// none of them. The type itself is returned unchanged.
        /// </summary>
        private DataProviderTypes HandleUpdateToNewDB_Restore(ChildWindowSaved restoreData, DataProviderTypes restoredType, out bool translateOldDB_Names, out bool translateOldCompany_Names, out bool translateOldCalibrator_Names)
        {
            translateOldDB_Names = false;
            translateOldCompany_Names = false;
            translateOldCalibrator_Names = false;
            
            switch (restoredType)
            {
                case DataProviderTypes.COMPANY:
                    translateOldCompany_Names = true;
                    break;

                case DataProviderTypes.CALIBRATOR:
                    translateOldCalibrator_Names = true;
                    break;

                case DataProviderTypes.CUSTOMER:
                    translateOldDB_Names = true;
                    break;
            }

            return restoredType;
        }
        
        /// <summary>
        /// Restores the selected field from the Field node. It returns that node, or null when
        /// there is none. Nothing changes if the node, its value or the source's PropertyNames is
        /// null.
        /// </summary>
        private ChildWindowSavedProperty HandleUpdateToNewDB_FieldKey(ChildWindowSaved restoreData, bool translateOldDB_Names, bool translateOldCompany_Names, bool translateOldCalibrator_Names)
        {
            var tempProperty = restoreData.Properties.FindNode(FIELD_KEY);
            if (tempProperty != null && MyDataSource.PropertyNames != null && tempProperty.Value != null)
            {
                // KeyValuePair is a struct, so FirstOrDefault gives a pair with a null Key when
                // nothing matches. The next line tests for that case.
                var currentNode = MyDataSource.PropertyNames.FirstOrDefault(tempNode => tempNode.Key == tempProperty.Value);
                if (currentNode.Key != null)
                {
                    MyDataSource.CurrentPropertyName = currentNode;
                }
                else
                {
                    // Maybe this key isn't populated yet
                    MyDataSource.RestoreKey = tempProperty.Value;

                    // Falls back to the first available field, or an empty pair when the list is
                    // empty. This keeps CurrentPropertyName from pointing at a missing key while
                    // the old-name tables are tried.
                    if (MyDataSource.PropertyNames.Count > 0)
                    {
                        MyDataSource.CurrentPropertyName = MyDataSource.PropertyNames[0];
                    }
                    else
                    {
                        MyDataSource.CurrentPropertyName = new KeyValuePair<string, string>();
                    }
                    
                    if (tempProperty.Value != null)
                    {
                        // The grayscale table is tried for every provider type. Each later table
                        // that also finds a match overrides the previous choice. For example, with
                        // CUSTOMER and a saved "City", the grayscale table has no entry, and the
                        // client table then selects "Client_City" if that key is in PropertyNames.
                        TranslateOldName(tempProperty.Value, oldGrayscale_Names);
                        if (translateOldDB_Names)
                        {
                            TranslateOldName(tempProperty.Value, oldDB_Names);
                        }

                        if (translateOldCompany_Names)
                        {
                            TranslateOldName(tempProperty.Value, oldCompany_Names);
                        }

                        if (translateOldCalibrator_Names)
                        {
                            TranslateOldName(tempProperty.Value, oldCalibrator_Names);
                        }
                    }
                }
            }
            return tempProperty;
        }

        /// <summary>
        /// Maps field keys found in older saved data (the dictionary keys) to current keys of the
        /// data-set sources. Lookups are exact and case-sensitive.
        /// </summary>
        static readonly Dictionary<string, string> oldGrayscale_Names = new Dictionary<string, string> { 
        	                       	{"X_", "X"}, 
        	                       	{"Y_", "Y"}, 
        	                       	{"Z_", "Z"}, 
        	                       	{"Y", "Y"}, 
        	                       	{"Yabsolute", "Y_Absolute"}, 
        	                       	{"Target__Y", "Target_Yn"}, 
        	                       	{"de76", "dE76_LUV"}, 
        	                       	{"de94", "dE94"}, 
        	                       	{"de2000", "dE2000"}, 
        	                       	{"deUV", "dEuv"}, 
        	                       	{"Gamma", "GammaPoint"}, 
        	                       	{"GammaRed", "GammaPointRed"}, 
        	                       	{"GammaGreen", "GammaPointGreen"}, 
        	                       	{"GammaBlue", "GammaPointBlue"}, 
        	                       	{"TargetGamma", "Target_GammaPoint"}, 
        	                       	{"Red_Yn", "Linear_Red"}, 
        	                       	{"Green_Yn", "Linear_Green"}, 
        	                       	{"Blue_Yn", "Linear_Blue"}, 
        	                       	{"RedPercent", "Percent_Red"}, 
        	                       	{"GreenPercent", "Percent_Green"}, 
        	                       	{"BluePercent", "Percent_Blue"}, 
        	                        };


        /// <summary>
        /// Old client field keys mapped to current keys. Several old keys can lead to the same new
        /// key, such as all three name variants to "Client_Name". It is only used when the provider
        /// is CUSTOMER.
        /// </summary>
        static readonly Dictionary<string, string> oldDB_Names = new Dictionary<string, string> {
                                    {"FullName", "Client_Name"},
                                    {"LastName", "Client_Name"},
                                    {"FirstName", "Client_Name"},
                                    {"PhoneNumber1", "Client_Phone1"},
                                    {"PhoneNumber2", "Client_Phone2"},
                                    {"EmailAddress", "Client_Phone1"},
                                    {"StreetAddress", "Client_AddressLine1"},
                                    {"City", "Client_City"},
                                    {"State", "Client_State"},
                                    {"Zip", "Client_Zip"},
                                    {"CityStateZip", "Client_CityStateZip"},
                                };

        /// <summary>
        /// Old company field keys mapped to the current Identity_ keys. It is only used when the
        /// provider is COMPANY.
        /// </summary>
        static readonly Dictionary<string, string> oldCompany_Names = new Dictionary<string, string>
                                {
                                    {"CompanyName", "Identity_Name"},
                                    {"AddressLine1", "Identity_AddressLine1"},
                                    {"AddressLine2", "Identity_AddressLine2"},
                                    {"AddressLine3", "Identity_CityStateZip"},
                                    {"WebAddress", "Identity_URL"},
                                    {"EmailAddress", "Identity_Email"},
                                    {"CompanyPhone", "Identity_Phone1"},
                                    {"CompanyAltPhone", "Identity_Phone2"},
                                    {"CompanyNote", "Identity_Notes"},
                                };

        /// <summary>
        /// Old calibrator field keys mapped to current keys. Both name variants and both phone
        /// variants collapse to one key each. It is only used when the provider is CALIBRATOR.
        /// </summary>
        static readonly Dictionary<string, string> oldCalibrator_Names = new Dictionary<string, string>
                                {
                                    {"FirstName", "Calibrator_Name"},
                                    {"LastName", "Calibrator_Name"},
                                    {"FullName", "Calibrator_Name"},
                                    {"CellPhone", "Calibrator_Phone"},
                                    {"AltPhone", "Calibrator_Phone"},
                                    {"IndividualEmail", "Calibrator_Email"},
                                    {"CalibratorNote", "Calibrator_Notes"},
                                };

        /// <summary>
        /// Changes CurrentPropertyName only when oldName is in the table and its mapped key exists
        /// in the source's PropertyNames. Otherwise it leaves the current selection alone.
        /// </summary>
        private void TranslateOldName(string oldName, Dictionary<string, string> oldPairs)
        {
            if (oldPairs.ContainsKey(oldName))
            {
                var currentKey = oldPairs[oldName];
                var newNode = MyDataSource.PropertyNames.FirstOrDefault(tempNode => tempNode.Key == currentKey);
                // A default pair with a null Key means the translated key is not offered by this
                // source.
                if (newNode.Key != null)
                {
                    MyDataSource.CurrentPropertyName = newNode;
                }
            }
        }

        /// <summary>
        /// Always writes DataProvider rather than SubType. Field holds the key, not the display
        /// value. Precision is written as the source's unsigned value.
        /// </summary>
        public override void SaveData(ChildWindowSaved saveData)
        {
            saveData.Properties.Add(new ChildWindowSavedProperty(PROVIDER_KEY, SelectedProviderType.ToString()));
            saveData.Properties.Add(new ChildWindowSavedProperty(FIELD_KEY, MyDataSource.CurrentPropertyName.Key));
            saveData.Properties.Add(new ChildWindowSavedProperty(FORMATSTRING_KEY, DataFieldFormatString));

            saveData.Properties.Add(new ChildWindowSavedProperty(DATAFIELD_PRECISION_KEY, MyDataSource.Precision.ToString()));
        }

        /// <summary>
        /// Opens a modal user-field editor. Its data context is the reports manager when in a
        /// report, otherwise the current workflow. These match the two UserFieldSource paths the
        /// USER provider binds to.
        /// </summary>
        public void PromptUserFields()
        {
            var newEditor = UI_Provider.NewUserFieldEditor();
            if(_DataProviderSource.IsInReport)
            {
                newEditor.DataContext = _DataProviderSource.TheAppContext.CurrentWorkflow.ReportsManager;
            }
            else
            {
                newEditor.DataContext = _DataProviderSource.TheAppContext.CurrentWorkflow;
            }

            newEditor.ShowDialog();
        }

        /// <summary>
        /// Assigning a different source subscribes to the new one before notifying. The old one is
        /// unsubscribed and disposed only after the notification is raised. Assigning null, as
        /// DisposeManaged does, just disposes the current source.
        /// </summary>
        public BaseCalDataSource MyDataSource
        {
            get { return _MyDataSource; }
            private set
            {
                if (_MyDataSource != value)
                {
                    var tempOldSource = _MyDataSource;

                    _MyDataSource = value;
                    if (_MyDataSource != null)
                    {
                    	_MyDataSource.PropertyChanged += UpdateDataFieldsFromDataSource;

                        if (tempOldSource != null)
                        {
                        	// Carries the previous source's precision over, so switching provider
                        	// type keeps the user's precision setting.
                        	_MyDataSource.Precision = tempOldSource.Precision;
                        }
                    }

                    OnPropertyChanged("MyDataSource");
                    if (tempOldSource != null)
                    {
                    	tempOldSource.PropertyChanged -= UpdateDataFieldsFromDataSource;
                        tempOldSource.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Changing the value raises its notification and then rebuilds MyDataSource. Re-assigning
        /// the same value keeps the existing source.
        /// </summary>
        public DataProviderTypes SelectedProviderType
        {
            get { return _SelectedProviderType; }
            set
            {
                if (_SelectedProviderType != value)
                {
                    _SelectedProviderType = value;
                    OnPropertyChanged("SelectedProviderType");
                    CreateProvider();
                }
            }
        }

        /// <summary>
        /// Creates a new data source based on the selected data provider type
        /// </summary>
        private void CreateProvider()
        {
            // Each case creates a fresh source, which disposes the previous one via the
            // MyDataSource setter. It then binds the source's provider property to a path resolved
            // against _DataProviderSource. The database-backed cases also bind a localizer from
            // the calibration database.
            Binding tempBinding = null;
            switch (SelectedProviderType)
            {
                case DataProviderTypes.COMPANY:
                    MyDataSource = new CalibrationsDB_CalDataSource();
                    tempBinding = new Binding("CalibrationSessionInfo.Identity") { Source = _DataProviderSource };
                    MyDataSource.SetBinding(BaseCalDataSource.CalDataSourceProviderProperty, tempBinding);
                    MyDataSource.SetBinding(CalibrationsDB_CalDataSource.LocalizerProperty, new Binding("TheAppContext.CalDB.Localizer") { Source = _DataProviderSource });
                    break;

                case DataProviderTypes.CALIBRATOR:
                    MyDataSource = new CalibrationsDB_CalDataSource();
                    tempBinding = new Binding("CalibrationSessionInfo.Calibrator") { Source = _DataProviderSource };
                    MyDataSource.SetBinding(BaseCalDataSource.CalDataSourceProviderProperty, tempBinding);
                    MyDataSource.SetBinding(CalibrationsDB_CalDataSource.LocalizerProperty, new Binding("TheAppContext.CalDB.Localizer") { Source = _DataProviderSource });
                    break;

                case DataProviderTypes.CUSTOMER:
                    MyDataSource = new CalibrationsDB_CalDataSource();
                    tempBinding = new Binding("CalibrationSessionInfo.Client") { Source = _DataProviderSource };
                    MyDataSource.SetBinding(BaseCalDataSource.CalDataSourceProviderProperty, tempBinding);
                    MyDataSource.SetBinding(CalibrationsDB_CalDataSource.LocalizerProperty, new Binding("TheAppContext.CalDB.Localizer") { Source = _DataProviderSource });
                    break;

                case DataProviderTypes.CLIENT_LOCATION:
                    MyDataSource = new CalibrationsDB_CalDataSource();
                    tempBinding = new Binding("CalibrationSessionInfo.Location") { Source = _DataProviderSource };
                    MyDataSource.SetBinding(BaseCalDataSource.CalDataSourceProviderProperty, tempBinding);
                    MyDataSource.SetBinding(CalibrationsDB_CalDataSource.LocalizerProperty, new Binding("TheAppContext.CalDB.Localizer") { Source = _DataProviderSource });
                    break;

                case DataProviderTypes.WORKSTATION:
                    MyDataSource = new CalibrationsDB_CalDataSource();
                    tempBinding = new Binding("CalibrationSessionInfo.Workstation") { Source = _DataProviderSource };
                    MyDataSource.SetBinding(BaseCalDataSource.CalDataSourceProviderProperty, tempBinding);
                    MyDataSource.SetBinding(CalibrationsDB_CalDataSource.LocalizerProperty, new Binding("TheAppContext.CalDB.Localizer") { Source = _DataProviderSource });
                    break;

                case DataProviderTypes.RECORD_DISPLAY:
                    MyDataSource = new CalibrationsDB_CalDataSource();
                    tempBinding = new Binding("CalibrationSessionInfo.Display") { Source = _DataProviderSource };
                    MyDataSource.SetBinding(BaseCalDataSource.CalDataSourceProviderProperty, tempBinding);
                    MyDataSource.SetBinding(CalibrationsDB_CalDataSource.LocalizerProperty, new Binding("TheAppContext.CalDB.Localizer") { Source = _DataProviderSource });
                    break;

                case DataProviderTypes.CalibrationRecord:
                    MyDataSource = new CalibrationsDB_CalDataSource();
                    // Unlike the other database cases, this binds to the whole session info rather
                    // than one of its members.
                    tempBinding = new Binding("CalibrationSessionInfo") { Source = _DataProviderSource };
                    MyDataSource.SetBinding(BaseCalDataSource.CalDataSourceProviderProperty, tempBinding);
                    MyDataSource.SetBinding(CalibrationsDB_CalDataSource.LocalizerProperty, new Binding("TheAppContext.CalDB.Localizer") { Source = _DataProviderSource });
                    break;

                case DataProviderTypes.DATETIME:
                    // For DATETIME, IsInReport is read once here. The report-time or
                    // workflow-open-time path stays fixed until the provider is rebuilt.
                    MyDataSource = new GenericNoisyCalDataSource();
                    // If in the report, reference the report time
                    if (_DataProviderSource.IsInReport)
                    {
                        tempBinding = new Binding("TheAppContext.CurrentWorkflow.ReportsManager.ReportTime") { Source = _DataProviderSource };           
                    }
                    else
                    {
                        tempBinding = new Binding("TheAppContext.CurrentWorkflow.OpenDateTime") { Source = _DataProviderSource };
                    }
                    MyDataSource.SetBinding(BaseCalDataSource.CalDataSourceProviderProperty, tempBinding);
                    break;

                case DataProviderTypes.DISPLAY:
                    MyDataSource = new GenericCalDataSource();
                    tempBinding = new Binding("ChildCalContext.DisplayData") { Source = _DataProviderSource };
                    MyDataSource.SetBinding(BaseCalDataSource.CalDataSourceProviderProperty, tempBinding);
                    break;

                case DataProviderTypes.LICENSING:
                    MyDataSource = new GenericCalDataSource();
                    tempBinding = new Binding("TheAppContext.LicensedFeatures.CurrentPermissions") { Source = _DataProviderSource };
                    MyDataSource.SetBinding(BaseCalDataSource.CalDataSourceProviderProperty, tempBinding);
                    break;

                case DataProviderTypes.HARDWARE_CONNECTIONS:
                    MyDataSource = new GenericCalDataSource();
                    tempBinding = new Binding("TheAppContext.TheContextManager") { Source = _DataProviderSource };
                    MyDataSource.SetBinding(BaseCalDataSource.CalDataSourceProviderProperty, tempBinding);
                    break;

                case DataProviderTypes.METER:
                    MyDataSource = new GenericCalDataSource();
                    tempBinding = new Binding("ChildCalContext.MeterData") { Source = _DataProviderSource };
                    MyDataSource.SetBinding(BaseCalDataSource.CalDataSourceProviderProperty, tempBinding);
                    break;

                case DataProviderTypes.OPTION:
                    // The options and preferences sources take the app context in their
                    // constructors, in addition to the binding.
                    MyDataSource = new OptionsCalDataSource(_DataProviderSource.TheAppContext);
                    tempBinding = new Binding("ChildCalContext.Options") { Source = _DataProviderSource };
                    MyDataSource.SetBinding(BaseCalDataSource.CalDataSourceProviderProperty, tempBinding);
                    break;

                case DataProviderTypes.APP_PREFRENCES:
                    MyDataSource = new CalUIPerfsDataSource(_DataProviderSource.TheAppContext);
                    tempBinding = new Binding("ChildCalContext.Options.UI_Options") { Source = _DataProviderSource };
                    MyDataSource.SetBinding(BaseCalDataSource.CalDataSourceProviderProperty, tempBinding);
                    break;

                case DataProviderTypes.SOURCE:
                    MyDataSource = new GenericCalDataSource();
                    tempBinding = new Binding("ChildCalContext.SourceData") { Source = _DataProviderSource };
                    MyDataSource.SetBinding(BaseCalDataSource.CalDataSourceProviderProperty, tempBinding);
                    break;

                case DataProviderTypes.USER:
                    MyDataSource = new GenericCalDataSource();
                    // As with DATETIME, report versus workflow is fixed when the source is built.
                    if (_DataProviderSource.IsInReport)
                    {
                        tempBinding = new Binding("TheAppContext.CurrentWorkflow.ReportsManager.UserFieldSource") { Source = _DataProviderSource };
                    }
                    else
                    {
                        tempBinding = new Binding("TheAppContext.CurrentWorkflow.UserFieldSource") { Source = _DataProviderSource };
                    }

                    MyDataSource.SetBinding(BaseCalDataSource.CalDataSourceProviderProperty, tempBinding);
                    break;

                case DataProviderTypes.GAMUT:
                    MyDataSource = new CalDataSetDataSource();
                    tempBinding = new Binding("ChildCalContext.Data.GamutData") { Source = _DataProviderSource };
                    MyDataSource.SetBinding(BaseCalDataSource.CalDataSourceProviderProperty, tempBinding);
                    break;

                case DataProviderTypes.GS:
                    MyDataSource = new CalDataSetDataSource();
                    tempBinding = new Binding("ChildCalContext.Data.GrayScaleData") { Source = _DataProviderSource };
                    MyDataSource.SetBinding(BaseCalDataSource.CalDataSourceProviderProperty, tempBinding);
                    break;

                case DataProviderTypes.GamutLuminanceRamps:
                    MyDataSource = new CalDataSetDataSource();
                    tempBinding = new Binding("ChildCalContext.Data.GamutLuminanceData") { Source = _DataProviderSource };
                    MyDataSource.SetBinding(BaseCalDataSource.CalDataSourceProviderProperty, tempBinding);
                    break;

                case DataProviderTypes.GamutSaturationRamps:
                    MyDataSource = new CalDataSetDataSource();
                    tempBinding = new Binding("ChildCalContext.Data.GamutSaturationData") { Source = _DataProviderSource };
                    MyDataSource.SetBinding(BaseCalDataSource.CalDataSourceProviderProperty, tempBinding);
                    break;

                case DataProviderTypes.Cube:
                    MyDataSource = new CalDataSetDataSource();
                    tempBinding = new Binding("ChildCalContext.Data.CubeData") { Source = _DataProviderSource };
                    MyDataSource.SetBinding(BaseCalDataSource.CalDataSourceProviderProperty, tempBinding);
                    break;

                case DataProviderTypes.ColorChecker:
                    MyDataSource = new CalDataSetDataSource();
                    tempBinding = new Binding("ChildCalContext.Data.ColorCheckerData") { Source = _DataProviderSource };
                    MyDataSource.SetBinding(BaseCalDataSource.CalDataSourceProviderProperty, tempBinding);
                    break;

                case DataProviderTypes.Uniformity:
                    MyDataSource = new CalDataSetDataSource();
                    tempBinding = new Binding("ChildCalContext.Data.UniformityData") { Source = _DataProviderSource };
                    MyDataSource.SetBinding(BaseCalDataSource.CalDataSourceProviderProperty, tempBinding);
                    break;

                case DataProviderTypes.History:
                    MyDataSource = new CalDataSetDataSource();
                    tempBinding = new Binding("ChildCalContext.Data.HistoryData") { Source = _DataProviderSource };
                    MyDataSource.SetBinding(BaseCalDataSource.CalDataSourceProviderProperty, tempBinding);
                    break;

                default:
                    // Reached only by enum values outside SupportedDataProviders, for example ones
                    // restored from saved data. This source gets no provider binding.
                    MyDataSource = new GenericCalDataSource();
                    break;
            }

            // Raised after the switch so the bindings are already in place when the field list is
            // re-read. ResetCurrentPropName then makes sure the selected field belongs to the new
            // source.
            OnPropertyChanged("DataFields");
            ResetCurrentPropName();
        }

        /// <summary>
        /// Runs for every property change on the current source. Only a PropertyNames change
        /// refreshes the DataFields list, but every change re-checks the selected field.
        /// </summary>
        void UpdateDataFieldsFromDataSource(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PropertyNames")
            {
                OnPropertyChanged("DataFields");
            }

            ResetCurrentPropName();
        }

        /// <summary>
        /// Does nothing while the source has no PropertyNames list. Inside a report the current
        /// field is left as is, even if the list does not contain it.
        /// </summary>
        void ResetCurrentPropName()
        {
            var tempPropNames = _MyDataSource.PropertyNames;

            if (tempPropNames == null)
                return;

            if (!_DataProviderSource.IsInReport)
            {
                // This next section should only be ran if we're not in a report
                var hasPropName = tempPropNames.Any(propName => propName.Key == MyDataSource.CurrentPropertyName.Key);

                // For example, with names [("X","X"),("Y","Y")] and a current key of "Z", the
                // selection moves to ("X","X"). With an empty list it becomes a pair with null key
                // and value.
                if (!hasPropName)
                {
                    if (tempPropNames.Count > 0)
                    {
                        // The current name is not valid
                        MyDataSource.CurrentPropertyName = tempPropNames[0];
                    }
                    else
                    {
                        MyDataSource.CurrentPropertyName = new KeyValuePair<string, string>();
                    }
                }
            }
        }

        /// <summary>
        /// Composite format text with a "{0}" placeholder. The constructor seeds it from the
        /// initial field, and RestoreData replaces it when a saved value exists.
        /// </summary>
        public string DataFieldFormatString
        {
            get { return _DataFieldFormatString; }
            set
            {
                if (_DataFieldFormatString != value)
                {
                    _DataFieldFormatString = value;
                    OnPropertyChanged("DataFieldFormatString");
                }
            }
        }

        protected override void DisposeManaged()
        {
            // Going through the setter unhooks the change handler and disposes the owned source
            // before the context reference is dropped.
            MyDataSource = null;
            _DataProviderSource = null;
            base.DisposeManaged();
        }

        /// <summary>
        /// Builds the provider's LOC() text, a dot, and the current field's display value. For GS
        /// with display value "Y", that gives GS's LOC() text followed by ".Y".
        /// </summary>
        public string AsNameSpaceString()
        {
            return SelectedProviderType.ToString().LOC() + "." + MyDataSource.CurrentPropertyName.Value;
        }
    }
}
