using System.Linq;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The help topic a layout opens.
    /// </summary>
    public class LayoutHelpSelectorProperty : PropertiesControlVM
    {
        private const string HELP_TOPIC_KEY = "LayoutHelpTopic";

        public HelpTopic[] HelpTopics { get; private set; }

        public LayoutHelpSelectorProperty(Cal_Help help)
        {
            DisplayName = Localizer.LOC("LAYOUT_HELP");
            HelpTopics = help != null ? help.HelpTopics : new HelpTopic[0];
        }

        private HelpTopic _SelectedTopic;
        public HelpTopic SelectedTopic
        {
            get { return _SelectedTopic; }
            set
            {
                if (_SelectedTopic != value)
                {
                    _SelectedTopic = value;
                    OnPropertyChanged("SelectedTopic");
                }
            }
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
            ChildWindowSavedProperty node;
            int topicID;
            if (restoreData != null && restoreData.Properties.TryFindNode(HELP_TOPIC_KEY, out node) && int.TryParse(node.Value, out topicID))
            {
                SelectedTopic = HelpTopics.FirstOrDefault(topic => topic.TopicID == topicID);
            }
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            if (SelectedTopic != null)
            {
                saveData.Properties.AddNode(HELP_TOPIC_KEY, SelectedTopic.TopicID.ToString());
            }
        }
    }
}
