/*
 * Drives a 3D colour-space chart whose subtype picks one configuration among xy, uv, Lab, LUV, XYZ
 * and two RGB forms. Reset_XYZ_Bindings publishes six PropertyInfo values that tell the chart
 * which MeasureDataPoint properties feed each axis for measured and target points. SetMeasured and
 * SetTargets also build 2D scatter series bindings from a path and expression pair. A subtype
 * change reruns SetGamutType, which swaps the configuration and then refreshes the six properties.
 * In this class the series bindings are built only in the constructor.
 */
using System;
using Cal.CalIO;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Linq.Expressions;
using CalBinding;
using System.Reflection;
namespace CalMAN_Workflow
{
    public class CIE_3D_ChartVM : BaseChartVM, I3D_PropProvider
    {
        #region Constructors

        public CIE_3D_ChartWindow WindowData { get { return ChartWindow as CIE_3D_ChartWindow; } }
        

        /// <summary>
        /// Starts at the xy configuration until SetGamutType picks one from the subtype.
        /// </summary>
        CIE_Type_Config _CurrentCIEInfo = CIE_Type_Config.xy_Config;

        #region Constructor
        public CIE_3D_ChartVM(CIE_3D_ChartWindow ownerWindow, ChildWindowBaseVM windowContext)
            : base(ownerWindow, windowContext)
        {
            WindowData.SubTypeProps.PropertyChanged += new PropertyChangedEventHandler(Gamut_SubTypeProps_PropertyChanged);

            // SetGamutType runs first so the six axis properties are set. SetMeasured and
            // SetTargets read the subtype directly and do not depend on it.
            SetGamutType();
            SetMeasured();
            SetTargets();
        }
        #endregion
        private void Gamut_SubTypeProps_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a subtype change rebuilds the configuration and axis properties. SetMeasured
            // and SetTargets are not rerun from here.
            if (e.PropertyName == "SelectedSubType")
            {
                SetGamutType();
            }
        }

        #endregion

        #region Create Info
        protected override AxisType GetXAxisType()
        {
            return AxisType.Range;
        }

        private void SetGamutType()
        {
            // XY and any unlisted subtype fall back to xy. CurrentCIEInfo is assigned before
            // Reset_XYZ_Bindings because that method switches on the new configuration's
            // ConfigType.
            switch (WindowData.SubTypeProps.SelectedSubType)
            {
                case ChartSubType.UV:
                    CurrentCIEInfo = CIE_Type_Config.uv_Config;
                    break;
                case ChartSubType.AB:
                    CurrentCIEInfo = CIE_Type_Config.Lab_Config;
                    break;
                case ChartSubType.LUV:
                    CurrentCIEInfo = CIE_Type_Config.LUV_Config;
                    break;
                case ChartSubType.XYZ:
                    CurrentCIEInfo = CIE_Type_Config.XYZ_Config;
                    break;
                case ChartSubType.RGB_Linear:
                    CurrentCIEInfo = CIE_Type_Config.RGB_Linear_Config;
                    break;
                case ChartSubType.RGB_Stimulus:
                    CurrentCIEInfo = CIE_Type_Config.RGB_Stimulus_Config;
                    break;
                case ChartSubType.XY:
                default:                    
                    CurrentCIEInfo = CIE_Type_Config.xy_Config;
                    break;
            }

            Reset_XYZ_Bindings();
        }
        
        #endregion
        

        #region Create Series
        public override void SetTargets()
        {
            Expression<Func<MeasureDataPoint, double>> dataExpression = null;
            string dataPath = "";
            bool checkState = WindowData.SinglePoint.EffectiveCheck;

            dataPath = GetRunTypeDataPath(checkState);
            // RGB_Linear, RGB_Stimulus and XY all take the default branch, pairing Target_x with
            // Target_y. XYZ pairs Target_Xn with Target_Zn, the same horizontal pair
            // Reset_XYZ_Bindings uses for XYZ.
            switch (WindowData.SubTypeProps.SelectedSubType)
            {
                case ChartSubType.UV:
                    dataPath = "Target_u";
                        dataExpression = point => point.Target_v;
                    break;
                case ChartSubType.LUV:
                    dataPath = "Target_U";
                    dataExpression = point => point.Target_V;                    
                    break;
                case ChartSubType.AB:
                    dataPath = "Target_a";
                    dataExpression = point => point.Target_b;                    
                    break;
                case ChartSubType.XYZ:
                    dataPath = "Target_Xn";
                    dataExpression = point => point.Target_Zn;                    
                    break;
                default:
                    dataPath = "Target_x";
                    dataExpression = point => point.Target_y;                    
                    break;
            }
            TargetBindings = GetSeriesByRunType(ChildWindowContext, dataPath, dataExpression, checkState, null, ChartStyle.SCATTER);
        }

        public override void SetMeasured()
        {

            Expression<Func<MeasureDataPoint, double>> dataExpression = null;
            string dataPath = "";
            bool checkState = WindowData.SinglePoint.EffectiveCheck;

            dataPath = GetRunTypeDataPath(checkState);

            // As in SetTargets, RGB subtypes land in the final branch with XY and use x/y.
            if (ChartWindow.SubTypeProps.SelectedSubType == ChartSubType.UV)
            {
                dataPath = "u";
                dataExpression = point => point.v;
            }
            else if (ChartWindow.SubTypeProps.SelectedSubType == ChartSubType.AB)
            {
                dataPath = "a";
                dataExpression = point => point.b;
            }
            else if (ChartWindow.SubTypeProps.SelectedSubType == ChartSubType.LUV)
            {
                dataPath = "U";
                dataExpression = point => point.V;
            }
            else if (ChartWindow.SubTypeProps.SelectedSubType == ChartSubType.XYZ)
            {
                // Xn and Zn form the plane for XYZ, matching the 3D bindings, where Yn is the
                // third axis.
                dataPath = "Xn";
                dataExpression = point => point.Zn;
            }
            else
            {
                dataPath = "x";
                dataExpression = point => point.y;
            }
            MeasuredBindings = GetSeriesByRunType(ChildWindowContext, dataPath, dataExpression, checkState, null, ChartStyle.SCATTER);
        }
        #region GammutData

        public CIE_Type_Config CurrentCIEInfo
        {
            get { return _CurrentCIEInfo; }
            set
            {
                // Only a different configuration raises a notification. The axis properties are
                // refreshed by SetGamutType, not by this setter, so assigning CurrentCIEInfo
                // directly leaves them on the previous type.
                if (_CurrentCIEInfo != value)
                {
                    _CurrentCIEInfo = value;                    
                    OnPropertyChanged("CurrentCIEInfo");                   
                }
            }
        }

        #endregion

        #endregion

        #region I3D Props
        
        PropertyInfo _Target_X_Prop;
        PropertyInfo _Target_Y_Prop;
        PropertyInfo _Target_Z_Prop;
        PropertyInfo _X_Prop;
        PropertyInfo _Y_Prop;
        PropertyInfo _Z_Prop;

        /// <summary>
        /// Each setter notifies only when the PropertyInfo reference changes. Switching from xy to
        /// uv therefore notifies the first two axes of each set but not the third, since both types
        /// use Yn there.
        /// </summary>
        public PropertyInfo Target_X_Prop { get { return _Target_X_Prop; } set { if (value != _Target_X_Prop) { _Target_X_Prop = value; OnPropertyChanged("Target_X_Prop");  } } }
        public PropertyInfo Target_Y_Prop { get { return _Target_Y_Prop; } set { if (value != _Target_Y_Prop) { _Target_Y_Prop = value; OnPropertyChanged("Target_Y_Prop"); } } }
        public PropertyInfo Target_Z_Prop { get { return _Target_Z_Prop; } set { if (value != _Target_Z_Prop) { _Target_Z_Prop = value; OnPropertyChanged("Target_Z_Prop"); } } }
        public PropertyInfo X_Prop        { get { return _X_Prop; }        set { if (value != _X_Prop) { _X_Prop = value; OnPropertyChanged("X_Prop"); } } }
        public PropertyInfo Y_Prop        { get { return _Y_Prop; }        set { if (value != _Y_Prop) { _Y_Prop = value; OnPropertyChanged("Y_Prop"); } } }
        public PropertyInfo Z_Prop        { get { return _Z_Prop; }        set { if (value != _Z_Prop) { _Z_Prop = value; OnPropertyChanged("Z_Prop"); } } }

        /// <summary>
        /// Picks the MeasureDataPoint properties for each axis from the current ConfigType. The
        /// third axis carries Yn for xy, uv and XYZ, and L for ab and LUV. The first two axes match
        /// the pair the 2D series use, such as Xn and Zn for XYZ.
        /// </summary>
        public void Reset_XYZ_Bindings()
        {
            switch (CurrentCIEInfo.ConfigType)
            {
                case CIEtypes_3D.ab:
                    {
                        Target_X_Prop = MeasureDataPoint.Target_a_Prop;
                        Target_Y_Prop = MeasureDataPoint.Target_b_Prop;
                        Target_Z_Prop = MeasureDataPoint.Target_L_Prop;
                        X_Prop = MeasureDataPoint.a_Prop;
                        Y_Prop = MeasureDataPoint.b_Prop;
                        Z_Prop = MeasureDataPoint.L_Prop;
                        break;
                    }
                case CIEtypes_3D.LUV:
                    {
                        Target_X_Prop = MeasureDataPoint.Target_U_Prop;
                        Target_Y_Prop = MeasureDataPoint.Target_V_Prop;
                        Target_Z_Prop = MeasureDataPoint.Target_L_Prop;
                        X_Prop = MeasureDataPoint.U_Prop;
                        Y_Prop = MeasureDataPoint.V_Prop;
                        Z_Prop = MeasureDataPoint.L_Prop;
                        break;
                    }
                case CIEtypes_3D.uv:
                    {
                        Target_X_Prop = MeasureDataPoint.Target_u_Prop;
                        Target_Y_Prop = MeasureDataPoint.Target_v_Prop;
                        Target_Z_Prop = MeasureDataPoint.Target_Yn_Prop;
                        X_Prop = MeasureDataPoint.u_Prop;
                        Y_Prop = MeasureDataPoint.v_Prop;
                        Z_Prop = MeasureDataPoint.Yn_Prop;
                        break;
                    }
                case CIEtypes_3D.XYZ:
                    {
                        Target_X_Prop = MeasureDataPoint.Target_Xn_Prop;
                        Target_Y_Prop = MeasureDataPoint.Target_Zn_Prop;
                        Target_Z_Prop = MeasureDataPoint.Target_Yn_Prop;
                        X_Prop = MeasureDataPoint.Xn_Prop;
                        Y_Prop = MeasureDataPoint.Zn_Prop;
                        Z_Prop = MeasureDataPoint.Yn_Prop;
                        break;
                    }
                // RGB axes run red, blue, green in X, Y, Z order.
                case CIEtypes_3D.RGB_Linear:
                    {
                        Target_X_Prop = MeasureDataPoint.Target_Linear_Red_Prop;
                        Target_Y_Prop = MeasureDataPoint.Target_Linear_Blue_Prop;
                        Target_Z_Prop = MeasureDataPoint.Target_Linear_Green_Prop;
                        X_Prop = MeasureDataPoint.Linear_Red_Prop;
                        Y_Prop = MeasureDataPoint.Linear_Blue_Prop;
                        Z_Prop = MeasureDataPoint.Linear_Green_Prop;
                        break;
                    }
                case CIEtypes_3D.RGB_Stimulus:
                    {
                        // Targets use the stimulus percentage properties, while measured points
                        // use the measured stimulus properties.
                        Target_X_Prop = MeasureDataPoint.Red_StimulusPercent_Prop;
                        Target_Y_Prop = MeasureDataPoint.Blue_StimulusPercent_Prop;
                        Target_Z_Prop = MeasureDataPoint.Green_StimulusPercent_Prop;
                        X_Prop = MeasureDataPoint.Measured_Red_Stimulus_Prop;
                        Y_Prop = MeasureDataPoint.Measured_Blue_Stimulus_Prop;
                        Z_Prop = MeasureDataPoint.Measured_Green_Stimulus_Prop;
                        break;
                    }
                // Config types without their own case fall back to the xy properties.
                case CIEtypes_3D.xy:
                default:
                    {
                        Target_X_Prop = MeasureDataPoint.Target_x_Prop;
                        Target_Y_Prop = MeasureDataPoint.Target_y_Prop;
                        Target_Z_Prop = MeasureDataPoint.Target_Yn_Prop;
                        X_Prop = MeasureDataPoint.x_Prop;
                        Y_Prop = MeasureDataPoint.y_Prop;
                        Z_Prop = MeasureDataPoint.Yn_Prop;
                        break;
                    }
            }
        }

        #endregion
    }
}
