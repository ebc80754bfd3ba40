using System.Collections.Generic;
using CalBinding;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Base of the editable settings of a panel or workflow element. Each one restores itself
    /// from, and saves itself into, the panel's saved properties; DisplayOrder sorts the editors.
    /// </summary>
    public abstract class PropertiesControlVM : SimpleDependencyObject
    {
        private string _DisplayName;
        public string DisplayName
        {
            get { return _DisplayName; }
            set
            {
                if (_DisplayName != value)
                {
                    _DisplayName = value;
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        private int _DisplayOrder = 100;
        public int DisplayOrder
        {
            get { return _DisplayOrder; }
            set
            {
                if (_DisplayOrder != value)
                {
                    _DisplayOrder = value;
                    OnPropertyChanged("DisplayOrder");
                }
            }
        }

        public virtual void RestoreData(ChildWindowSaved restoreData)
        {
        }

        public virtual void SaveData(ChildWindowSaved saveData)
        {
        }

        /// <summary>
        /// Restores from a bare property list (workflow elements save no panel around it).
        /// </summary>
        public void RestoreData(List<ChildWindowSavedProperty> restoreData)
        {
            if (restoreData != null)
            {
                RestoreData(new ChildWindowSaved() { Properties = restoreData });
            }
        }

        public void SaveData(List<ChildWindowSavedProperty> saveData)
        {
            ChildWindowSaved holder = new ChildWindowSaved() { Properties = saveData };
            SaveData(holder);
        }
    }
}
