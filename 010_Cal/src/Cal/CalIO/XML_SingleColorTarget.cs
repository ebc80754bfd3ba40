/*
 * XML record for one color target or a white point, with every value stored as an attribute; the
 * white point type is optional.
 */
using System;
using System.Xml.Serialization;
using CalAppPlatform;

namespace Cal.CalIO
{
    public class XML_SingleColorTarget
    {
        [XmlAttribute]
        public double x { get; set; }
        [XmlAttribute]
        public double y { get; set; }
        [XmlAttribute]
        public double Yn { get; set; }
        [XmlAttribute]
        public String Key { get; set; }
        [XmlAttribute("WhitePointType")]
        public string WhitePointType_string 
        {
            get
            {
                // Serialized form of WhitePointType: it is null when there is no type, so no
                // attribute is written. On load, text that AppUtility.EnumTryParse rejects sets
                // null, which WhitePointTarget treats as Custom.
                return this.WhitePointType?.ToString();
            }
            set
            {
                WhitePointTargets wt;
                if (CalAppPlatform.AppUtility.EnumTryParse<WhitePointTargets>(value,out wt))
                {
                    this.WhitePointType = wt;
                }
                else
                {
                    this.WhitePointType = null;
                }
            } 
        }
        [XmlIgnore]
        public WhitePointTargets? WhitePointType { get; set; }
    }
}
