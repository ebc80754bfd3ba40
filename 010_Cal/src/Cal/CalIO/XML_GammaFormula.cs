/*
 * XML shapes for a saved gamma formula: a name attribute, an optional CustomData element, and a
 * flat list of named string values, each tagged with a key.
 */
namespace Cal.CalIO
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class XML_GammaFormula
    {
        [XmlAttribute]
        public string GammaFormulaName;

        [XmlElement("CustomData")]
        public XML_GammaDescription CustomGammaFormula;

        /// <summary>
        /// XmlElement on the list writes each entry as its own GammaFormulaData element, with no
        /// wrapping list element.
        /// </summary>
        [XmlElement]
        public List<XML_GammaFormula_Data> GammaFormulaData = new List<XML_GammaFormula_Data>();
    }

    public class XML_GammaFormula_Data
    {
        /// <summary>
        /// Each new instance gets a fresh GUID string, and loading a record that has a FormulaKey
        /// attribute replaces it.
        /// </summary>
        private string _FormulaKey = System.Guid.NewGuid().ToString();
        [XmlAttribute]
        public string DataName;

        [XmlAttribute]
        public string DataValue;

        [XmlAttribute]
        public string FormulaKey
        {
            get { return _FormulaKey; }
            set
            {
                _FormulaKey = value;
            }
        }
        /// <summary>
        /// XmlSerializer skips static members, so these shared name strings are never written to
        /// the file.
        /// </summary>
        public static readonly string ExponentKey = "gammaExp";
        public static readonly string BlackCompKey = "BlackCompKey";
        public XML_GammaFormula_Data() { }

        public XML_GammaFormula_Data(string dataName, string dataValue)
        {
            DataName = dataName;
            DataValue = dataValue;
        }
    }
}
