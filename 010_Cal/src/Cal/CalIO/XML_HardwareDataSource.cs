using System.Collections.Generic;
using System.Xml.Serialization;

namespace Cal.CalIO
{
    /// <summary>
    /// A hardware object's exported fields as name and text, saved with a calibration log.
    /// </summary>
    public class XML_HardwareDataSource
    {
        [XmlArray]
        [XmlArrayItem("Property")]
        public List<XmlKeyValueNode> Properties { get; set; } = new List<XmlKeyValueNode>();

        /// <summary>
        /// Every field of the provider as text; null for no provider.
        /// </summary>
        internal static XML_HardwareDataSource FromProvider(ICalDataSourceProvider provider)
        {
            if (provider == null)
                return null;
            var saveData = new XML_HardwareDataSource();
            foreach (string key in provider.PropertyNames)
            {
                IFieldValue value = provider.GetPropertyValue(key);
                saveData.Properties.Add(new XmlKeyValueNode { Key = key, Value = value == null ? null : value.ValueAsString });
            }
            return saveData;
        }
    }
}
