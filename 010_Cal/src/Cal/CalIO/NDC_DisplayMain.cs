/*
 * Holds one display's state as plain auto-properties with no logic or checks: the active grayscale
 * table, the dynamic controls, the 3D cube settings, the identity strings and the mode and
 * simulation flags, which are all set independently.
 */
using CalAppPlatform;

namespace Cal.CalIO
{
  #region Interface Parameters

  class NDC_DisplayMain
  {
    //"Public Properties"
    public GrayscaleLUT ActiveGrayscaleLUT
    {
      get;
      set;
    }

    public DisplayDynamicControlObject DynamicControls
    {
      get;
      set;
    }

    /// <summary>
    /// A reference to the cube settings object; it stays null until a caller assigns one.
    /// </summary>
    public NDC_Display_3D_LUT Active3DLUT
    {
      get;
      set;
    }

    public bool HasICC
    {
      get;
      set;
    }

    public bool IsCalibrationModeDevice
    {
      get;
      set;
    }

    public bool IsCalibrationMode
    {
      get;
      set;
    }

    public bool IsFastUpdate
    {
      get;
      set;
    }

    public bool IsSimulated
    {
      get;
      set;
    }

    public string Manufacturer
    {
      get;
      set;
    }

    public string Model
    {
      get;
      set;
    }
  }

  #endregion Interface Parameters
}
