/*
 * Builds one CMS_ControlNode for each of six gamut colors from a display and a CMS_Description,
 * then classifies the set. The constructor first chooses the control type, preferring the
 * description's RGB_CMS data and otherwise reading the red node's enabled flags. It then chooses
 * the number of control points from that type and the nodes' hue flags. Every property has a
 * private setter and is assigned only in the constructor, so the classification is computed once
 * and never recomputed.
 */
using CalAppPlatform;

namespace Cal.CalIO
{
    public class CMS_Controls
    {
        public CMS_ControlTypes CMS_Type { get; private set; }
        public CMS_ControlPoints CMS_Points { get; private set; }
        public CMS_Description CMS_Info { get; private set; }

        public CMS_ControlNode RedControl { get; private set; }
        public CMS_ControlNode GreenControl { get; private set; }
        public CMS_ControlNode BlueControl { get; private set; }
        public CMS_ControlNode CyanControl { get; private set; }
        public CMS_ControlNode MagentaControl { get; private set; }
        public CMS_ControlNode YellowControl { get; private set; }

        public bool IsVirtual { get; private set; }
        public bool UseSinglePass { get; private set; }

        internal CMS_Controls(CalDisplay display, CMS_Description cmsIfo)
        {
            CMS_Info = cmsIfo;

            RedControl = new CMS_ControlNode(display, GamutColor.Red, CMS_Info);
            GreenControl = new CMS_ControlNode(display, GamutColor.Green, CMS_Info);
            BlueControl = new CMS_ControlNode(display, GamutColor.Blue, CMS_Info);
            CyanControl = new CMS_ControlNode(display, GamutColor.Cyan, CMS_Info);
            MagentaControl = new CMS_ControlNode(display, GamutColor.Magenta, CMS_Info);
            YellowControl = new CMS_ControlNode(display, GamutColor.Yellow, CMS_Info);

            // RGB_CMS data takes precedence over any node flags. IsVirtual and UseSinglePass are
            // set only on this branch and otherwise stay false. Without RGB_CMS, luminance is
            // checked before hue, so a red node with both enabled yields Linear_Luminance.
            if (cmsIfo.RGB_CMS != null)
            {
                if (cmsIfo.RGB_CMS.IsMatrix)
                    CMS_Type = CMS_ControlTypes.Matrix;
                else
                    CMS_Type = CMS_ControlTypes.RGB;

                IsVirtual = cmsIfo.RGB_CMS.IsVirtual;
                UseSinglePass = cmsIfo.RGB_CMS.UseSinglePass;
            }
            else if (RedControl.LuminanceEnabled)
                CMS_Type = CMS_ControlTypes.Linear_Luminance;

            else if (RedControl.HueEnabled)
                CMS_Type = CMS_ControlTypes.HSL;
            else
                CMS_Type = CMS_ControlTypes.None;


            // A Matrix type always gives P3 whatever the flags. Otherwise a cyan hue flag gives
            // Six, a red hue flag alone gives P3, and neither gives One. For example, red hue on
            // and cyan hue off gives P3.
            if (CMS_Type == CMS_ControlTypes.Matrix)
                CMS_Points = CMS_ControlPoints.P3;

            else if (CyanControl.HueEnabled)
                CMS_Points = CMS_ControlPoints.Six;

            else if (RedControl.HueEnabled)
                CMS_Points = CMS_ControlPoints.P3;

            else
                CMS_Points = CMS_ControlPoints.One;
        }

        /// <summary>
        /// Builds a new array on each access, in the fixed order red, green, blue, cyan, magenta,
        /// yellow. Replacing elements of that array does not change these properties.
        /// </summary>
        public CMS_ControlNode[] AllNodes
        {
            get { return new[] {RedControl, GreenControl, BlueControl, CyanControl, MagentaControl, YellowControl}; }
        }

        public CMS_ControlNode GetControlNode(GamutColor color)
        {
            switch (color)
            {
                case GamutColor.Red:
                    return RedControl;
                case GamutColor.Green:
                    return GreenControl;
                case GamutColor.Blue:
                    return BlueControl;
                case GamutColor.Cyan:
                    return CyanControl;
                case GamutColor.Magenta:
                    return MagentaControl;
                case GamutColor.Yellow:
                    return YellowControl;
                // Any other GamutColor value yields null, so callers must check the result.
                default:
                    return null;
            }
        }
    }
}
