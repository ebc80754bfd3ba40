/*
 * Defines the XML shape of a custom gamma list for XmlSerializer. A GammaDescriptions root holds
 * GammaDescription elements, each with name, editable and IsAbsoluteLuminance attributes. Each
 * description has GammaPoint children that carry stim and yn attributes.
 */
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Cal.CalIO
{
    #region Classes which define CustomGammaXML Format

    [XmlRoot("GammaDescriptions")]
    public class XML_CustomGammas
    {
        [XmlElement("GammaDescription")]
        public List<XML_GammaDescription> GammaDescriptions = new List<XML_GammaDescription>();
    }

    public class XML_GammaDescription
    {
        [XmlAttribute]
        public string name;
        [XmlAttribute]
        public bool editable;
        [XmlAttribute]
        public bool IsAbsoluteLuminance;
        [XmlElement("GammaPoint")]
        public List<XML_GammaDescription_Point> points = new List<XML_GammaDescription_Point>();
        public XML_GammaDescription()
        {
            // A description read from XML without this attribute keeps false, meaning relative
            // luminance.
            IsAbsoluteLuminance = false;
        }
    }

    public class XML_GammaDescription_Point
    {
        [XmlAttribute]
        public double stim;
        [XmlAttribute]
        public double yn;
    }
    #endregion
}
