/*
 * Supplies a fixed set of 3D chart axis presets, one for each colour space value of CIEtypes_3D
 * that the static fields name. The private constructor fills every property from a single switch
 * on the type, and the public static fields each hold one instance built when the class is first
 * used. Callers therefore pick a shared preset rather than constructing their own. All setters are
 * private, so these members never change a preset after it is built.
 */
using System;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Used to configure 3D Chart to the correct CIE color space used.
    /// </summary>
    public class CIE_Type_Config
    {
        #region Properties
        /// <summary>
        /// The value the constructor switched on, kept so a caller can tell which preset it holds.
        /// </summary>
        public CIEtypes_3D ConfigType { get; private set; }

        /// <summary>
        /// Indicates whether this is a 'x' vs. 'y' or 'a*' vs. 'b*' type configuration
        /// </summary>
        public bool UsesQuandrants { get; private set; }

        /// <summary>
        /// Determines the axis range for the Z axis chart coordinates.
        /// </summary>
        public double Z_Axis_Range { get; private set; }

        /// <summary>
        /// Determines the axis Range for the X and Y axis chart coordinates.
        /// </summary>
        public double XY_Axis_Range { get; private set; }
        /// <summary>
        /// Upper limit for the zoom scroll; every preset keeps Zoom_Scroll_Default below it (250
        /// under 400, 1.5 under 5).
        /// </summary>
        public double Zoom_Scroll_Max { get; private set; }

        public double Zoom_Scroll_Default { get; private set; }

        public String X_AxisLabel { get; private set; }

        public String Y_AxisLabel { get; private set; }

        public String Z_AxisLabel { get; private set; }

        /// <summary>
        /// Marker size in chart units, scaled to the preset's axis ranges: about 1.732 (the square
        /// root of 3) for the 150-wide Lab and LUV axes, and 0.03 / 3 = 0.01 for the presets whose
        /// axes span 1 or 1.3.
        /// </summary>
        public double PointSize { get; private set; }
        #endregion //Properties

        #region Constructors
        /// <summary>
        /// Private, so the static fields below are the only instances; each case sets all ten
        /// properties, so a new case must assign all of them too.
        /// </summary>
        private CIE_Type_Config(CIEtypes_3D type)
        {
            ConfigType = type;
            switch (type)
            {
                // The only case that sets UsesQuandrants to true, marking the a* vs. b* layout.
                case CIEtypes_3D.ab:
                    UsesQuandrants = true;
                    Z_Axis_Range = 125;
                    XY_Axis_Range = 150;
                    Zoom_Scroll_Max = 400;
                    Zoom_Scroll_Default = 250;
                    X_AxisLabel = "a*";
                    Y_AxisLabel = "b*";
                    Z_AxisLabel = "L*";
                    PointSize = Math.Sqrt(3);

                    break;
                case CIEtypes_3D.LUV:
                    UsesQuandrants = false;
                    Z_Axis_Range = 125;
                    XY_Axis_Range = 150;
                    Zoom_Scroll_Max = 400;
                    Zoom_Scroll_Default = 250;
                    X_AxisLabel = "U*";
                    Y_AxisLabel = "V*";
                    Z_AxisLabel = "L*";
                    PointSize = Math.Sqrt(3);
                    break;
                case CIEtypes_3D.uv:
                    UsesQuandrants = false;
                    Z_Axis_Range = 1;
                    XY_Axis_Range = 1;
                    Zoom_Scroll_Max = 5;
                    Zoom_Scroll_Default = 1.5;
                    X_AxisLabel = "u";
                    Y_AxisLabel = "v";
                    Z_AxisLabel = "Yn";
                    PointSize = .03 / 3;
                    break;
                // On the chart, X is Xn, the horizontal Y axis is Zn and the vertical Z axis is
                // Yn, so the Y tristimulus value stands upright like L* in the Lab preset.
                case CIEtypes_3D.XYZ:
                    UsesQuandrants = false;
                    Z_Axis_Range = 1.3;
                    XY_Axis_Range = 1.3;
                    Zoom_Scroll_Max = 5;
                    Zoom_Scroll_Default = 1.5;
                    X_AxisLabel = "Xn";
                    Y_AxisLabel = "Zn";
                    Z_AxisLabel = "Yn";
                    PointSize = .03 / 3;
                    break;
                // Matches RGB_Linear except for the axis labels: here B is on the Y axis and G on
                // the Z axis, while RGB_Linear puts G on Y and B on Z.
                case CIEtypes_3D.RGB_Stimulus:
                    UsesQuandrants = false;
                    Z_Axis_Range = 1.3;
                    XY_Axis_Range = 1.3;
                    Zoom_Scroll_Max = 5;
                    Zoom_Scroll_Default = 1.5;
                    X_AxisLabel = "R";
                    Y_AxisLabel = "B";
                    Z_AxisLabel = "G";
                    PointSize = .03 / 3;
                    break;
                case CIEtypes_3D.RGB_Linear:
                    UsesQuandrants = false;
                    Z_Axis_Range = 1.3;
                    XY_Axis_Range = 1.3;
                    Zoom_Scroll_Max = 5;
                    Zoom_Scroll_Default = 1.5;
                    X_AxisLabel = "R";
                    Y_AxisLabel = "G";
                    Z_AxisLabel = "B";
                    PointSize = .03 / 3;
                    break;
                // Covers CIEtypes_3D.xy, which xy_Config uses, and any enum value that has no case
                // above.
                default:
                    UsesQuandrants = false;
                    Z_Axis_Range = 1;
                    XY_Axis_Range = 1;
                    Zoom_Scroll_Max = 5;
                    Zoom_Scroll_Default = 1.5;
                    X_AxisLabel = "x";
                    Y_AxisLabel = "y";
                    Z_AxisLabel = "Yn";
                    PointSize = .03 / 3;
                    break;
            }
        }

        /// <summary>
        /// Built once, during static initialisation of the class; every user of a field shares that
        /// one instance.
        /// </summary>
        public static CIE_Type_Config xy_Config = new CIE_Type_Config(CIEtypes_3D.xy);
        public static CIE_Type_Config uv_Config = new CIE_Type_Config(CIEtypes_3D.uv);

        public static CIE_Type_Config Lab_Config = new CIE_Type_Config(CIEtypes_3D.ab);

        public static CIE_Type_Config LUV_Config = new CIE_Type_Config(CIEtypes_3D.LUV);

        public static CIE_Type_Config XYZ_Config = new CIE_Type_Config(CIEtypes_3D.XYZ);

        public static CIE_Type_Config RGB_Linear_Config = new CIE_Type_Config(CIEtypes_3D.RGB_Linear);

        public static CIE_Type_Config RGB_Stimulus_Config = new CIE_Type_Config(CIEtypes_3D.RGB_Stimulus);
        #endregion //Constructors
    }
}
