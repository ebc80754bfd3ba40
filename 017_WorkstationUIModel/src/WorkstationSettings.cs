/*
 * Holds three on/off workstation settings that notify listeners and save themselves. Each setter
 * acts only when the value changes: it stores the value, raises PropertyChanged with the
 * property's name, then writes the whole object to SavePath as XML.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using CalAppPlatform;

namespace WorkstationUI_Model
{
    public class WorkstationSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults: CMS_Enabled and ShowMessageAgain start true, and UseExpert starts false.
        /// </summary>
        private bool _CMS_Enabled = true;
        private bool _UseExpert;
        private bool _ShowMessageAgain = true;

        public event PropertyChangedEventHandler PropertyChanged;

        [XmlElement]
        public bool UseExpert
        {
            get { return _UseExpert; }
            set
            {
                // Skipping an unchanged value avoids a needless event and disk write.
                if (_UseExpert != value)
                {
                    _UseExpert = value;
                    OnPropertyChanged("UseExpert");
                    Save();
                }
            }
        }

        [XmlElement]
        public bool CMS_Enabled
        {
            get { return _CMS_Enabled; }
            set
            {
                if (_CMS_Enabled != value)
                {
                    _CMS_Enabled = value;
                    OnPropertyChanged("CMS_Enabled");
                    Save();
                }
            }
        }

        public bool ShowMessageAgain
        {
            get { return _ShowMessageAgain; }
            set
            {
                if (value != _ShowMessageAgain)
                {
                    _ShowMessageAgain = value;
                    OnPropertyChanged("ShowMessageAgain");
                    Save();
                }
            }
        }

        /// <summary>
        /// Kept out of the XML; until it holds a non-blank path, changes stay in memory only.
        /// </summary>
        [XmlIgnore] public string SavePath { get; set; }

        private void Save()
        {
            if (!string.IsNullOrWhiteSpace(SavePath)) CalXML_Writer.WriteXMLString(SavePath, this, true);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Copying to a local keeps the null check and the call on the same delegate if a
            // listener unsubscribes in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
