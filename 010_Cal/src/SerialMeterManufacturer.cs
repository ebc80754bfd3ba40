/*
 * Holds one XML-attribute entry of key, manufacturer and value text with an enabled flag; Copy
 * returns a new instance carrying the same four values.
 */
using System.Xml.Serialization;

public class SerialMeterManufacturer
{
    [XmlAttribute]
    public string Key { get; set; }

    [XmlAttribute]
    public string Manufacturer { get; set; }

    [XmlAttribute]
    public string Value { get; set; }

    [XmlAttribute]
    public bool Enabled { get; set; }


    public SerialMeterManufacturer Copy()
    {
        return new SerialMeterManufacturer { Key = this.Key, Manufacturer = this.Manufacturer, Value = this.Value, Enabled = this.Enabled };
    }
}
