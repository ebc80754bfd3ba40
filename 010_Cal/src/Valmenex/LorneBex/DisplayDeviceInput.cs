/*
 * Maps an XML Input element to a key, a display string and a nested list of Resolution entries,
 * each kept in a plain backing field with no checks.
 */
using System.Xml.Serialization;

namespace Valmenex.LorneBex {
  public class DisplayDeviceInput {

    private DisplayDeviceInputResolution[] resolutionsField;

    private string keyField;

    private string displayStringField;

    /// <summary>
    /// With IsNullable false, the serializer writes no nil element for a null entry in the
    /// Resolutions array.
    /// </summary>
    [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    [XmlArrayItem("Resolution", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
    public DisplayDeviceInputResolution[] Resolutions {
      get {
        return this.resolutionsField;
      }
      set {
        this.resolutionsField = value;
      }
    }

    /// <remarks/>
    [XmlAttribute]
    public string Key {
      get {
        return this.keyField;
      }
      set {
        this.keyField = value;
      }
    }

    /// <remarks/>
    [XmlAttribute]
    public string DisplayString {
      get {
        return this.displayStringField;
      }
      set {
        this.displayStringField = value;
      }
    }
  }
}
