/*
 * Holds a change-notifying copy of a workstation's name, description and display grid size for
 * report field lookup, built from an XML record or from any IWorkstation. Setters raise
 * PropertyChanged only when the value changes. Through the workstation interface the object cannot
 * be edited: AddDisplay and RemoveDisplay throw NotSupportedException, and SaveChanges returns
 * false. Rows, Cols, Displays and AuxData have private setters. Report code reads values by name
 * through PropertyNames and GetPropertyValue, which reflects over this object.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using CalBinding;
using Cal.CalDB;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    public class Workstation_ReportSource : IWorkstation, ICalDataSourceProvider, INotifyPropertyChanged
    {
        /// <summary>
        /// Copies the name, the description and the grid size from the XML record.
        /// </summary>
        public Workstation_ReportSource(Workstation_XML source)
        {
            Name = source.Name;
            Description = source.Description;
            Rows = source.Rows;
            Cols = source.Cols;
        }

        /// <summary>
        /// Copies the same values from any IWorkstation, plus its AuxData reference.
        /// </summary>
        public Workstation_ReportSource(IWorkstation source)
        {
            Name = source.Name;
            Description = source.Description;
            AuxData = source.AuxData;
            Rows = source.Rows;
            Cols = source.Cols;
        }


        string _Name;
        public string Name
        {
            get { return _Name; }
            set
            {
                if (value != _Name)
                {
                    _Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        string _Description;
        public string Description
        {
            get { return _Description; }
            set
            {
                if (value != _Description)
                {
                    _Description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        ReadOnlyCollection<IDisplays> _Displays;
        public ReadOnlyCollection<IDisplays> Displays
        {
            get { return _Displays; }
            private set
            {
                if (value != _Displays)
                {
                    _Displays = value;
                    OnPropertyChanged("Displays");
                }
            }
        }
        string _CalibrationTarget;
        public string CalibrationTarget
        {
            get { return _CalibrationTarget; }
            set
            {
                if (value != _CalibrationTarget)
                {
                    _CalibrationTarget = value;
                    OnPropertyChanged("CalibrationTarget");
                }
            }
        }
        IDisplays _SelectedDisplay;
        /// <summary>
        /// Compared by reference, so a different IDisplays object with equal values still raises
        /// the event.
        /// </summary>
        public IDisplays SelectedDisplay
        {
            get { return _SelectedDisplay; }
            set
            {
                if (value != _SelectedDisplay)
                {
                    _SelectedDisplay = value;
                    OnPropertyChanged("SelectedDisplay");
                }
            }
        }

        /// <summary>
        /// Rows and Cols change only in the constructors and raise no change event.
        /// </summary>
        public int Rows
        {
            get;
            private set;
        }

        public int Cols
        {
            get;
            private set;
        }

        #region IWorkstation Members

        /// <summary>
        /// Always throws NotSupportedException, so the display list cannot be edited through this
        /// object.
        /// </summary>
        public bool RemoveDisplay(IDisplays oldDisplay)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IReadOnlyDataObject Members

        /// <summary>
        /// Always reports that nothing was saved.
        /// </summary>
        public bool SaveChanges()
        {
            return false;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The delegate is copied to a local so that a concurrent unsubscribe cannot leave a null
        /// to invoke.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        #endregion

        #region ICalDataSourceProvider Members

        public string[] PropertyNames
        {
            get { return CalDB_PropertyNames.WorkstationNames; }
        }

        /// <summary>
        /// Resolves the name by reflection over this object through FieldValueReflectorProperty.
        /// </summary>
        public IFieldValue GetPropertyValue(string propertyName)
        {
            return FieldValueReflectorProperty.GetPropertyValue(this, propertyName);
        }

        #endregion

        #region IWorkstation Members

        /// <summary>
        /// Always throws NotSupportedException; no display is created.
        /// </summary>
        public IDisplays AddDisplay(string manufacturer, string model, string serial, string notes, int col, int row)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IWorkstation Members


        public WorkstationAuxData AuxData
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
