using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cal.CalIO;
using CalAppPlatform;
using CalBinding;

namespace CalMAN_Workflow
{
    /// <summary>
    /// One field of a data provider, as a data field panel or an action parameter reads it: the
    /// provider is bound, PropertyNames lists its fields (name, shown name), CurrentPropertyName
    /// picks one and PropertyValue is its value.
    /// </summary>
    public class BaseCalDataSource : SimpleDependencyObject
    {
        public static readonly SimpleDependencyProperty CalDataSourceProviderProperty = SimpleDependencyProperty.Register(
            "CalDataSourceProvider", typeof(object), typeof(BaseCalDataSource), new PropertyChangedCallback(OnProviderChanged));

        public object CalDataSourceProvider
        {
            get { return GetValue(CalDataSourceProviderProperty); }
            set { SetValue(CalDataSourceProviderProperty, value); }
        }

        static void OnProviderChanged(SimpleDependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BaseCalDataSource source = (BaseCalDataSource)d;
            INotifyPropertyChanged oldProvider = e.OldValue as INotifyPropertyChanged;
            if (oldProvider != null)
            {
                oldProvider.PropertyChanged -= source.Provider_PropertyChanged;
            }
            INotifyPropertyChanged newProvider = e.NewValue as INotifyPropertyChanged;
            if (newProvider != null)
            {
                newProvider.PropertyChanged += source.Provider_PropertyChanged;
            }
            source.UpdatePropertyNames();
        }

        void Provider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (RefreshOnAnyChange || e.PropertyName == CurrentPropertyName.Key || string.IsNullOrEmpty(e.PropertyName))
            {
                OnPropertyChanged("PropertyValue");
            }
        }

        /// <summary>
        /// True for providers whose fields all follow one value (a time), so any change refreshes.
        /// </summary>
        protected virtual bool RefreshOnAnyChange { get { return false; } }

        private List<KeyValuePair<string, string>> _PropertyNames = new List<KeyValuePair<string, string>>();
        public List<KeyValuePair<string, string>> PropertyNames
        {
            get { return _PropertyNames; }
        }

        protected void UpdatePropertyNames()
        {
            _PropertyNames = GetFieldNames(CalDataSourceProvider).Select(name => new KeyValuePair<string, string>(name, GetShownName(name))).ToList();
            if (RestoreKey != null && _PropertyNames.Any(pair => pair.Key == RestoreKey))
            {
                _CurrentPropertyName = _PropertyNames.First(pair => pair.Key == RestoreKey);
                RestoreKey = null;
            }
            OnPropertyChanged("PropertyNames");
            OnPropertyChanged("PropertyValue");
        }

        /// <summary>
        /// The field names of the provider.
        /// </summary>
        protected virtual IEnumerable<string> GetFieldNames(object provider)
        {
            ICalDataSourceProvider dataProvider = provider as ICalDataSourceProvider;
            return dataProvider != null && dataProvider.PropertyNames != null ? dataProvider.PropertyNames : new string[0];
        }

        protected virtual string GetShownName(string fieldName)
        {
            return fieldName.LOC();
        }

        protected virtual IFieldValue GetFieldValue(object provider, string fieldName)
        {
            ICalDataSourceProvider dataProvider = provider as ICalDataSourceProvider;
            return dataProvider != null ? dataProvider.GetPropertyValue(fieldName) : null;
        }

        private KeyValuePair<string, string> _CurrentPropertyName;
        public KeyValuePair<string, string> CurrentPropertyName
        {
            get { return _CurrentPropertyName; }
            set
            {
                if (_CurrentPropertyName.Key != value.Key || _CurrentPropertyName.Value != value.Value)
                {
                    _CurrentPropertyName = value;
                    OnPropertyChanged("CurrentPropertyName");
                    OnPropertyChanged("PropertyValue");
                }
            }
        }

        /// <summary>
        /// A saved field key whose provider has not given its names yet; it is selected when they
        /// arrive.
        /// </summary>
        public string RestoreKey { get; set; }

        public IFieldValue PropertyValue
        {
            get
            {
                if (CalDataSourceProvider == null || string.IsNullOrEmpty(CurrentPropertyName.Key))
                {
                    return null;
                }
                IFieldValue value = GetFieldValue(CalDataSourceProvider, CurrentPropertyName.Key);
                if (value != null)
                {
                    value.Precision = (int)Precision;
                }
                return value;
            }
        }

        private uint _Precision = 2;
        public uint Precision
        {
            get { return _Precision; }
            set
            {
                if (_Precision != value)
                {
                    _Precision = value;
                    OnPropertyChanged("Precision");
                    OnPropertyChanged("PropertyValue");
                }
            }
        }

        protected override void DisposeManaged()
        {
            INotifyPropertyChanged provider = CalDataSourceProvider as INotifyPropertyChanged;
            if (provider != null)
            {
                provider.PropertyChanged -= Provider_PropertyChanged;
            }
            base.DisposeManaged();
        }
    }

    public class GenericCalDataSource : BaseCalDataSource
    {
    }

    /// <summary>
    /// For providers such as a date and time, whose fields all change together.
    /// </summary>
    public class GenericNoisyCalDataSource : BaseCalDataSource
    {
        protected override bool RefreshOnAnyChange { get { return true; } }
    }

    /// <summary>
    /// A database record (identity, calibrator, client, location, workstation, display); its
    /// fields are read from the record's properties.
    /// </summary>
    public class CalibrationsDB_CalDataSource : BaseCalDataSource
    {
        public static readonly SimpleDependencyProperty LocalizerProperty = SimpleDependencyProperty.Register(
            "Localizer", typeof(object), typeof(CalibrationsDB_CalDataSource));

        public object Localizer
        {
            get { return GetValue(LocalizerProperty); }
            set { SetValue(LocalizerProperty, value); }
        }

        protected override IEnumerable<string> GetFieldNames(object provider)
        {
            ICalDataSourceProvider dataProvider = provider as ICalDataSourceProvider;
            if (dataProvider != null)
            {
                return base.GetFieldNames(provider);
            }
            return provider != null ? provider.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0).Select(p => p.Name) : new string[0];
        }

        protected override IFieldValue GetFieldValue(object provider, string fieldName)
        {
            return provider is ICalDataSourceProvider ? base.GetFieldValue(provider, fieldName) : Cal.CalDB.FieldValueReflectorProperty.GetPropertyValue(provider, fieldName);
        }
    }

    /// <summary>
    /// A measured data set; its own localized names are shown where it has them.
    /// </summary>
    public class CalDataSetDataSource : BaseCalDataSource
    {
        protected override string GetShownName(string fieldName)
        {
            IDatasetDataSource dataset = CalDataSourceProvider as IDatasetDataSource;
            if (dataset != null && dataset.LocalizedPropertyName != null)
            {
                foreach (KeyValuePair<string, string> pair in dataset.LocalizedPropertyName)
                {
                    if (pair.Key == fieldName)
                    {
                        return pair.Value;
                    }
                }
            }
            return base.GetShownName(fieldName);
        }
    }

    /// <summary>
    /// The calibration options of the panel's context.
    /// </summary>
    public class OptionsCalDataSource : BaseCalDataSource
    {
        protected CalAppContext AppContext { get; private set; }

        public OptionsCalDataSource(CalAppContext appContext)
        {
            AppContext = appContext;
        }
    }

    /// <summary>
    /// The application preferences the engine reads (IUI_OptionsSource); fields are its
    /// properties.
    /// </summary>
    public class CalUIPerfsDataSource : BaseCalDataSource
    {
        protected CalAppContext AppContext { get; private set; }

        public CalUIPerfsDataSource(CalAppContext appContext)
        {
            AppContext = appContext;
        }

        protected override IEnumerable<string> GetFieldNames(object provider)
        {
            return provider != null ? typeof(IUI_OptionsSource).GetProperties().Select(p => p.Name) : new string[0];
        }

        protected override IFieldValue GetFieldValue(object provider, string fieldName)
        {
            return Cal.CalDB.FieldValueReflectorProperty.GetPropertyValue(provider, fieldName);
        }
    }
}
