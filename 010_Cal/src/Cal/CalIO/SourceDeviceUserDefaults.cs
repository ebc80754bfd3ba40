#region CalIO Namespace
namespace Cal.CalIO
{
  using System.ComponentModel;
  using System.Linq;
  using System.Xml.Serialization;

  /// <summary>
  /// Contains all the current settings for a source device in settings mode.
  /// </summary>
  [XmlRoot]
  public class SourceDeviceUserDefaults : INotifyPropertyChanged
  {
    #region Members
    /// <summary>
    /// Setting to be serialised
    /// </summary>
    private double _Delay;
    private SourceSize _WindowSize;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// -1 is the starting value; it stays until a setting is assigned or read from the XML.
    /// </summary>
    private double _CustomWindowSize = -1;
    private double _CustomApl = -1;
    #endregion Members





    #region Properities
    /// <summary>
    /// ID of the source device.
    /// </summary>
    [XmlAttribute]
    public int SourceID { get; set; }

    /// <summary>
    /// Test sequence delay between test in milliseconds.
    /// </summary>
    [XmlAttribute]
    public double Delay
    {
      get { return _Delay; }
      set
      {
        // Only a real change raises PropertyChanged, so writing the same value again notifies no
        // one.
        if (value != _Delay)
        {
          _Delay = value;
          OnPropertyChanged("Delay");
        }
      }
    }

    /// <summary>
    /// Window size used to display test patterns.
    /// </summary>
    [XmlElement]
    public SourceSize WindowSize
    {
      get { return _WindowSize; }
      set
      {
        if (value != this._WindowSize)
        {
          this._WindowSize = value;
          OnPropertyChanged("WindowSize");
        }
      }
    }


    /// <summary>
    /// Custom window size
    /// </summary>
    [XmlAttribute]
    public double CustomWindowSize
    {
      get
      {
        return _CustomWindowSize;
      }
      set
      {
        if (value != _CustomWindowSize)
        {
          _CustomWindowSize = value;
          OnPropertyChanged("CustomWindowSize");
        }
      }
    }

    [XmlAttribute]
    public double CustomApl
    {
      get
      {
        return _CustomApl;
      }
      set
      {
        if (value != _CustomApl)
        {
          _CustomApl = value;
          OnPropertyChanged("CustomApl");
        }
      }
    }







    #endregion Properities
    public SourceDeviceUserDefaults()
    {

    }
    /// <summary>
    /// Takes the ID and delay from the init object and picks the window size whose Value equals the
    /// declared default size.
    /// </summary>
    public SourceDeviceUserDefaults(SourceInitObject sourceInfo)
    {
      this.SourceID = sourceInfo.SourceInfo.Value;
      this.Delay = sourceInfo.Delay;
      // Switch to sourceinfo size default value.
      WindowSize = sourceInfo.SourceInfo.Sizes.Sizes.FirstOrDefault(
                (size) => (size.Value == sourceInfo.SourceInfo.Sizes.DefaultSize));
      // When no size matches the default, fall back to the first listed size. Sizes must then hold
      // at least one entry, or the index throws.
      if (WindowSize == null)
      {
        WindowSize = sourceInfo.SourceInfo.Sizes.Sizes[0];
      }
    }
    #region OnPropertyChanged
    /// <summary>
    /// Invokes PropertyChanges subscribers.
    /// </summary>
    /// <param name="propertyName"></param>
    protected void OnPropertyChanged(string propertyName)
    {
      // Copied to a local so that a subscriber leaving between the null test and the call cannot
      // turn the call into a null call.
      var changeHandler = PropertyChanged;
      if (changeHandler != null)
        changeHandler(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion OnPropertyChanged
  }
}
#endregion
