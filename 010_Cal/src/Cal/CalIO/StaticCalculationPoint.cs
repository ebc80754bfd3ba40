/*
 * Takes a frozen snapshot of an ICalculationPoint. The constructor copies every property declared
 * on that interface onto the same-named property here, and after that the values never change,
 * except for IsSet. The methods that would normally update the point are empty: SetXYZ,
 * SetSpectrum, AddReference, RemoveReference and the parent-target notifications. The writable
 * properties throw away whatever is assigned to them. No member of this class raises any of its
 * events, so subscribers never receive callbacks from a snapshot.
 */
using System;
using System.Drawing;

namespace Cal.CalIO
{
    /// <summary>
    /// CalculationPoint that is not event driven.
    /// </summary>
    class StaticCalculationPoint : ICalculationPoint
    {
        /// <summary>
        /// Read once per type. On an interface, GetProperties returns only the properties declared
        /// on that interface itself, not those it inherits from other interfaces, so inherited
        /// members are not copied.
        /// </summary>
        static readonly System.Reflection.PropertyInfo[] props = typeof(ICalculationPoint).GetProperties();

        /// <summary>
        /// For each interface property, the value is read from the source point and written through
        /// reflection to the same-named public property here. Reflection can call private setters,
        /// so the private set accessors below still receive the values. Any property added to
        /// ICalculationPoint needs a public property with the same name and a setter here. Without
        /// one, GetProperty returns null or SetValue throws, and the constructor fails. None of
        /// these setters has side effects, so the order in which GetProperties lists the properties
        /// does not matter.
        /// </summary>
        public StaticCalculationPoint(ICalculationPoint originalPoint)
        {
            foreach (var p in props)
            {
                var val = p.GetValue(originalPoint);
                // GetProperty matches names case-sensitively, so pairs such as u and U, v and V, x
                // and X, and Target_u and Target_U each get their own value.
                typeof(StaticCalculationPoint).GetProperty(p.Name).SetValue(this, val);
            }
        }

        /// <summary>
        /// Like every property with a private setter here, this is filled only by the constructor
        /// and stays fixed afterwards.
        /// </summary>
        public ulong Index
        {
            get; private set;
        }

        public ushort Index_Red
        {
            get; private set;
        }

        public ushort Index_Green
        {
            get; private set;
        }

        public ushort Index_Blue
        {
            get; private set;
        }

        public double a
        {
            get; private set;
        }

        public double b
        {
            get; private set;
        }

        public double BlueAbsolute
        {
            get; private set;
        }

        public double CCT
        {
            get; private set;
        }

        /// <summary>
        /// Color is a value type, so the snapshot keeps its own copy of this and the other Color
        /// properties.
        /// </summary>
        public Color Compare_Measured
        {
            get; private set;
        }

        public Color Compare_Target
        {
            get; private set;
        }

        public double dE_JND
        {
            get; private set;
        }

        public double dE_uv_TG18
        {
            get; private set;
        }

        public double dE2000
        {
            get; private set;
        }

        public double dE_ICtCp_240
        {
            get; private set;
        }

        public double dE_ICtCp_720
        {
            get; private set;
        }

        public double dE2000_JNDab
        {
            get; private set;
        }

        public double dE2000_LuminanceCompensated
        {
            get; private set;
        }

        public double dE_ICtCp_240_LuminanceCompensated
        {
            get; private set;
        }

        public double dE_ICtCp_720_LuminanceCompensated
        {
            get; private set;
        }

        public double dE76_Lab
        {
            get; private set;
        }

        public double dE76_Lab_LuminanceCompensated
        {
            get; private set;
        }

        public double dE76_LUV
        {
            get; private set;
        }

        public double dE76_LUV_LuminanceCompensated
        {
            get; private set;
        }

        public double dE94
        {
            get; private set;
        }

        public double dE94_C
        {
            get; private set;
        }

        public double dE94_C_LuminanceCompensated
        {
            get; private set;
        }

        public double dE94_H
        {
            get; private set;
        }

        public double dE94_H_LuminanceCompensated
        {
            get; private set;
        }

        public double dE94_L
        {
            get; private set;
        }

        public double dE94_LuminanceCompensated
        {
            get; private set;
        }

        public double dECalibrationMax
        {
            get; private set;
        }

        public double dEMax
        {
            get; private set;
        }

        public double dEuv
        {
            get; private set;
        }

        public double dEuvDiff
        {
            get; private set;
        }

        /// <summary>
        /// Empty, because the snapshot holds no resources of its own to release.
        /// </summary>
        public void Dispose()
        {
        }

        public double fc_Y
        {
            get; private set;
        }

        public double fL_Y
        {
            get; private set;
        }

        public bool FromUserInput
        {
            get; private set;
        }

        public double GammaAbsolute
        {
            get; private set;
        }

        public double GammaPoint
        {
            get; private set;
        }

        public double GammaPointAbsoluteBlue
        {
            get; private set;
        }

        public double GammaPointAbsoluteGreen
        {
            get; private set;
        }

        public double GammaPointAbsoluteRed
        {
            get; private set;
        }

        public double GammaPointBlue
        {
            get; private set;
        }

        public double GammaPointGreen
        {
            get; private set;
        }

        public double GammaPointRed
        {
            get; private set;
        }

        public double Gamut_GammaAbsolute
        {
            get; private set;
        }

        public double Gamut_Target_Yn_Max
        {
            get; private set;
        }

        public double Gamut_Yn
        {
            get; private set;
        }

        public double GreenAbsolute
        {
            get; private set;
        }

        public bool HasReference
        {
            get; private set;
        }

        public Color Higher_C_Color
        {
            get; private set;
        }

        public Color Higher_H_Color
        {
            get; private set;
        }

        public Color Higher_L_Color
        {
            get; private set;
        }

        public bool InUpdates
        {
            get; private set;
        }

        public bool IsBlack
        {
            get; private set;
        }

        public bool IsGray
        {
            get; private set;
        }

        public bool IsPeakWhite
        {
            get; private set;
        }

        /// <summary>
        /// The only auto-property here with a public setter, so callers can change it after the
        /// constructor has copied the source point's value.
        /// </summary>
        public bool IsSet
        {
            get; set;
        }

        public bool IsWhite
        {
            get; private set;
        }

        public double JND
        {
            get; private set;
        }

        public double L
        {
            get; private set;
        }

        public double Lab_C
        {
            get; private set;
        }

        public double Lab_H
        {
            get; private set;
        }

        public double Linear_Blue
        {
            get; private set;
        }

        public double Linear_Green
        {
            get; private set;
        }

        public double Linear_Red
        {
            get; private set;
        }

        public Color Lower_C_Color
        {
            get; private set;
        }

        public Color Lower_H_Color
        {
            get; private set;
        }

        public Color Lower_L_Color
        {
            get; private set;
        }

        public double LuminanceCompensated_Target_a
        {
            get; private set;
        }

        public double LuminanceCompensated_Target_b
        {
            get; private set;
        }

        public double LuminanceCompensated_Target_Lab_C
        {
            get; private set;
        }

        public double LuminanceCompensated_Target_Lab_H
        {
            get; private set;
        }

        public double LuminanceCompensated_Target_LUV_C
        {
            get; private set;
        }

        public double LuminanceCompensated_Target_LUV_H
        {
            get; private set;
        }

        public double LuminanceCompensated_Target_U
        {
            get; private set;
        }

        public double LuminanceCompensated_Target_V
        {
            get; private set;
        }

        public double LUV_C
        {
            get; private set;
        }

        public double LUV_H
        {
            get; private set;
        }

        public double Lux_Y
        {
            get; private set;
        }

        public double Measured_Blue_Stimulus
        {
            get; private set;
        }

        public double Measured_Green_Stimulus
        {
            get; private set;
        }

        public double Measured_Red_Stimulus
        {
            get; private set;
        }

        public double N
        {
            get; private set;
        }

        /// <summary>
        /// Does nothing, because a snapshot keeps the targets it was copied with.
        /// </summary>
        public void OnParentSpaceTargetsChanged()
        {
        }

        /// <summary>
        /// Also empty. Target_ values stay as they were copied.
        /// </summary>
        public void ParentSpaceTargetsChanged()
        {
        }

        public byte PC_Blue
        {
            get; private set;
        }

        public Color PC_Color
        {
            get; private set;
        }

        public byte PC_Green
        {
            get; private set;
        }

        public byte PC_Red
        {
            get; private set;
        }

        public double Percent_Blue
        {
            get; private set;
        }

        public double Percent_Green
        {
            get; private set;
        }

        public double Percent_Red
        {
            get; private set;
        }

        /// <summary>
        /// Declared to satisfy the interface. No code in this class raises it.
        /// </summary>
        public event EventHandler PointReset;

        public double RawX
        {
            get; private set;
        }

        public double RawY
        {
            get; private set;
        }

        public double RawZ
        {
            get; private set;
        }

        public double RedAbsolute
        {
            get; private set;
        }

        /// <summary>
        /// Never raised, since AddReference and RemoveReference do nothing.
        /// </summary>
        public event EventHandler ReferenceCountChanged;

        public double Signed_dE_JND
        {
            get; private set;
        }

        public double Signed_dE94_C
        {
            get; private set;
        }

        public double Signed_dE94_C_LuminanceCompensated
        {
            get; private set;
        }

        public double Signed_dE94_H
        {
            get; private set;
        }

        public double Signed_dE94_H_LuminanceCompensated
        {
            get; private set;
        }

        public double Signed_dE94_L
        {
            get; private set;
        }

        /// <summary>
        /// SetSpectrum does not replace this, so it always holds what the constructor read from the
        /// source point.
        /// </summary>
        public SpectrumReadData SpectralData
        {
            get; private set;
        }

        public double StimulusPercent
        {
            get; private set;
        }

        /// <summary>
        /// Never raised by this class.
        /// </summary>
        public event EventHandler StimUnitUpdated;

        public double Target_a
        {
            get; private set;
        }

        public double Target_b
        {
            get; private set;
        }

        public double Target_CCT
        {
            get; private set;
        }

        public double Target_fc_Y
        {
            get; private set;
        }

        public double Target_fL_Y
        {
            get; private set;
        }

        public double Target_GammaAbsolute
        {
            get; private set;
        }

        public double Target_GammaPoint
        {
            get; private set;
        }

        public double Target_Gamut_GammaAbsolute
        {
            get; private set;
        }

        public double Target_Gamut_GammaPoint
        {
            get; private set;
        }

        public double Target_Gamut_Yn
        {
            get; private set;
        }

        public double Target_JND
        {
            get; private set;
        }

        public double Target_L
        {
            get; private set;
        }

        public double Target_Lab_C
        {
            get; private set;
        }

        public double Target_Lab_H
        {
            get; private set;
        }

        public double Target_Linear_Blue
        {
            get; private set;
        }

        public double Target_Linear_Green
        {
            get; private set;
        }

        public double Target_Linear_Red
        {
            get; private set;
        }

        public double Target_LUV_C
        {
            get; private set;
        }

        public double Target_LUV_H
        {
            get; private set;
        }

        public double Target_Lux_Y
        {
            get; private set;
        }

        public double Target_Stimulus_Blue
        {
            get; private set;
        }

        public double Target_Stimulus_Green
        {
            get; private set;
        }

        public double Target_Stimulus_Red
        {
            get; private set;
        }

        public double Target_u
        {
            get; private set;
        }

        public double Target_U
        {
            get; private set;
        }

        public double Target_Unit_Y
        {
            get; private set;
        }

        public double Target_v
        {
            get; private set;
        }

        public double Target_V
        {
            get; private set;
        }

        public double Target_x
        {
            get; private set;
        }

        public double Target_X
        {
            get; private set;
        }

        public double Target_Xn
        {
            get; private set;
        }

        public double Target_y
        {
            get; private set;
        }

        public double Target_Y
        {
            get; private set;
        }

        public double Target_Yn
        {
            get; private set;
        }

        public double Target_z
        {
            get; private set;
        }

        public double Target_Z
        {
            get; private set;
        }

        public double Target_Zn
        {
            get; private set;
        }

        /// <summary>
        /// Never raised, since the targets cannot change after construction.
        /// </summary>
        public event EventHandler TargetsUpdated;

        public double u
        {
            get; private set;
        }

        public double U
        {
            get; private set;
        }

        public double Unit_Y
        {
            get; private set;
        }

        /// <summary>
        /// Never raised by this class.
        /// </summary>
        public event EventHandler Unit_Y_Updated;

        /// <summary>
        /// The current value associated with the related stimulus, the percentage this point is of the target stimulus. 
        /// </summary>
        public double UnitStimulusPercent
        {
            get; private set;
        }

        public double v
        {
            get; private set;
        }

        public double V
        {
            get; private set;
        }

        public double x
        {
            get; private set;
        }

        public double X
        {
            get; private set;
        }

        /// <summary>
        /// x_Writeable placeholder, we never want to write to a static point.
        /// </summary>
        public double x_Writeable
        {
            // Reads return the copied x. Writes are discarded, including any value the constructor
            // passes when it copies this property.
            get => x;
            set
            {
            }
        }

        public double Xn
        {
            get; private set;
        }

        public event EventHandler XYZ_Derived_Updated;

        /// <summary>
        /// Never raised, because SetXYZ stores nothing.
        /// </summary>
        public event EventHandler XYZ_Updated;

        public double y
        {
            get; private set;
        }

        public double Y
        {
            get; private set;
        }
        public double Y_Absolute
        {
            get; private set;
        }

        /// <summary>
        /// Y_fL_Writeable placeholder, we never want to write to a static point.
        /// </summary>
        public double Y_fL_Writeable
        {
            // Mirrors fL_Y, not Y, so reading it gives the foot-lambert luminance captured at
            // construction.
            get => fL_Y;
            set
            {
            }
        }

        /// <summary>
        /// y_Writeable placeholder, we never want to write to a static point.
        /// </summary>
        public double y_Writeable
        {
            // Reads return the copied y, and assignments are dropped.
            get => y;
            set
            {
            }
        }

        /// <summary>
        /// Y_Writeable placeholder, we never want to write to a static point.
        /// </summary>
        public double Y_Writeable
        {
            // Reads return the copied Y, and assignments are dropped.
            get => Y;
            set
            {

            }
        }

        public double Yn
        {
            get; private set;
        }

        public double Z
        {
            get; private set;
        }

        public double Zn
        {
            get; private set;
        }

        /// <summary>
        /// Ignores its arguments. X, Y, Z and every value derived from them keep their snapshot
        /// values, and no update event fires.
        /// </summary>
        public void SetXYZ(double X, double Y, double Z)
        {

        }

        /// <summary>
        /// Ignores the data, so SpectralData keeps the copied value.
        /// </summary>
        public void SetSpectrum(SpectrumReadData data)
        {

        }

        /// <summary>
        /// Does nothing. The snapshot does no reference counting.
        /// </summary>
        public void AddReference()
        {
            
        }

        /// <summary>
        /// Does nothing, to match AddReference, so calls to the two never need to be balanced for
        /// this type.
        /// </summary>
        public void RemoveReference()
        {
            
        }
    }
}
