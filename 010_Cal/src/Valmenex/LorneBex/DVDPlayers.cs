/*
 * Describes, for XmlSerializer, a root element that lists player devices, each with attributes, an
 * optional Setup element and repeated Command elements. Booleans and numbers live in ignored
 * fields and reach the XML through string attribute properties that convert on every read and
 * write. The XML therefore carries text such as True or 0.0 while code works with the typed
 * fields.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valmenex.LorneBex
{
    [XmlRoot("root")]
    public class DVDPlayersDefinitions
    {
        [XmlAttribute()]
        public string Key;

        [XmlAttribute()]
        public string Name;

        [XmlAttribute()]
        public string Version;

        [XmlElement("Device")]
        public XML_DVDPlayer[] DVDPlayers;
    }

    public class XML_DVDPlayer
    {
        /// <summary>
        /// Joins Manufacture and Model with a space and is never written to XML.
        /// </summary>
        [XmlIgnoreAttribute()]
        public string Name { get { return this.Manufacture + ' ' + this.Model; } }

        [XmlAttribute()]
        public string Key;

        [XmlAttribute()]
        public string Manufacture;

        [XmlAttribute()]
        public string Model;

        [XmlAttribute()]
        public int Value;

        #region Defaulted Getable
        [XmlIgnoreAttribute()]
        public bool Hidden;

        [XmlAttributeAttribute("Hidden")]
        public string HiddenKey
        {
            get { return this.Hidden.ToString(); }
            // Convert.ToBoolean accepts True or False in any letter case; any other text throws
            // FormatException during deserialization.
            set { this.Hidden = System.Convert.ToBoolean(value); }
        }

        [XmlIgnoreAttribute()]
        public bool Edit;

        [XmlAttributeAttribute("Edit")]
        public string EditKey
        {
            get { return this.Edit.ToString(); }
            set { this.Edit = System.Convert.ToBoolean(value); }
        }
        #endregion

        [XmlElement()]
        public XML_DVDSetup Setup;

        [XmlElement("Command")]
        public List<XML_DVDCommand> Commands;
    }

    public class XML_DVDSetup
    {
        [XmlIgnoreAttribute()]
        public decimal Delay;

        [XmlAttribute("Delay")]
        public string DelayKey
        {
            get { return this.Delay.ToString("0.0"); }
            // Written with one decimal place, so 2.37 is saved as 2.4; text that fails to parse
            // leaves Delay at 0, because TryParse writes zero to its out field.
            set { decimal.TryParse(value, out Delay); }
        }

        [XmlIgnoreAttribute()]
        public int Repeat;

        [XmlAttributeAttribute("Repeat")]
        public string RepeatKey
        {
            get { return this.Repeat.ToString(); }
            // Unlike Delay, a non-numeric Repeat or Format value throws instead of defaulting to
            // zero.
            set { this.Repeat = System.Convert.ToInt32(value); }
        }

        [XmlIgnoreAttribute()]
        public int Format;

        [XmlAttributeAttribute("Format")]
        public string FormatKey
        {
            get { return this.Format.ToString(); }
            set { this.Format = System.Convert.ToInt32(value); }
        }
    }
}
