/*
 * Holds the color management settings read from XML: an HSL description is created up front, and
 * the RGB description stays null unless the XML supplies one.
 */
using System.Xml.Serialization;

namespace Valmenex.LorneBex
{
    public class CMS_Description
    {
        [XmlElement("HSL")]
        public CMS_HSL_Description HSL_CMS { get; set; }

        [XmlElement("RGB")]
        public CMS_RGB_Description RGB_CMS { get; set; }

        public CMS_Description()
        {
            HSL_CMS = new CMS_HSL_Description();
            RGB_CMS = null;
        }
    }
}
