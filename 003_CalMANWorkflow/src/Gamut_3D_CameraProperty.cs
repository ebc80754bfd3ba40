namespace CalMAN_Workflow
{
    /// <summary>
    /// Camera settings of the 3D gamut chart; the UI places the camera from the chart's current
    /// coordinate system (Provider).
    /// </summary>
    public class Gamut_3D_CameraProperty : PropertiesControlVM
    {
        public CIE_3D_ChartWindow ChartWindow { get; private set; }
        public I3D_PropProvider Provider { get; private set; }

        public Gamut_3D_CameraProperty(CIE_3D_ChartWindow chartWindow, CIE_3D_ChartVM chartVM)
        {
            this.DisplayOrder = 4;
            ChartWindow = chartWindow;
            Provider = chartVM;
        }
    }
}
