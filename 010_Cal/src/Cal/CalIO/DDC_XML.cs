using System.Linq;
using System.Xml.Serialization;

namespace Cal.CalIO
{
    /// <summary>
    /// The display's white balance controls (gains and cuts) saved with a calibration log.
    /// </summary>
    public class DDC_XML
    {
        public DDC_XML()
        {
        }

        public DDC_XML(CalDisplay display)
        {
            Controls = new[] { CalDisplay.RedGainKey, CalDisplay.GreenGainKey, CalDisplay.BlueGainKey, CalDisplay.RedCutKey, CalDisplay.GreenCutKey, CalDisplay.BlueCutKey }
                .Select(key => new XmlKeyValueNode(key, display.GetControlValue(key).ToString(System.Globalization.CultureInfo.InvariantCulture)))
                .ToArray();
        }

        [XmlArray]
        [XmlArrayItem("Control")]
        public XmlKeyValueNode[] Controls { get; set; } = new XmlKeyValueNode[0];
    }
}
