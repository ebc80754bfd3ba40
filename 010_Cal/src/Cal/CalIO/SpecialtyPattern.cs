/*
 * Holds one specialty pattern entry read by XmlSerializer. Each string property maps to an XML
 * attribute of the same name, except Command, which reads the Commands attribute. IconPath is
 * computed from Icon and is never written back to XML.
 */
namespace Cal.CalIO
{
  using System;
  using System.Xml.Serialization;
  using CalBinding;
  using System.Drawing;
  using System.Windows;

  /// <summary>
  /// Datastructure used to parse the source_devices.xml <SpecialtyPatterns/> 
  /// element.
  /// </summary>
  //-----------------------------------------------------
  // This file is auto -generated
  //-----------------------------------------------------
  public class SpecialtyPattern
  {

    /// <summary>
    /// These backing fields stay null when the matching attribute is absent from the XML.
    /// </summary>
    private string keyField;

    private string nameField;

    private string commandsField;

    private string iconField;

    private string tooltipField;

    private string helpfileField;

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Key
    {
      get
      {
        return this.keyField;
      }
      set
      {
        this.keyField = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Name
    {
      get
      {
        return this.nameField;
      }
      set
      {
        this.nameField = value;
      }
    }

    /// <summary>
    /// The property name is singular while the attribute is Commands, so renaming the attribute
    /// argument stops existing files from loading this value.
    /// </summary>
    [System.Xml.Serialization.XmlAttributeAttribute("Commands")]
    public string Command
    {
      get
      {
        return this.commandsField;
      }
      set
      {
        this.commandsField = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Icon
    {
      get
      {
        return this.iconField;
      }
      set
      {
        this.iconField = value;
      }
    }

    [XmlIgnore]
    public String IconPath
    {
      // The path is relative to the working directory; a null icon yields just the folder path,
      // because string concatenation treats null as empty.
      get { return "./Images/Icons/" + this.iconField; }
    }
    

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Tooltip
    {
      get
      {
        return this.tooltipField;
      }
      set
      {
        this.tooltipField = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Helpfile
    {
      get
      {
        return this.helpfileField;
      }
      set
      {
        this.helpfileField = value;
      }
    }
  }
}
