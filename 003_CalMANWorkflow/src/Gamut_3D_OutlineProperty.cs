namespace CalMAN_Workflow
{
    /// <summary>
    /// Whether the 3D gamut chart draws the outline of the target gamut; on by default.
    /// </summary>
    public class Gamut_3D_OutlineProperty : PropertiesControlVM
    {
        private const string OUTLINE_KEY = "Gamut3DOutline";

        public Gamut_3D_OutlineProperty()
        {
            this.DisplayOrder = 3;
        }

        private bool _ShowOutline = true;
        public bool ShowOutline
        {
            get { return _ShowOutline; }
            set
            {
                if (_ShowOutline != value)
                {
                    _ShowOutline = value;
                    OnPropertyChanged("ShowOutline");
                }
            }
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
            ChildWindowSavedProperty node;
            bool saved;
            if (restoreData != null && restoreData.Properties.TryFindNode(OUTLINE_KEY, out node) && bool.TryParse(node.Value, out saved))
            {
                ShowOutline = saved;
            }
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            saveData.Properties.Add(new ChildWindowSavedProperty(OUTLINE_KEY, ShowOutline.ToString()));
        }
    }
}
