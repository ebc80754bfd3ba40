/*
 * XmlSerializer maps this root object to a ColorsRoot element with Key, Name and Version
 * attributes and one Color element for each XML_CalGamut entry.
 */
using System.Xml.Serialization;

namespace Valmenex.LorneBex
{
    #region ==================== Color Gamuts ====================
    [XmlRoot("ColorsRoot")]
    public class ColorGamutsRoot
    {
        [XmlAttribute()]
        public string Key { get; set; } = "ValmenexMAN";

        [XmlAttribute()]
        public string Name { get; set; } = "ValmenexMan v5";

        [XmlAttribute()]
        public string Version { get; set; } = "5.7";

        /// <summary>
        /// Items are written as sibling Color elements with no wrapping element; the array is null
        /// until it is assigned.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Color")]
        public XML_CalGamut[] Color { get; set; }
    }

    #endregion ================ Color Gamuts ====================
}
