/*
 * Maps source device definitions from XML onto public fields. Each SourceDeviceInfo carries
 * identity attributes; optional Sizes, Setup and Levels elements; wrapped lists of Command,
 * Control and Pattern items; and an ICC flag. Most values stay as raw text, and nothing here
 * parses or validates them.
 */
using System;
using CalAppPlatform;

namespace Cal.CalIO
{
    /// <summary>
    /// One Command item, made only of text attributes that are copied as written.
    /// </summary>
    public class SourceCommandDefinition
    {
        [System.Xml.Serialization.XmlAttribute()]
        public string Key;

        [System.Xml.Serialization.XmlAttribute()]
        public string Name;

        [System.Xml.Serialization.XmlAttribute()]
        public string RGB;

        [System.Xml.Serialization.XmlAttribute()]
        public string Level;

        [System.Xml.Serialization.XmlAttribute()]
        public string Option;

        [System.Xml.Serialization.XmlAttribute()]
        public string Action;
    }

    public class SourceDeviceInfo
    {
        [System.Xml.Serialization.XmlElement()]
        public SourcesSizes_XML Sizes { get; set; }

        [System.Xml.Serialization.XmlElement()]
        public SourceDeviceSetup Setup;

        [System.Xml.Serialization.XmlElement("Levels")]
        public SourceLevels SupportedLevels;

        [System.Xml.Serialization.XmlArray()]
        [System.Xml.Serialization.XmlArrayItem("Command")]
        public SourceCommandDefinition[] Commands;

        [System.Xml.Serialization.XmlAttribute()]
        public string Key;

        [System.Xml.Serialization.XmlAttribute()]
        public string Manufacture;

        [System.Xml.Serialization.XmlAttribute()]
        public string Model;

        /// <summary>
        /// Integer attribute. An absent attribute gives 0, and non-integer text makes
        /// deserialization fail.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute()]
        public int Value;

        [System.Xml.Serialization.XmlAttribute()]
        public string Hidden;

        [System.Xml.Serialization.XmlAttribute()]
        public string Parent;

        [System.Xml.Serialization.XmlAttribute()]
        public string Path;

        [System.Xml.Serialization.XmlAttribute()]
        public string Type;

        [System.Xml.Serialization.XmlAttribute()]
        public string Dll;

        [System.Xml.Serialization.XmlArray()]
        [System.Xml.Serialization.XmlArrayItem("Control")]
        public DisplayControl_XML[] Controls;

        /// <summary>
        /// Uses xs:boolean, so "true", "false", "1" and "0" are accepted.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute()]
        public bool SupportsICC;

        /// <summary>
        /// Starts as an empty array, so a device with no Patterns element has zero patterns instead
        /// of null. The other arrays stay null when their element is absent.
        /// </summary>
        [System.Xml.Serialization.XmlArray()]
        [System.Xml.Serialization.XmlArrayItem("Pattern")]
        public SpecialtyPattern[] Patterns = new SpecialtyPattern[0];
    }
}
