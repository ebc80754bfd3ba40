using System.Collections.Generic;
using System.Linq;
using CalBinding;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The display controls a panel shows: those of its DisplayControlWrapper less the ones the
    /// user hid. The hidden names are saved with the panel.
    /// </summary>
    public class DDC_FilteredList : SimpleDependencyObject
    {
        private const string HIDDEN_KEY = "DDC_HiddenControls";

        public DisplayControlWrapper Controls { get; private set; }

        public List<string> HiddenControls { get; private set; }

        public DDC_FilteredList(DisplayControlWrapper controls)
        {
            Controls = controls;
            HiddenControls = new List<string>();
        }

        public void LoadSettings(ChildWindowSaved restoreData)
        {
            ChildWindowSavedProperty node;
            if (restoreData != null && restoreData.Properties.TryFindNode(HIDDEN_KEY, out node) && !string.IsNullOrEmpty(node.Value))
            {
                HiddenControls = node.Value.Split(';').Where(name => name.Length > 0).ToList();
                OnPropertyChanged("HiddenControls");
            }
        }

        public void SaveSettings(ChildWindowSaved saveData)
        {
            saveData.Properties.Add(new ChildWindowSavedProperty(HIDDEN_KEY, string.Join(";", HiddenControls)));
        }
    }
}
