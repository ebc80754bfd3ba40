namespace CalMAN_Workflow
{
    /// <summary>
    /// The label text a panel shows beside its content (the pass/fail panel's caption).
    /// </summary>
    public class LabelProperty : PropertiesControlVM
    {
        public const string LabelProp_Key = "Label";

        public LabelProperty()
        {
            this.DisplayOrder = 0;
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
            if (restoreData != null)
            {
                ChildWindowSavedProperty labelProp = restoreData.Properties.FindNode(LabelProp_Key);
                if (labelProp != null)
                {
                    this.Label = labelProp.Value;
                }
            }
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            saveData.Properties.Add(new ChildWindowSavedProperty(LabelProp_Key, this.Label));
        }

        private string _Label;
        public string Label
        {
            get { return this._Label; }
            set
            {
                if (this._Label != value)
                {
                    this._Label = value;
                    this.OnPropertyChanged("Label");
                }
            }
        }
    }
}
