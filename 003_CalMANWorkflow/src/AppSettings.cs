using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Globalization;

using CalAppPlatform;
using Cal.CalIO;


namespace CalMAN_Workflow
{
    /// <summary>
    /// This class holds the persistant settings for the workflow window
    /// </summary>
    public class AppSettings :	INotifyPropertyChanged
    {
        /// <summary>
        /// Used to track when the app settings have been initialized
        /// </summary>
        private bool	inited;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor. Use GetSettings to get an
        /// instance that saves itself.
        /// </summary>
        public AppSettings()
        {

        }
  
        /// <summary>
        /// Used to track the path to the current settings used for this app.
        /// </summary>
        [XmlIgnore]
        private	String	CurrentPath
        {
            // Save writes nothing until this path, ConfigManager and inited are all set.
            // CloseSettings clears the path so later changes are no longer written.
            get;
            set;
        }

        /// <summary>
        /// A reference to the config manager to use with the current settings
        /// </summary>
        [XmlIgnore]
        private	ConfigurationManager ConfigManager
        {
            get;
            set;
        }



        /// <summary>
        /// Used to track the context manager instance
        /// </summary>
        private	ContextManager	_contextManager	=	null;

        /// <summary>
        /// This function will monitor a context manager and updated the saved settings based on
        /// context manager values
        /// </summary>
        /// <param name="contextManager"></param>
        private void MonitorContextManager(ContextManager contextManager)
        {
            // The previous manager is unhooked first, so a replaced or cleared manager can no
            // longer cause saves. Passing null only unhooks.
            if(_contextManager	!=	null)
            {
                _contextManager.PropertyChanged	-=	contextManager_PropertyChanged;
            }
            _contextManager	=	contextManager;
            if(_contextManager	!=	null)
            {
                _contextManager.PropertyChanged	+=	contextManager_PropertyChanged;
            }
        }

        /// <summary>
        /// This event handler will be used to handle changes to the context manager used to update settings values.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void contextManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards to the overload below, which uses only the property name.
            ContextManager_PropertyChanged(e);
        }

        /// <summary>
        /// This function handles changes to the context manager
        /// </summary>
        /// <param name="e"></param>
        private void ContextManager_PropertyChanged(PropertyChangedEventArgs e)
        {
            // Any of the three hardware properties refreshes meters, display and source together
            // and then saves once. Other property names are ignored.
            switch(e.PropertyName)
            {
                //We should start by updating meters
                case "ConnectedMeterResponses":
                case "DisplayResponse":
                case "SourceResponse":
                    {//when we see a change to a hardware let's update the settings
                        // Update meters
                        List<XML_MeterInit> meters = new List<XML_MeterInit>();
                        // Simulated meters and failed connections are never recorded, so the file
                        // only lists hardware that actually connected.
                        foreach(MeterHardwareResponse meter in _contextManager.ConnectedMeterResponses)
                        {
                            if(meter.Status == HardwareConnectionStatus.SUCCESSFUL && !meter.IsSimulated)
                            {
                                meters.Add(meter.XMLInit);
                            }
                        }
                        // With no real meter connected, the previous list is kept rather than
                        // cleared, so a disconnect does not erase the last known meters.
                        if(meters.Count		>	0)
                        {
                            // A new array is assigned instead of editing the old one, so
                            // RestoredMeters still holds the list read at load time. This auto
                            // property raises no change notice, which is why the handler calls
                            // Save at the end.
                            CurrentMeters	=	meters.ToArray();
                        }

                        //Update the display
                        if(_contextManager.DisplayResponse != null && _contextManager.DisplayResponse.Status		==	HardwareConnectionStatus.SUCCESSFUL)
                        {
                            // Display and source are only replaced on a successful connection.
                            // Otherwise (or with none connected) the last good entry stays in the file.
                            CurrentDisplay	=	_contextManager.DisplayResponse.XMLInit;
                        }

                        //Update the source
                        if(_contextManager.SourceResponse != null && _contextManager.SourceResponse.Status		==	HardwareConnectionStatus.SUCCESSFUL)
                        {
                            CurrentSource	=	_contextManager.SourceResponse.XMLInit;
                        }
                        //Finally save
                        Save();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Called when any of the app setting children are updated.  This function causes a file save automatically
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Child_Setting_Changed(object sender, PropertyChangedEventArgs e)
        {
            // Every change inside Preferences reaches the file through this handler. It is hooked
            // up in the UI_Preferences setter.
            Save();
        }

        /// <summary>
        /// Use this function to save the settings to file when anything changes.
        /// NOTE: This function will only execute when the settings have been initialized
        /// </summary>
        private void Save()
        {
            // inited stays false while XmlSerializer fills the properties and while defaults are
            // built, so setter notices during loading never write the file. A missing path or
            // config manager also makes this a no-op.
            if(inited	&&	!String.IsNullOrEmpty(CurrentPath)	&&	ConfigManager!=null	)
            {
                SaveAppSettings(CurrentPath, this, ConfigManager);
            }
        }




        /// <summary>
        /// This field contains the current ui preferences to use when loading new workflow
        /// </summary>
        private Preferences	_UI_Preferences;
        /// <summary>
        /// Call this function to get the UI preferences for workflow
        /// </summary>
        [XmlElement("Preferences")]
        public Preferences	UI_Preferences
        {
            get{	return _UI_Preferences;	}
            set
            {
                // This is a reference comparison. Assigning the same instance again does nothing,
                // so it is never subscribed twice.
                if(_UI_Preferences	!=	value)
                {//Only consider this a change if it is
                    if(_UI_Preferences	!=	null)
                    {//no longer listen to old settings
                        _UI_Preferences.PropertyChanged	-=	Child_Setting_Changed;
                    }
                    _UI_Preferences	=	value;
                    // The new value must not be null, because it is subscribed to immediately.
                    _UI_Preferences.PropertyChanged	+=	Child_Setting_Changed;
                    OnPropertyChanged("UI_Preferences");
                }
            }
        }
        /// <summary>
        /// Call this function to get the last meter that connected
        /// </summary>
        [XmlElement("LastMeter")]
        public XML_MeterInit[]	CurrentMeters
        {
            // This is a plain auto property with no change notice, so whoever sets it must call
            // Save. Each meter is written as its own LastMeter element, with no wrapping element.
            get;
            set;
        }
        /// <summary>
        /// call this function to get the last source that connected
        /// </summary>
        [XmlElement("LastSource")]
        public XML_SourceInit	CurrentSource
        {
            get;
            set;
        }
        /// <summary>
        /// call this function to get the last display that connected
        /// </summary>
        [XmlElement("LastDisplay")]
        public XML_DisplayInit	CurrentDisplay
        {
            get;
            set;
        }

        /// <summary>
        /// This field contains the meter within the settings when the settings were initially loaded
        /// </summary>
        [XmlIgnore]
        public XML_MeterInit[]	RestoredMeters
        {
            // Set once in GetSettings from the loaded or default values and never serialized.
            // Later hardware changes only update the Current properties.
            get;
            private set;
        }
        /// <summary>
        /// This field contains the source within the settings when the settings were initially loaded
        /// </summary>
        [XmlIgnore]
        public XML_SourceInit	RestoredSource
        {
            get;
            private set;
        }
        /// <summary>
        /// This field contains the display within the settings when the settings were initially loaded
        /// </summary>
        [XmlIgnore]
        public XML_DisplayInit	RestoredDisplay
        {
            get;
            private set;
        }

        /// <summary>
        /// This field will hold the date the version was last checked
        /// </summary>
        private DateTime	_LastVersionCheck;
        /// <summary>
        /// This field will hold the last version checked.
        /// NOTE: IT is null if no version checkec has ever been completed
        /// </summary>
        private System.Version	_LastVersionFound;
        /// <summary>
        /// This property will contain the date of the last version check
        /// </summary>
        [XmlElement("LastVersionCheck")]
        public DateTime	LastVersionCheck
        {
            get{	return _LastVersionCheck;	}
            set
            {
                // Equal values are ignored, so a redundant assignment neither notifies nor saves.
                if(_LastVersionCheck	!=	value)
                {
                    _LastVersionCheck	=	value;
                    OnPropertyChanged("LastVersionCheck");
                }
            }
        }
        /// <summary>
        /// This property will contain the last found version of the app
        /// </summary>
        [XmlElement("LastVersionFound")]
        public String	LastVersionFoundText
        {
            get{	return _LastVersionFound	==	null	?	null	:	_LastVersionFound.ToString();	}
            set
            {
                System.Version	parsed;
                LastVersionFound	=	System.Version.TryParse(value, out parsed)	?	parsed	:	null;
            }
        }
        /// <summary>
        /// This property will contain the last found version of the app
        /// </summary>
        [XmlIgnore]
        public System.Version	LastVersionFound
        {
            get{	return _LastVersionFound;	}
            set
            {
                // System.Version overloads !=, so an equal version number in a new instance counts
                // as no change.
                if(_LastVersionFound	!=	value)
                {
                    _LastVersionFound	=	value;
                    OnPropertyChanged("LastVersionFound");
                }
            }
        }
        /// <summary>
        /// Defines if the UI will perform the automatic version check on startup
        /// </summary>
        private	bool	_DoAutoVersionCheck	=	true;
        /// <summary>
        /// This property controls weather or not the UI will perform an automatic version check
        /// </summary>
        [XmlElement("DoAutoVersionCheck")]
        public bool		DoAutoVersionCheck
        {
            get{	return	_DoAutoVersionCheck;	}
            set
            {
                if(_DoAutoVersionCheck	!=	value)
                {
                    _DoAutoVersionCheck	=	value;
                    OnPropertyChanged("DoAutoVersionCheck");
                }
            }
        }

        /// <summary>
        /// Called anytime a setting changes.  This function will	directly save to the
        /// settings file to account for that settings change
        /// </summary>
        /// <param name="propertyName"></param>
        private void OnPropertyChanged(string propertyName)
        {
            // Listeners are notified before the save. Save itself does nothing until GetSettings
            // has finished.
            if(PropertyChanged	!=	null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            Save();
        }

        /// <summary>
        /// This event will be fired anytime an app setting changes
        /// </summary>
        public	event PropertyChangedEventHandler	PropertyChanged;




        /// <summary>
        /// This function will return the AppSettings from XML file. If something goes wrong
        /// a new instance of this class will be returned.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static AppSettings GetSettings(String path, ConfigurationManager configManager, ContextManager contextManager)
        {
            // Null, empty and whitespace-only paths are all rejected with ArgumentNullException.
            if(String.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("path");
            }
            if(configManager	==	null)
            {
                throw new	ArgumentNullException("configManager");
            }
            if(contextManager	==	null)
            {
                throw new	ArgumentNullException("contextManager");
            }
            AppSettings	settings	=	null;

            // Any read or parse failure is logged and swallowed. The caller then gets defaults
            // instead of an exception.
            try
            {
                settings	=	(AppSettings)CalXML_Writer.GetSerializedData(typeof(AppSettings),
                                                                        path);
            }
            catch(Exception e)
            {
                AppLogger.WriteExceptionMessage(e);
            }

            // This also covers a read that returns null without throwing.
            if(settings		==	null)
            {//make a new one
                settings	=	GenerateDefaultSettings();
            }

            // These are set before inited, so nothing done during this setup writes the file.
            settings.CurrentPath	=	path;
            settings.ConfigManager	=	configManager;

            // Monitoring starts before inited is set. Hardware notices arriving now update the
            // values, but nothing is saved until inited is true.
            settings.MonitorContextManager(contextManager);

            // Snapshot of the values as loaded or defaulted. These properties are not updated
            // again.
            settings.RestoredMeters	=	settings.CurrentMeters;
            settings.RestoredSource	=	settings.CurrentSource;
            settings.RestoredDisplay	=	settings.CurrentDisplay;

            // The engine reads the run settings through BaseOptions, so it follows these.
            BaseOptions.UI_OptionsSource	=	settings.UI_Preferences.UI_OptionsSource;

            // Set last. From here on, every setter change and every hardware change is written
            // straight to the file.
            settings.inited	=	true;

            return settings;
        }

        /// <summary>
        /// This function will generate the default app settings
        /// </summary>
        /// <returns></returns>
        private static AppSettings	GenerateDefaultSettings()
        {
            // Built while inited is false, so these assignments do not save. UI_OptionsSource is
            // assigned even though Preferences already creates one, because only its setter
            // subscribes to the instance and forwards its changes. The language is the two-letter
            // code of the current UI culture, for example "en".
            return new AppSettings()
            {
                UI_Preferences			=	new Preferences()
                {
                    language			=	CultureInfo.CurrentUICulture.TwoLetterISOLanguageName,

                    LeftPanelPinned		=	true,
                    RightPanelPinned	=	false,

                    WorkflowLoadMode	=	AppWorkflowLoadModes.LoadLast,

                    EnableKeyboardShortcuts	=	true,
                    UI_OptionsSource	=	new AppColorspaceSettings(),
                }
            };
        }

        /// <summary>
        /// Call this function when you are closing the application for saving
        /// </summary>
        public void CloseSettings()
        {
            // Writes the final state while the path is still set. Once the path is cleared below,
            // further changes are not saved.
            Save();
            //unmonitor all context and meter responses
            MonitorContextManager(null);
            CurrentPath	=	null;
        }

        /// <summary>
        /// Writes the given settings to the given path as XML
        /// </summary>
        /// <param name="path"></param>
        /// <param name="apps"></param>
        /// <param name="myConfigManager"></param>
        private static void SaveAppSettings(String path, AppSettings apps, ConfigurationManager myConfigManager)
        {
            // A blank path writes nothing. Only the path and the settings object are used here.
            if(!String.IsNullOrWhiteSpace(path))
            {
                CalXML_Writer.WriteXMLString(path, apps, false);
            }
        }
    }

    /// <summary>
    /// This class contains the UI preferences for this app including window behavior
    /// </summary>
    public class Preferences	:	INotifyPropertyChanged
    {
        /// <summary>
        /// This function will contain the last workflow path used to open workflow.  It only applies
        /// if the MDD_Preferences.WorkflowLoadMode is set to AppWorkflowLoadModes.LoadLast
        /// </summary>
        private String	_LastWorkflowPath;

        /// <summary>
        /// This property will contain the current LastWorkflowPath.  See the documentation for the private
        /// field (_LastWorkflowPath) for more information
        /// </summary>
        [XmlAttribute]
        public	String	LastWorkflowPath
        {
            get{	return _LastWorkflowPath;	}
            set
            {
                if(_LastWorkflowPath	!=	value)
                {
                    _LastWorkflowPath	=	value;
                    OnPropertyChanged("LastWorkflowPath");
                }
            }
        }

        /// <summary>
        /// This property contains the last used path for saving the report
        /// </summary>
        private String	_LastReportPath;
        /// <summary>
        /// Call this function to get the last report save path
        /// </summary>
        [XmlAttribute]
        public	String	LastReportPath
        {
            get{	return _LastReportPath;	}
            set
            {
                if(_LastReportPath	!=	value)
                {
                    _LastReportPath	=	value;
                    OnPropertyChanged("LastReportPath");
                }
            }
        }

        /// <summary>
        /// Contains the XML serialized app language two character names
        /// </summary>
        [XmlAttribute("Language")]
        public	String	language
        {
            // This is an auto property with no change notice. A new language is only written when
            // some other change causes a save.
            get;
            set;
        }

        /// <summary>
        /// Call this function to set (or get) the first run workflow that was saved to disk.
        /// This value only applies if WorkflowLoadMode is set to AppWorkflowLoadModes.LoadFirstRunPath
        /// </summary>
        [XmlAttribute]
        public	String	FirstRunWorkflowPath
        {
            // This has no change notice, so it is only written with the next save caused by
            // another setting.
            get;
            set;
        }

        /// <summary>
        /// This value contains the specific path to workflow when WorkflowLoadMode is set
        /// to AppWorkflowLoadModes.LoadSpecificPath
        /// </summary>
        private String	_SpecificWorkflowPath;
        /// <summary>
        /// Call this function to get the specifi workflow path to load.  This path indicates the
        /// specific path to use on startup. It is observed only if WorkflowLoadMode is set to
        /// AppWorkflowLoadModes.LoadSpecificPath. Otherwise it is ignored.
        /// </summary>
        /// <param name="value"></param>
        public String	SpecificWorkflowPath
        {
            // Without an XmlAttribute this property is serialized as a child element, unlike the
            // neighbouring paths, which are attributes.
            get{	return _SpecificWorkflowPath;	}
            set
            {
                if(value	!=	_SpecificWorkflowPath)
                {
                    _SpecificWorkflowPath	=	value;
                    OnPropertyChanged("SpecificWorkflowPath");
                }
            }
        }


        /// <summary>
        /// Defines how workflow will be loaded when the app starts up
        /// </summary>
        private AppWorkflowLoadModes _WorkflowLoadMode;
        /// <summary>
        /// Call this function to set (or get) the mode in which the app should load the workflow on start up
        /// </summary>
        [XmlAttribute]
        public	AppWorkflowLoadModes	WorkflowLoadMode
        {
            get{	return _WorkflowLoadMode;	}
            set
            {
                if(value	!=	_WorkflowLoadMode)
                {
                    _WorkflowLoadMode	=	value;
                    OnPropertyChanged("WorkflowLoadMode");
                }
            }
        }



        /// <summary>
        /// Defines how reports will be loaded when the app starts up
        /// </summary>
        private AppWorkflowLoadModes _ReportLoadMode;
        /// <summary>
        /// Call this function to set (or get) the mode in which the app should load the report on start up
        /// </summary>
        [XmlAttribute]
        public	AppWorkflowLoadModes	ReportLoadMode
        {
            get{	return _ReportLoadMode;	}
            set
            {
                if(value	!=	_ReportLoadMode)
                {
                    _ReportLoadMode	=	value;
                    OnPropertyChanged("ReportLoadMode");
                }
            }
        }

        /// <summary>
        /// This value contains the specific path to report when ReportLoadMode is set
        /// to AppWorkflowLoadModes.LoadSpecificPath
        /// </summary>
        private String	_SpecificReportPath;
        /// <summary>
        /// Call this function to get the specifi report path to load.  This path indicates the
        /// specific path to use on startup. It is observed only if ReportLoadMode is set to
        /// AppWorkflowLoadModes.LoadSpecificPath. Otherwise it is ignored.
        /// </summary>
        /// <param name="value"></param>
        [XmlAttribute]
        public String	SpecificReportPath
        {
            get{	return _SpecificReportPath;	}
            set
            {
                if(value	!=	_SpecificReportPath)
                {
                    _SpecificReportPath	=	value;
                    OnPropertyChanged("SpecificReportPath");
                }
            }
        }
        /// <summary>
        /// Defines how app will appear on startup in a size sense (maximized, normal, etc)
        /// </summary>
        private WindowDisplayModes _StartUpWindowMode;
        /// <summary>
        /// Call this function to get (or set) how you would like the window to appear in a size sense.
        /// Maximized, normoal, etc.
        /// </summary>
        [XmlAttribute]
        public	WindowDisplayModes	StartUpWindowMode
        {
            get{	return _StartUpWindowMode;	}
            set
            {
                if(value	!=	_StartUpWindowMode)
                {
                    _StartUpWindowMode	=	value;
                    OnPropertyChanged("StartUpWindowMode");
                }
            }
        }



        /// <summary>
        /// This value controls whether CalMAN 5's first run logic has been applied. Invisible, but very important.
        /// </summary>
        [XmlAttribute]
        public  bool		FirstRun
        {
            // This has no change notice, so setting it alone does not cause AppSettings to save.
            get;
            set;
        }


        /// <summary>
        /// This value holds the setting for the right panel pinned state
        /// </summary>
        private	bool	_RightPanelPinned;
        /// <summary>
        /// Call this function to set (or get) the right panel pinned state
        /// </summary>
        [XmlAttribute("RightPanelPinned")]
        public bool	RightPanelPinned
        {
            get{	return _RightPanelPinned;	}
            set
            {
                if(_RightPanelPinned	!=	value)
                {
                    _RightPanelPinned	=	value;
                    OnPropertyChanged("RightPanelPinned");
                }
            }
        }
        /// <summary>
        /// This value holds the setting for the left panel pinned state
        /// </summary>
        private	bool	_LeftPanelPinned;
        /// <summary>
        /// Call this function to set (or get) the left panel pinned state
        /// </summary>
        [XmlAttribute("LeftPanelPinned")]
        public bool	LeftPanelPinned
        {
            get{	return _LeftPanelPinned;	}
            set
            {
                if(_LeftPanelPinned	!=	value)
                {
                    _LeftPanelPinned	=	value;
                    OnPropertyChanged("LeftPanelPinned");
                }
            }
        }

        /// <summary>
        /// Default value for _LeftPanelWidth
        /// </summary>
        private double _LeftPanelWidth		=	230.0;

        /// <summary>
        /// This property controls the width of the left panel
        /// </summary>
        [XmlAttribute("LeftPanelWidth")]
        public double LeftPanelWidth
        {
            // Unlike RightPanelWidth, this width has no upper limit.
            get{	return _LeftPanelWidth;	}
            set
            {
                if(_LeftPanelWidth	!=	value)
                {
                    _LeftPanelWidth	=	value;
                    OnPropertyChanged("LeftPanelWidth");
                }
            }
        }

        /// <summary>
        /// Default value for _RightPanelWidth
        /// </summary>
        private double _RightPanelWidth		=	230.0;


        /// <summary>
        /// Call this function to get/set the width of the right panel
        /// </summary>
        [XmlAttribute("RightPanelWidth")]
        public double RightPanelWidth
        {
            get{	return _RightPanelWidth;	}
            set
            {
                if(_RightPanelWidth	!=	value)
                {
                    // A width above 800 leaves the stored width unchanged; for example, 900 keeps
                    // the old value. Listeners are notified either way.
                    if(value	<=	800.0)
                    {//do not let the panel width grow over 800
                        _RightPanelWidth	=	value;
                    }
                    OnPropertyChanged("RightPanelWidth");
                }
            }
        }

        /// <summary>
        /// Default value for the _EnableKeyboardShortcuts field
        /// </summary>
        private bool _EnableKeyboardShortcuts	=	true;

        /// <summary>
        /// Call this function to get/set the EnableKeyboardShortcuts setting
        /// </summary>
        [XmlAttribute("EnableKeyboardShortcuts")]
        public bool EnableKeyboardShortcuts
        {
            get{	return _EnableKeyboardShortcuts;	}
            set
            {
                if(EnableKeyboardShortcuts	!=	value)
                {
                    _EnableKeyboardShortcuts	=	value;
                    OnPropertyChanged("EnableKeyboardShortcuts");
                }
            }
        }

        private	bool	_IsSoundEnabled;
        /// <summary>
        /// This has no XmlAttribute, so XmlSerializer writes it as a child element.
        /// </summary>
        public bool		IsSoundEnabled
        {
            get{	return _IsSoundEnabled;	}
            set
            {
                if(value	!=	_IsSoundEnabled)
                {
                    _IsSoundEnabled	=	value;
                    OnPropertyChanged("IsSoundEnabled");
                }
            }
        }

        private	bool	_ShowAdvancedWorkflow;
        [XmlAttribute]
        public bool		ShowAdvancedWorkflow
        {
            get{	return _ShowAdvancedWorkflow;	}
            set
            {
                if(_ShowAdvancedWorkflow	!=	value)
                {
                    _ShowAdvancedWorkflow	=	value;
                    OnPropertyChanged("ShowAdvancedWorkflow");
                }
            }
        }

        private	bool	_IsWorkflowExpanderOpen	=	true;
        [XmlAttribute]
        public bool		IsWorkflowExpanderOpen
        {
            get{	return _IsWorkflowExpanderOpen;	}
            set
            {
                if(_IsWorkflowExpanderOpen	!=	value)
                {
                    _IsWorkflowExpanderOpen	=	value;
                    OnPropertyChanged("IsWorkflowExpanderOpen");
                }
            }
        }
        private	bool	_IsChartExpanderOpen	=	true;
        /// <summary>
        /// contains the state of the is chart expander within the ui
        /// </summary>
        [XmlAttribute]
        public bool		IsChartExpanderOpen
        {
            get{	return _IsChartExpanderOpen;	}
            set
            {
                if(_IsChartExpanderOpen	!=	value)
                {
                    _IsChartExpanderOpen	=	value;
                    OnPropertyChanged("IsChartExpanderOpen");
                }
            }
        }

        private	bool	_IsToolsExpanderOpen;
        /// <summary>
        /// contains the state of the IsToolsExpanderOpen within the ui
        /// </summary>
        [XmlAttribute]
        public bool		IsToolsExpanderOpen
        {
            get{	return _IsToolsExpanderOpen;	}
            set
            {
                if(_IsToolsExpanderOpen	!=	value)
                {
                    _IsToolsExpanderOpen	=	value;
                    OnPropertyChanged("IsToolsExpanderOpen");
                }
            }
        }

        private	bool	_IsHardwareExpanderOpen;
        /// <summary>
        /// contains the state of the IsHardwareExpanderOpen within the ui
        /// </summary>
        [XmlAttribute]
        public bool		IsHardwareExpanderOpen
        {
            get{	return _IsHardwareExpanderOpen;	}
            set
            {
                if(_IsHardwareExpanderOpen	!=	value)
                {
                    _IsHardwareExpanderOpen	=	value;
                    OnPropertyChanged("IsHardwareExpanderOpen");
                }
            }
        }

        private	bool	_ShowIO_Status	=	true;
        [XmlAttribute]
        public bool		ShowIO_Status
        {
            get{	return _ShowIO_Status;	}
            set
            {
                if(value	!=	_ShowIO_Status)
                {
                    _ShowIO_Status	=	value;
                    OnPropertyChanged("ShowIO_Status");
                }
            }
        }

        /// <summary>
        /// Contains the SnapToGrid property
        /// </summary>
        private	bool	_SnapToGrid	=	true;

        /// <summary>
        /// Call this function to get (or set) the SnapToGrid property
        /// </summary>
        [XmlAttribute]
        public bool		SnapToGrid
        {
            get{	return _SnapToGrid;	}
            set
            {
                if(SnapToGrid	!=	value)
                {
                    _SnapToGrid	=	value;
                    OnPropertyChanged("SnapToGrid");
                }
            }
        }


        /// <summary>
        /// Defines the snap value
        /// </summary>
        private int _SnapSize	=	5;

        /// <summary>
        /// Call this function to get/set the snap size value
        /// </summary>
        [XmlAttribute]
        public int SnapSize
        {
            get{	return _SnapSize;	}
            set
            {
                if(_SnapSize	!=	value)
                {
                    _SnapSize	=	value;
                    OnPropertyChanged("SnapSize");
                }
            }
        }

        /// <summary>
        /// Contains the DB definition selection in the database options
        /// </summary>
        private	String	_SelectedDB_Definition;

        /// <summary>
        /// Call this function to get/set the database defintion;
        /// </summary>
        [XmlAttribute]
        public String	SelectedDB_Definition
        {
            get{	return _SelectedDB_Definition;	}
            set
            {
                if(value	!=	_SelectedDB_Definition)
                {
                    _SelectedDB_Definition	=	value;
                    OnPropertyChanged("SelectedDB_Definition");
                }
            }
        }
        /// <summary>
        /// Contains whether patterns are expanded
        /// </summary>
        private	bool	_ExpandPatterns	=	true;

        /// <summary>
        /// Call this function to get/set whether patterns are expanded
        /// </summary>
        [XmlAttribute]
        public bool		ExpandPatterns
        {
            get{	return _ExpandPatterns;	}
            set
            {
                if(value	!=	_ExpandPatterns)
                {
                    _ExpandPatterns	=	value;
                    OnPropertyChanged("ExpandPatterns");
                }
            }
        }


        /// <summary>
        /// This property contains the options for the color space used by the app
        /// </summary>
        private AppColorspaceSettings _UI_OptionsSource		=	new AppColorspaceSettings();
        /// <summary>
        /// Call this function to get/set the options for the defining how the colors *should* appear
        /// on the UI
        /// </summary>
        [XmlElement]
        public AppColorspaceSettings	UI_OptionsSource
        {
            get{	return _UI_OptionsSource;	}
            set
            {
                // This is a reference comparison. The new value must not be null, since it is
                // subscribed to immediately. Changes inside it are forwarded as "Updated".
                if(_UI_OptionsSource	!=	value)
                {
                    if(_UI_OptionsSource	!=	null)
                    {
                        _UI_OptionsSource.PropertyChanged	-=
                            ChildSettingsUpdated;
                    }
                    _UI_OptionsSource	=	value;
                    _UI_OptionsSource.PropertyChanged	+=
                        ChildSettingsUpdated;
                    OnPropertyChanged("UI_OptionsSource");
                }
            }
        }

        /// <summary>
        /// Contains the XML definition of data export settings
        /// </summary>
        private XML_DataExportSettings	_DataExport			=	new XML_DataExportSettings();
        /// <summary>
        /// Call this function to get/set the data exporting settings
        /// </summary>
        [XmlElement]
        public	XML_DataExportSettings	DataExport
        {
            get{	return _DataExport;	}
            set
            {
                // This setter does not subscribe to the object, so only replacing it raises a
                // change.
                if(_DataExport	!=	value)
                {
                    _DataExport	=	value;
                    OnPropertyChanged("DataExport");
                }
            }
        }

        /// <summary>
        /// Call this function to get (or set) whether or not the window is maximized
        /// </summary>
        private	WindowState	_StartUpWindowState;
        /// <summary>
        /// Call this function to get/(or set) the start up window state
        /// </summary>
        [XmlAttribute]
        public	WindowState	StartUpWindowState
        {
            get{	return _StartUpWindowState;	}
            set
            {
                // Minimized is refused and the previous state is kept, so the window is never
                // stored as starting minimized.
                if(value	!=	_StartUpWindowState	&&
                    value	!=	WindowState.Minimized)
                {
                    _StartUpWindowState	=	value;
                    OnPropertyChanged("StartUpWindowState");
                }
            }
        }
        /// <summary>
        /// Call this function to get/(or set) the start up window width
        /// NOTE: THIS setting is ignored if the window mode is maximized. It is used
        /// to restore the window back to it's pre maximized state
        /// </summary>
        private double _StartUpWidth		=	1000;

        /// <summary>
        /// Call this function to get/(or set) the start up width for the window
        /// NOTE: THIS setting is ignored if the window mode is maximized.
        /// </summary>
        /// <returns></returns>
        [XmlAttribute]
        public	double		StartUpWidth
        {
            // The defaults give a 1000 by 700 window at left 40, top 40.
            get{	return _StartUpWidth;	}
            set
            {
                if(value	!=	_StartUpWidth)
                {
                    _StartUpWidth	=	value;
                    OnPropertyChanged("StartUpWidth");
                }
            }
        }
        /// <summary>
        /// Call this function to get/(or set) the start up window height
        /// NOTE: THIS setting is ignored if the window mode is maximized.  It is used
        /// to restore the window back to it's pre maximized state
        /// </summary>
        private double _StartUpHeight		=	700;

        /// <summary>
        /// Call this function to get/(or set) the start up height for the window
        /// NOTE: THIS setting is ignored if the window mode is maximized.
        /// </summary>
        [XmlAttribute]
        public	double		StartUpHeight
        {
            get{	return _StartUpHeight;	}
            set
            {
                if(value	!=	_StartUpHeight)
                {
                    _StartUpHeight	=	value;
                    OnPropertyChanged("StartUpHeight");
                }
            }
        }
        /// <summary>
        /// Call this function to get/(or set) the start up window left
        /// NOTE: THIS setting is ignored if the window mode is maximized
        /// </summary>
        private double _StartUpLeft		=	40;

        /// <summary>
        /// Call this function to get/(or set) the start up left for the window
        /// NOTE: THIS setting is ignored if the window mode is maximized.
        /// </summary>
        [XmlAttribute]
        public	double		StartUpLeft
        {
            get{	return _StartUpLeft;	}
            set
            {
                if(value	!=	_StartUpLeft)
                {
                    _StartUpLeft	=	value;
                    OnPropertyChanged("StartUpLeft");
                }
            }
        }
        /// <summary>
        /// Call this function to get/(or set) the start up window top
        /// NOTE: THIS setting is ignored if the window mode is maximized
        /// </summary>
        private double _StartUpTop			=	40;

        /// <summary>
        /// Call this function to get/(or set) the start up top for the window
        /// NOTE: THIS setting is ignored if the window mode is maximized.
        /// </summary>
        [XmlAttribute]
        public	double		StartUpTop
        {
            get{	return _StartUpTop;	}
            set
            {
                if(value	!=	_StartUpTop)
                {
                    _StartUpTop	=	value;
                    OnPropertyChanged("StartUpTop");
                }
            }
        }
        /// <summary>
        /// Contains the last meter search mask value sent to the last connect meter search
        /// </summary>
        private int _LastMeterSearchMask	=	1073741824;
        /// <summary>
        /// Call this function to get the last meter window mask
        /// </summary>
        [XmlAttribute]
        public int	LastMeterSearchMask
        {
            get{	return _LastMeterSearchMask;	}
            set
            {
                if(value	!=	_LastMeterSearchMask)
                {
                    _LastMeterSearchMask	=	value;
                    OnPropertyChanged("LastMeterSearchMask");
                }
            }
        }
        private	int	_LastMeterComPortSearch;
        /// <summary>
        /// Call this function to get/set the last meter custom com port mask
        /// </summary>
        [XmlAttribute]
        public int		LastMeterComPortSearch
        {
            get{	return _LastMeterComPortSearch;	}
            set
            {
                if(value	!=	_LastMeterComPortSearch)
                {
                    _LastMeterComPortSearch	=	value;
                    OnPropertyChanged("LastMeterComPortSearch");
                }
            }
        }

        /// <summary>
        /// Contains whether hardware is reconnected on startup
        /// </summary>
        private	bool	_ReconnectHardwareOnStartup	=	true;
        /// <summary>
        /// Call this function to get/set whether hardware is reconnected on startup
        /// </summary>
        [XmlAttribute]
        public bool		ReconnectHardwareOnStartup
        {
            get{	return _ReconnectHardwareOnStartup;	}
            set
            {
                if(value	!=	_ReconnectHardwareOnStartup)
                {
                    _ReconnectHardwareOnStartup	=	value;
                    OnPropertyChanged("ReconnectHardwareOnStartup");
                }
            }
        }

        /// <summary>
        /// AppSettings subscribes here to save the file. Preferences itself never writes to disk.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Call this function to lock the snap to grid to off since it implimentation specific
        /// </summary>
        public	void	PauseSnapToGrid()
        {
            // Pauses do not nest: a second call without ResumeSnapToGrid records false as the
            // value to restore. The field is written directly, so the pause raises no change and
            // causes no save.
            isPaused		=	true;
            oldSnapSetting	=	SnapToGrid;
            //bypass event system
            _SnapToGrid		=	false;
        }
        /// <summary>
        /// Call this function to restore user preference to the snap to grid setting
        /// </summary>
        public	void	ResumeSnapToGrid()
        {
            // Does nothing unless paused, so an unmatched resume leaves the setting alone.
            if(isPaused)
            {//restore the setting
                //bypass event system
                _SnapToGrid	=	oldSnapSetting;
                isPaused	=	false;
            }
        }
        /// <summary>
        /// Indicates that the snap to grid setting is in a locked state
        /// </summary>
        private bool isPaused		=	false;
        /// <summary>
        /// Used only to save the previous snap to grid value when the snap to grid setting is paused
        /// </summary>
        private	bool	oldSnapSetting;

        /// <summary>
        /// This function is called any time the childsettings are updated to guide the main ui to save the settings to file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChildSettingsUpdated(object sender, PropertyChangedEventArgs e)
        {
            // Any change in the colour settings is forwarded under the name "Updated", so the
            // owning AppSettings saves.
            OnPropertyChanged("Updated");
        }

        /// <summary>
        /// Called anytime a setting changes.  Listeners of this event save the
        /// settings file to account for that settings change
        /// </summary>
        /// <param name="propertyName"></param>
        private void OnPropertyChanged(String propertyName)
        {
            // This only notifies. Saving happens in AppSettings through its subscription.
            if(PropertyChanged	!=	null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }


}
