/*
 * Holds a change-notifying copy of a display's manufacturer, model, serial, notes and grid
 * position, taken from an XML record or from any IDisplays, so that report code can read it by
 * field name. Setters raise PropertyChanged only when the value really differs. The setters of
 * Model, Serial, Row and Col also raise it for Name, because Name is built from those four. Report
 * code finds fields through PropertyNames and reads them with GetPropertyValue, which reads the
 * named property by reflection. The save and state queries all return false.
 */
using System.ComponentModel;
using CalBinding;
using Cal.CalDB;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    public class Display_ReportSource : IDisplays, ICalDataSourceProvider, INotifyPropertyChanged
    {
        /// <summary>
        /// Copies the six display values from the XML record. Events raised by the setters here
        /// reach no handler, since none can be attached before construction ends.
        /// </summary>
        public Display_ReportSource(Display_XML source)
        {
            Manufacturer = source.Manufacturer;
            Model = source.Model;
            Serial = source.Serial;
            Notes = source.Notes;
            Row = source.Row;
            Col = source.Col;
        }

        /// <summary>
        /// Copies the same six values from any IDisplays, so the copy no longer depends on the
        /// source object afterwards.
        /// </summary>
        public Display_ReportSource(IDisplays source)
        {
            Manufacturer = source.Manufacturer;
            Model = source.Model;
            Serial = source.Serial;
            Notes = source.Notes;
            Row = source.Row;
            Col = source.Col;
        }

        /// <summary>
        /// Built from Model, Serial, Col and Row in that order: model "M1", serial "42", column 2
        /// and row 3 give "M1 42 - 2,3".
        /// </summary>
        public string Name
        {
            get
            {
                return string.Format("{0} {1} - {2},{3}", Model, Serial, Col, Row);
            }
        }

        string _Manufacturer;
        public string Manufacturer
        {
            get { return _Manufacturer; }
            set
            {
                // An equal value raises no event, so rebinding the same value does not cause a
                // refresh.
                if (value != _Manufacturer)
                {
                    _Manufacturer = value;
                    OnPropertyChanged("Manufacturer");
                }
            }
        }
        string _Model;
        public string Model
        {
            get { return _Model; }
            set
            {
                if (value != _Model)
                {
                    _Model = value;
                    OnPropertyChanged("Model");
                    // Name depends on Model, so bindings to Name are notified as well.
                    OnPropertyChanged("Name");
                }
            }
        }
        string _Serial;
        public string Serial
        {
            get { return _Serial; }
            set
            {
                if (value != _Serial)
                {
                    _Serial = value;
                    OnPropertyChanged("Serial");
                    OnPropertyChanged("Name");
                }
            }
        }
        string _Notes;
        public string Notes
        {
            get { return _Notes; }
            set
            {
                if (value != _Notes)
                {
                    _Notes = value;
                    OnPropertyChanged("Notes");
                }
            }
        }
        string _ConnectXML;
        public string ConnectXML
        {
            get { return _ConnectXML; }
            set
            {
                if (value != _ConnectXML)
                {
                    _ConnectXML = value;
                    OnPropertyChanged("ConnectXML");
                }
            }
        }
        int _Row;
        public int Row
        {
            get { return _Row; }
            set
            {
                if (value != _Row)
                {
                    _Row = value;
                    OnPropertyChanged("Row");
                    // Row is part of Name, so Name is re-announced too, the same as for Model,
                    // Serial and Col.
                    OnPropertyChanged("Name");
                }
            }
        }
        int _Col;
        public int Col
        {
            get { return _Col; }
            set
            {
                if (value != _Col)
                {
                    _Col = value;
                    OnPropertyChanged("Col");
                    OnPropertyChanged("Name");
                }
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // The delegate is copied to a local first, so a handler removed on another thread
            // between the null check and the call cannot lead to invoking null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #region IDisplays Members

        /// <summary>
        /// Always reports that nothing was saved, whatever has been set on this copy.
        /// </summary>
        public bool SaveChanges()
        {
            return false;
        }

        #endregion

        #region ICalDataSourceProvider Members

        public string[] PropertyNames
        {
            get { return CalDB_PropertyNames.DisplayNames; }
        }

        /// <summary>
        /// Resolves propertyName by reflection over this object through
        /// FieldValueReflectorProperty. The names are expected to come from PropertyNames.
        /// </summary>
        public IFieldValue GetPropertyValue(string propertyName)
        {
            return FieldValueReflectorProperty.GetPropertyValue(this, propertyName);
        }

        #endregion

        #region IDisplays Members


        public DisplayAuxData AuxData
        {
            get;
            private set;
        }

        #endregion

        #region IReadOnlyDataObject Members

        /// <summary>
        /// Both state queries return false for every instance.
        /// </summary>
        public bool IsDefault()
        {
            return false;
        }

        public bool IsRemovable()
        {
            return false;
        }
        #endregion
    }
}
