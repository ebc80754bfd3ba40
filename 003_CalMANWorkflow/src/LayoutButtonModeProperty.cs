using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Which of the standard toolbar buttons a layout shows.
    /// </summary>
    public class LayoutButtonModeProperty : PropertiesControlVM
    {
        public const string LayoutButtonMode_Key = "LayoutButtonMode";

        public LayoutButtonModeProperty()
        {
            DisplayName = Localizer.LOC("HIDE_DEFAULT_BUTTONS");
        }

        private LayoutButtonModes _ButtonMode = LayoutButtonModes.Toolbar_Full;
        public LayoutButtonModes ButtonMode
        {
            get { return _ButtonMode; }
            set
            {
                if (_ButtonMode != value)
                {
                    _ButtonMode = value;
                    OnPropertyChanged("ButtonMode");
                }
            }
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
            ChildWindowSavedProperty node;
            LayoutButtonModes mode;
            if (restoreData != null && restoreData.Properties.TryFindNode(LayoutButtonMode_Key, out node) && AppUtility.EnumTryParse(node.Value, out mode))
            {
                ButtonMode = mode;
            }
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            saveData.Properties.AddNode(LayoutButtonMode_Key, ButtonMode.ToString());
        }
    }
}
