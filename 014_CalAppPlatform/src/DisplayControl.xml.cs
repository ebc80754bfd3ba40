/*
 * Maps a display control's XML description onto fields. Numbers and flags are kept in typed fields
 * that XML ignores and are exposed to XmlSerializer through string properties. Min, Max, Inc,
 * Default and every Value attribute are parsed and written with the invariant culture, so a value
 * like "0.5" reads and writes the same on any machine. A control can list ListItem values and
 * Dependence entries, and each list item can carry its own dependencies.
 */
using System;

namespace CalAppPlatform
{
    public class DisplayControl_XML
    {
        /// <summary>
        /// Starts at 100, so a control with no Max attribute keeps 100; Min, Increment and Default
        /// start at 0.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public double Max = 100.0;

        /// <summary>
        /// TryParse writes straight into Min and sets its out value to 0 when parsing fails.
        /// Unparseable text such as "1,5" therefore sets Min to 0 instead of keeping an earlier
        /// value, while "-1.5e1" parses to -15.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Min", DataType = "string")]
        public string Min_XML
        {
            get
            {
                return Min.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out Min);
            }
        }

        /// <summary>
        /// Parses directly into Max the same way, so a Max attribute that is present but
        /// unparseable replaces the default 100 with 0.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Max", DataType = "string")]
        public string Max_XML
        {
            get
            {
                return Max.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out Max);
            }
        }

        [System.Xml.Serialization.XmlAttribute("Inc", DataType = "string")]
        public string Increment_XML
        {
            get
            {
                return Increment.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out Increment);
            }
        }

        [System.Xml.Serialization.XmlAttribute("Default", DataType = "string")]
        public string Default_XML
        {
            get
            {
                return Default.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out Default);
            }
        }

        /// <summary>
        /// bool.TryParse accepts "true" or "false" in any letter case. Any other text, such as "1",
        /// sets Persistent to false because the out value is reset on failure.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("Persistent",
            DataType = "string")]
        public string Persistent_XML
        {
            get
            {
                return Persistent.ToString();
            }
            set
            {
                bool.TryParse(value, out Persistent);
            }
        }

        /// <summary>
        /// A native double attribute parsed by the serializer as xs:double, so unlike Min or Max,
        /// malformed text makes deserialization fail. When the attribute is absent, the value stays
        /// 1.0.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public double Linearity
        {
            get { return _Linearity; }
            set { _Linearity = value; }
        }
        public double _Linearity = 1.0;

        [System.Xml.Serialization.XmlAttribute()]
        public string Type;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public double Min;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public double Increment;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public double Default;

        [System.Xml.Serialization.XmlAttribute()]
        public string Permission;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Persistent;

        /// <summary>
        /// Assigns Reset only when AppUtility.EnumTryParse reports success, so an unrecognised name
        /// keeps the current Reset.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("Reset",
          DataType = "string")]
        public string Reset_Xml { get { return Reset.ToString(); } set { ResetTypes rt; if (AppUtility.EnumTryParse<ResetTypes>(value, out rt)) { Reset = rt; } } }

        /// <summary>
        /// This and the other plain bool attributes use xs:boolean, which accepts "true", "false",
        /// "1" and "0".
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool QueryMinMaxDef;

        [System.Xml.Serialization.XmlAttribute]
        public string Command;

        [System.Xml.Serialization.XmlAttribute]
        public bool AlwaysInclude;

        [System.Xml.Serialization.XmlAttribute]
        public string Key;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ResetTypes Reset;

        [System.Xml.Serialization.XmlAttribute]
        public string Name;

        /// <summary>
        /// ListItem elements sit directly inside the control element with no wrapper, and the array
        /// stays null when there are none.
        /// </summary>
        [System.Xml.Serialization.XmlElement("ListItem")]
        public DisplayControlValue_XML[] AvailableValues;

        [System.Xml.Serialization.XmlAttribute]
        public bool QueryValues;

        /// <summary>
        /// Dependence elements likewise sit directly inside the control element.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Dependence")]
        public DisplayControlDependency_XML[] Dependencies;

        [System.Xml.Serialization.XmlAttribute]
        public string Label;

        [System.Xml.Serialization.XmlAttribute]
        public bool CanSelfUpdateDependenciesChanged;
    }

    /// <summary>
    /// One selectable list item with a Name and a numeric Value. Value is read with the same
    /// invariant TryParse, so a bad Value becomes 0. The item may carry nested Dependence elements.
    /// </summary>
    public class DisplayControlValue_XML
    {
        [System.Xml.Serialization.XmlAttribute("Value", DataType = "string")]
        public string Value_XML
        {
            get
            {
                return Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out Value);
            }
        }

        [System.Xml.Serialization.XmlAttribute()]
        public string Name;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public double Value;

        [System.Xml.Serialization.XmlElement("Dependence")]
        public DisplayControlDependency_XML[] Dependencies;
    }

    /// <summary>
    /// A dependence entry that refers to another control by Key. Value and the Enabled attribute
    /// are parsed with TryParse, while SyncValue and FallbackValue are native double attributes
    /// that default to 0 when absent.
    /// </summary>
    public class DisplayControlDependency_XML
    {
        public DisplayControlDependency_XML()
        {
            int l = 2;
            l++;
        }

        private string _Key;
        [System.Xml.Serialization.XmlAttribute()]
        public string Key
        {
            get { return _Key; }
            set { _Key = value; }
        }

        [System.Xml.Serialization.XmlAttribute("Value", DataType = "string")]
        public string Value_XML
        {
            get
            {
                return Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out Value);
            }
        }

        /// <summary>
        /// The XML attribute is named Enabled, though the field is Enables. Text such as "1" or
        /// anything else non-boolean sets Enables to false.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Enabled", DataType = "string")]
        public string Enables_XML
        {
            get
            {
                return Enables.ToString();
            }
            set
            {
                bool.TryParse(value, out Enables);
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public double Value;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Enables;

        /// <summary>
        /// Parsed by the serializer as xs:double, so malformed text throws during deserialization
        /// instead of falling back to 0.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public double SyncValue;

        [System.Xml.Serialization.XmlAttribute]
        public double FallbackValue;
    }
}
