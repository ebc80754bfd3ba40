/*
 * Holds a flat copy of a CMS_ControlNode's hue, saturation and luminance values with their enabled
 * flags, plus its red, green and blue values, as plain settable properties.
 */
using CalAppPlatform;

namespace Cal.CalIO
{
    public class CMS_ControlNode_XML
    {
        public double Hue { get; set; }
        public double Saturation { get; set; }
        public double Luminance { get; set; }
        public bool HueEnabled { get; set; }
        public bool SaturationEnabled { get; set; }
        public bool LuminanceEnabled { get; set; }

        public double Red { get; set; }
        public double Green { get; set; }
        public double Blue { get; set; }

        public CMS_ControlNode_XML()
        {
        }

        /// <summary>
        /// Copies each value once, so later changes to the node do not show up in this object.
        /// </summary>
        public CMS_ControlNode_XML(CMS_ControlNode node)
        {
            Hue = node.Hue;
            Saturation = node.Saturation;
            Luminance = node.Luminance;
            HueEnabled = node.HueEnabled;
            SaturationEnabled = node.SaturationEnabled;
            LuminanceEnabled = node.LuminanceEnabled;

            Red = node.Red;
            Green = node.Green;
            Blue = node.Blue;
        }
    }
}
