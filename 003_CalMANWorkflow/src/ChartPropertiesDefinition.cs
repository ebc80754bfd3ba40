/*
 * Reads a list of chart property entries from an XML file. Each entry maps an icon image name, an
 * EngUS text and a help document name to XML attributes, and its Defaults element to a
 * ChildWindowSaved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Xml.Serialization;

namespace CalMAN_Workflow
{
    public class ChartPropertiesDefinition	:	INotifyPropertyChanged
    {
        [XmlAttribute("IconImage")]
        public string	iconimage
        {
            get;
            set;
        }
        [XmlAttribute("EngUS")]
        public string	engus
        {
            get;
            set;
        }
        [XmlElement("Defaults")]
        public ChildWindowSaved defaults
        {
            get;
            set;
        }
        [XmlAttribute("HelpDoc")]
        public String	helpdoc
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the deserialized list. XmlSerializer expects the standard List&lt;T&gt; root
        /// element, ArrayOfChartPropertiesDefinition. The using block closes the reader even when
        /// deserialization throws. A deserialization error is rethrown as an Exception whose
        /// message is the file path, with the original as the inner exception. Errors from opening
        /// the file happen outside the try and are not wrapped.
        /// </summary>
        public static List<ChartPropertiesDefinition>	ReadInXML(String	file)
        {
            List<ChartPropertiesDefinition>	temp;
            using (TextReader reader = new StreamReader(file))
            {
                var deserializer = new XmlSerializer(typeof(List<ChartPropertiesDefinition>));
                try
                {
                    temp = (List<ChartPropertiesDefinition>)deserializer.Deserialize(reader);
                }
                catch(Exception e)
                {
                    throw new	Exception	(file,	e);
                }
            }
            return	temp;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected	void	NotifyPropertyChanged(String	info)
        {
            if(PropertyChanged	!=	null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

    }
}
