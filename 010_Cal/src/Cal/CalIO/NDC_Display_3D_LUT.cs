/*
 * Holds 3D cube LUT settings as plain auto-properties: the offered bit depths, file formats and
 * data point sets beside the chosen ones, and an output path with a validity flag. No code here
 * keeps the chosen values within the offered collections.
 */
using CalAppPlatform;
using System.Collections.ObjectModel;

namespace Cal.CalIO
{
  class NDC_Display_3D_LUT
  {
    //"Public Properties"
    public ReadOnlyCollection<int> AvailableCubeBitDepth
    {
      get;
      set;
    }

    public ReadOnlyCollection<CubeFileFormat> AvailableCubeFormats
    {
      get;
      set;
    }

    public DisplayDynamicControlObject DynamicCubeHeaderControls
    {
      get;
      set;
    }

    public int BitDepth
    {
      get;
      set;
    }

    public DatapointSetDescription DataPoints
    {
      get;
      set;
    }

    public ReadOnlyCollection<DatapointSetDescription> AvailableDataPoints
    {
      get;
      set;
    }

    public bool IsSimulated_Cobe
    {
      get;
      set;
    }

    public bool IsVirtualLutEnabled
    {
      get;
      set;
    }

    public string OutptuPath
    {
      get;
      set;
    }

    /// <summary>
    /// Callers set this flag; it is not recomputed when OutptuPath changes.
    /// </summary>
    public bool OutputPathIsValid
    {
      get;
      set;
    }

    public CubeFileFormat SelectedCubeFormat
    {
      get;
      set;
    }

    public XmlKeyValueNode SelectedCubeLut
    {
      get;
      set;
    }
  }
}
