using System.Linq;
using CalMAN_Workflow;

namespace CalUI
{
    /// <summary>
    /// The help topics of the preference panels, found by name in the help topic file; 0 (no
    /// particular topic) when the file does not name one.
    /// </summary>
    public static class HelpPaths
    {
        public static int PrefsAdvancedTooltip { get { return TopicID("PrefsAdvancedTooltip"); } }
        public static int PrefsAppColorTooltip { get { return TopicID("PrefsAppColorTooltip"); } }
        public static int PrefsAppTooltip { get { return TopicID("PrefsAppTooltip"); } }
        public static int PrefsBasicTooltip { get { return TopicID("PrefsBasicTooltip"); } }

        private static int TopicID(string topicName)
        {
            HelpTopic topic = CalAppContext.RoboHelp.HelpTopics.FirstOrDefault(item => item.TopicName == topicName);
            return topic == null ? 0 : topic.TopicID;
        }
    }
}
