namespace CalMAN_Workflow
{
    /// <summary>
    /// Locks an element's panels in place.
    /// </summary>
    public class LockPositionProperty : PropertiesControlVM, ILockerProperty
    {
        private const string LOCKED_KEY = "IsLocked";

        public WorkflowBase ParentWorkflow { get; private set; }

        public LockPositionProperty(WorkflowBase parentWorkflow)
        {
            ParentWorkflow = parentWorkflow;
            DisplayName = CalAppPlatform.Localizer.LOC("LOCK_POSITION");
        }

        private bool _IsLocked;
        public bool IsLocked
        {
            get { return _IsLocked; }
            set
            {
                if (_IsLocked != value)
                {
                    _IsLocked = value;
                    OnPropertyChanged("IsLocked");
                }
            }
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
            ChildWindowSavedProperty node;
            bool locked;
            if (restoreData != null && restoreData.Properties.TryFindNode(LOCKED_KEY, out node) && bool.TryParse(node.Value, out locked))
            {
                IsLocked = locked;
            }
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            saveData.Properties.AddNode(LOCKED_KEY, IsLocked.ToString());
        }
    }
}
