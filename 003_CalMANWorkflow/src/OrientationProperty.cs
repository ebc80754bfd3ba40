using System;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Whether a panel lays its rows out horizontally or vertically; horizontal by default.
    /// </summary>
    public class OrientationProperty : PropertiesControlVM
    {
        private const string ORIENTATION_KEY = "Orientation";

        public OrientationProperty(ChildWindowSaved restoreData)
        {
            this.DisplayOrder = 1;
            RestoreData(restoreData);
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
            ChildWindowSavedProperty node;
            Orientation saved;
            if (restoreData != null && restoreData.Properties.TryFindNode(ORIENTATION_KEY, out node) && Enum.TryParse(node.Value, out saved))
            {
                SelectedOrientation = saved;
            }
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            saveData.Properties.Add(new ChildWindowSavedProperty(ORIENTATION_KEY, SelectedOrientation.ToString()));
        }

        private Orientation _SelectedOrientation = Orientation.Horizontal;
        public Orientation SelectedOrientation
        {
            get { return _SelectedOrientation; }
            set
            {
                if (_SelectedOrientation != value)
                {
                    _SelectedOrientation = value;
                    OnPropertyChanged("SelectedOrientation");
                }
            }
        }
    }
}
