using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Numbered help topic read from a help header file; equality and hashing depend only on
    /// TopicID.
    /// </summary>
    public class HelpTopic
    {
        public int TopicID { get; private set; }
		public string TopicName { get; private set; }

        protected HelpTopic(int ID, string Name)
        {
            this.TopicID = ID;
            this.TopicName = Name;
        }
        
		/// <summary>
		/// If the objects are equal to eachother, then they are equal.
		/// </summary>
		public static bool operator ==(HelpTopic lhObj, HelpTopic rhObj)
		{
			// Casting to Object avoids calling this operator recursively; two nulls are equal, and
			// null never equals a topic.
			if ((Object)lhObj == null || (Object)rhObj == null)
			{
				return (Object)lhObj == (Object)rhObj;
			}

			return lhObj.TopicID == rhObj.TopicID;
		}

		/// <summary>
		/// If the objects do not have logically equal member values, they are not equal to each other.
		/// </summary>
		public static bool operator !=(HelpTopic lhObj, HelpTopic rhObj)
		{
			return !(lhObj == rhObj);
		}

        public override int GetHashCode()
        {
            return TopicID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return (this == obj as HelpTopic);
        }

        public override string ToString()
        {
            return TopicName + " - " + TopicID;
        }

        /// <summary>
        /// A missing file gives an empty array; lines that fail to parse are skipped.
        /// </summary>
        public static HelpTopic[] GetHelpTopics(string helpFilePath)
        {
            List<HelpTopic> topics = new List<HelpTopic>();
            if (File.Exists(helpFilePath))
            {
                using (StreamReader fileReader = File.OpenText(helpFilePath))
                {
                    string currentLine = fileReader.ReadLine();
                    while(currentLine != null)
                    {
                        HelpTopic aTopic;
                        if (TryParse_hFile(currentLine, out aTopic))
                        {
                            topics.Add(aTopic);
                        }
                        currentLine = fileReader.ReadLine();
                    }
                }
            }
            return topics.ToArray();
        }
        private static bool TryParse_hFile(string line, out HelpTopic newTopic)
        {
            newTopic = null;

            //remove the non-data, leaving just the data in the string
            line = line.Replace("#define ", "");

            //There is only one element for spliting, but I am making it an array and using the strict version as a precaution
            string[] elements = line.Split(new char[] { '\t' });
            // Expects "#define NAME<TAB>ID"; space-separated lines, extra tabs or a trailing
            // comment give more or fewer parts and are skipped.
            if (elements.Length == 2)
            {
                string strName = elements[0];
                int intID;
                if(int.TryParse(elements[1], out intID))
                {
                    // Underscores become spaces for display, so "Color_Checker\t12" gives "Color
                    // Checker" with ID 12.
                    newTopic = new HelpTopic(intID, strName.Replace("_", " "));
                    return true;
                }
            }
            return false;
        }
    }
}
