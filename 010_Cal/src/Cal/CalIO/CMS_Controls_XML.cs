using System.Linq;
using System.Xml.Serialization;

namespace Cal.CalIO
{
    /// <summary>
    /// The display's colour management settings, one node a gamut colour.
    /// </summary>
    public class CMS_Controls_XML
    {
        public CMS_Controls_XML()
        {
        }

        public CMS_Controls_XML(CMS_Controls controls)
        {
            Nodes = new[] { controls.RedControl, controls.GreenControl, controls.BlueControl, controls.CyanControl, controls.MagentaControl, controls.YellowControl }
                .Select(node => new CMS_ControlNode_XML(node)).ToArray();
        }

        [XmlArray]
        [XmlArrayItem("Node")]
        public CMS_ControlNode_XML[] Nodes { get; set; } = new CMS_ControlNode_XML[0];
    }
}
