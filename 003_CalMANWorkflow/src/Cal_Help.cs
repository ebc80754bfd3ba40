/*
 * Reads the help URL and the topic-file path from the loader's XML node table, parses the topic
 * list from that file once, and then opens the help system through CSH_API, either generally or at
 * a given topic ID.
 */
using System;

using CalAppPlatform;
using RoboHelpAPI;

namespace CalMAN_Workflow
{
    public class Cal_Help
    {
        public HelpTopic[] HelpTopics { get; private set; }

        private String helpURL;

        private CSH_API Help;



        public Cal_Help( ILoaderPaths loaderFileInfo)
            : base()
        {
            this.helpURL = loaderFileInfo.AllXmlNodes["HelpURL"];
            this.Help = new CSH_API();

            this.HelpTopics = HelpTopic.GetHelpTopics(loaderFileInfo.AllXmlNodes["HelpTopicFile"]);
        }

        public void OpenHelp()
        {
            Help.RH_ShowWinHelp(null, helpURL, 2, 0);
            
        }

        /// <summary>
        /// The topic ID is passed straight through; no check is made against HelpTopics.
        /// </summary>
        public void OpenHelpTopic(int topicID)
        {
            Help.RH_ShowWinHelp(null, helpURL, 1, topicID);
            
        }

    }
}
