using System;
using System.ComponentModel;
using System.Drawing;
using Valmenex.LorneBex;

namespace Cal.CalIO
{
    /// <summary>
    /// One RGB code value of a colorspace: its measurement (raw XYZ, or a spectrum) and its target
    /// from the colorspace's gamut and gamma, with every value derived from the two. Relative
    /// values (Xn, Yn, Zn) are the absolute ones divided by the colorspace's white luminance
    /// (MaxY). Points are shared by every data set of the colorspace; AddReference and
    /// RemoveReference count the users.
    /// </summary>
    public class CalculationPoint : ICalculationPoint, IDisposable
    {
        readonly IColorspace space;
        readonly object syncLock = new object();
        int referenceCount;
        XnYnZn? target;
        bool disposed;

        public event EventHandler XYZ_Updated;
        public event EventHandler XYZ_Derived_Updated;
        public event EventHandler TargetsUpdated;
        public event EventHandler StimUnitUpdated;
        public event EventHandler Unit_Y_Updated;
        public event EventHandler PointReset;
        public event EventHandler ReferenceCountChanged;

        public CalculationPoint(IColorspace colorspace, ulong index)
        {
            space = colorspace;
            Index = index;
            ushort red, green, blue;
            Colorspace.DecodeIndexRGB(index, out red, out green, out blue);
            Index_Red = red;
            Index_Green = green;
            Index_Blue = blue;
            SpectralData = new SpectrumReadData(null, Illuminants.E, false);
            space.CS_Options.UI_Options.PropertyChanged += UI_Options_PropertyChanged;
        }

        void UI_Options_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IUI_OptionsSource.LumaUnit))
            {
                Unit_Y_Updated?.Invoke(this, EventArgs.Empty);
            }
            else if (e.PropertyName == nameof(IUI_OptionsSource.StimulusUnit))
            {
                StimUnitUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        IOptions Options { get { return space.CS_Options; } }
        double MaxY { get { return space.MaxY; } }
        double MinY { get { return space.MinY; } }
        XnYnZn White { get { return new XnYnZn(space.White_X, space.White_Y, space.White_Z); } }

        #region index and stimulus
        public ulong Index { get; private set; }
        public ushort Index_Red { get; private set; }
        public ushort Index_Green { get; private set; }
        public ushort Index_Blue { get; private set; }
        public object SyncLock { get { return syncLock; } }
        public bool InUpdates { get { return space.InUpdate; } }

        public bool IsGray { get { return Index_Red == Index_Green && Index_Green == Index_Blue; } }
        public bool IsBlack { get { return IsGray && Index_Red == Utility.GetBitFromPercent(0, Options.Is8Bit, Options.IsVideoLevels); } }
        public bool IsWhite { get { return IsGray && Index_Red == Utility.GetBitFromPercent(100, Options.Is8Bit, Options.IsVideoLevels); } }
        public bool IsPeakWhite { get { return IsGray && Index_Red == space.PeakBit; } }

        double Stimulus(ushort bit)
        {
            return Utility.GetPercentActualFromBit(bit, Options.Is8Bit, Options.IsVideoLevels) / 100.0;
        }

        public double Target_Stimulus_Red { get { return Stimulus(Index_Red); } }
        public double Target_Stimulus_Green { get { return Stimulus(Index_Green); } }
        public double Target_Stimulus_Blue { get { return Stimulus(Index_Blue); } }

        /// <summary>
        /// The stimulus (0..1) of the strongest channel; for a gray, the gray's level.
        /// </summary>
        public double StimulusPercent { get { return Math.Max(Target_Stimulus_Red, Math.Max(Target_Stimulus_Green, Target_Stimulus_Blue)); } }

        /// <summary>
        /// The stimulus in the user's unit: a code value for the bit units, otherwise percent.
        /// </summary>
        public double UnitStimulusPercent
        {
            get
            {
                switch (Options.UI_Options.StimulusUnit)
                {
                    case StimulusUnits.bit:
                    case StimulusUnits.bit10:
                    case StimulusUnits.bit12:
                        return Math.Max(Index_Red, Math.Max(Index_Green, Index_Blue));
                    default:
                        return StimulusPercent * 100.0;
                }
            }
        }

        public double Linear_Stimulus_Percent { get { return space.LinearizeGamma(StimulusPercent, false); } }
        #endregion

        #region measurement
        bool _IsSet;
        public bool IsSet
        {
            get { return _IsSet; }
            set
            {
                _IsSet = value;
                if (!value)
                {
                    PointReset?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool FromUserInput { get; private set; }
        public DateTime ReadTime { get; private set; }
        public SpectrumReadData SpectralData { get; private set; }
        public double RawX { get; private set; }
        public double RawY { get; private set; }
        public double RawZ { get; private set; }

        public void SetXYZ(double X, double Y, double Z)
        {
            lock (syncLock)
            {
                RawX = X;
                RawY = Y;
                RawZ = Z;
                ReadTime = DateTime.Now;
                FromUserInput = false;
                _IsSet = true;
            }
            OnXYZ_Updated();
        }

        /// <summary>
        /// Keeps the spectrum and measures XYZ from it with the chosen colour-matching functions.
        /// </summary>
        public void SetSpectrum(SpectrumReadData data)
        {
            double X = 0, Y = 0, Z = 0;
            Formulas.ConvertSpectrumToXYZ(Options.UI_Options.SPD_ConversionMode, data, ref X, ref Y, ref Z);
            SetXYZ(X, Y, Z);
            SpectralData = data;
        }

        public void RestoreDateTime(DateTime readTime)
        {
            ReadTime = readTime;
        }

        public void ClearData()
        {
            SpectralData = new SpectrumReadData(null, Illuminants.E, false);
            IsSet = false;
        }

        void OnXYZ_Updated()
        {
            XYZ_Updated?.Invoke(this, EventArgs.Empty);
            XYZ_Derived_Updated?.Invoke(this, EventArgs.Empty);
        }

        public double X { get { return RawX; } }
        public double Y { get { return RawY; } }
        public double Z { get { return RawZ; } }
        public double Xn { get { return X / MaxY; } }
        public double Yn { get { return Y / MaxY; } }
        public double Zn { get { return Z / MaxY; } }
        XnYnZn Measured { get { return new XnYnZn(Xn, Yn, Zn); } }
        public double Y_Absolute { get { return Y; } }

        public double x { get { double cx, cy, cz; Formulas.xyz(X, Y, Z, out cx, out cy, out cz); return cx; } }
        public double y { get { double cx, cy, cz; Formulas.xyz(X, Y, Z, out cx, out cy, out cz); return cy; } }

        /// <summary>
        /// Edits from the user: a new chromaticity keeps Y, a new Y keeps the chromaticity.
        /// </summary>
        public double x_Writeable { get { return x; } set { SetUserXYZ(value, y, Y); } }
        public double y_Writeable { get { return y; } set { SetUserXYZ(x, value, Y); } }
        public double Y_Writeable { get { return Y; } set { SetUserXYZ(x, y, value); } }
        public double Y_fL_Writeable { get { return fL_Y; } set { SetUserXYZ(x, y, value * 3.4262590996353905); } }

        void SetUserXYZ(double cx, double cy, double Y)
        {
            double X, Z;
            Formulas.XZ(cx, cy, Y, out X, out Z);
            SetXYZ(X, Y, Z);
            FromUserInput = true;
        }

        public double u { get { return UV(Measured, true); } }
        public double v { get { return UV(Measured, false); } }
        public double N { get { return Formulas.N(x, y); } }
        public double CCT { get { return Formulas.CCT(N); } }
        public double JND { get { return Formulas.Y_To_JND(Y); } }
        public double PQ { get { return Gamma_ST2084.NitsToPQPerc(Y); } }
        public double PQ_Diff { get { return PQ - Target_PQ; } }
        public double fL_Y { get { return Formulas.ftL(Y); } }
        public double Lux_Y { get { return Y * Math.PI; } }
        public double fc_Y { get { return Formulas.ftC(Lux_Y); } }
        public double Unit_Y { get { return InUnit(Y); } }

        Lab_CH Lab { get { return Formulas.LabCH(Measured, White); } }
        LUV_CH Luv { get { return Formulas.LuvCH(Measured, White); } }
        public double L { get { return Lab.L; } }
        public double a { get { return Lab.a; } }
        public double b { get { return Lab.b; } }
        public double Lab_C { get { return Lab.C; } }
        public double Lab_H { get { return Lab.H; } }
        public double U { get { return Luv.U; } }
        public double V { get { return Luv.V; } }
        public double LUV_C { get { return Luv.C; } }
        public double LUV_H { get { return Luv.H; } }
        public ICtCp ICtCp { get { return Formulas.XYZtoICtCp_PQ(new XYZ(X, Y, Z)); } }

        /// <summary>
        /// The measured colour as linear RGB of the target gamut (white = 1, 1, 1).
        /// </summary>
        LinearRGB MeasuredLinear { get { return Formulas.XYZtoRGB_(Measured, Options.GamutCoordinates); } }
        public double Linear_Red { get { return MeasuredLinear.LinearRed; } }
        public double Linear_Green { get { return MeasuredLinear.LinearGreen; } }
        public double Linear_Blue { get { return MeasuredLinear.LinearBlue; } }
        public double Measured_Red_Stimulus { get { return space.EncodeGamma(Linear_Red, false); } }
        public double Measured_Green_Stimulus { get { return space.EncodeGamma(Linear_Green, false); } }
        public double Measured_Blue_Stimulus { get { return space.EncodeGamma(Linear_Blue, false); } }

        /// <summary>
        /// Each channel against the point's luminance: 100 on all three for a balanced gray.
        /// </summary>
        public double Percent_Red { get { return Yn > 0 ? Linear_Red / Yn * 100.0 : 0; } }
        public double Percent_Green { get { return Yn > 0 ? Linear_Green / Yn * 100.0 : 0; } }
        public double Percent_Blue { get { return Yn > 0 ? Linear_Blue / Yn * 100.0 : 0; } }
        public double RedAbsolute { get { return Linear_Red * MaxY; } }
        public double GreenAbsolute { get { return Linear_Green * MaxY; } }
        public double BlueAbsolute { get { return Linear_Blue * MaxY; } }
        public double Red_PQ { get { return Gamma_ST2084.NitsToPQPerc(Math.Max(RedAbsolute, 0)); } }
        public double Green_PQ { get { return Gamma_ST2084.NitsToPQPerc(Math.Max(GreenAbsolute, 0)); } }
        public double Blue_PQ { get { return Gamma_ST2084.NitsToPQPerc(Math.Max(BlueAbsolute, 0)); } }
        public double Red_PQ_Diff { get { return Red_PQ - Target_PQ; } }
        public double Green_PQ_Diff { get { return Green_PQ - Target_PQ; } }
        public double Blue_PQ_Diff { get { return Blue_PQ - Target_PQ; } }

        /// <summary>
        /// The power from stimulus to relative light; GammaPoint first takes the black level out.
        /// </summary>
        public double GammaAbsolute { get { return Formulas.GammaAbsolute(Yn, StimulusPercent); } }
        public double GammaPoint { get { return Formulas.GammaAbsolute(WithoutBlack(Y), StimulusPercent); } }
        public double GammaPointRed { get { return Formulas.GammaAbsolute(WithoutBlack(RedAbsolute), Target_Stimulus_Red); } }
        public double GammaPointGreen { get { return Formulas.GammaAbsolute(WithoutBlack(GreenAbsolute), Target_Stimulus_Green); } }
        public double GammaPointBlue { get { return Formulas.GammaAbsolute(WithoutBlack(BlueAbsolute), Target_Stimulus_Blue); } }
        public double GammaPointAbsoluteRed { get { return Formulas.GammaAbsolute(Linear_Red, Target_Stimulus_Red); } }
        public double GammaPointAbsoluteGreen { get { return Formulas.GammaAbsolute(Linear_Green, Target_Stimulus_Green); } }
        public double GammaPointAbsoluteBlue { get { return Formulas.GammaAbsolute(Linear_Blue, Target_Stimulus_Blue); } }

        double WithoutBlack(double absoluteY)
        {
            return (absoluteY - MinY) / (MaxY - MinY);
        }

        /// <summary>
        /// Luminance against the full-drive luminance of the same channel mix (e.g. 100% red for a
        /// 75% red), from the gamut's primary luminances.
        /// </summary>
        public double Gamut_Target_Yn_Max
        {
            get
            {
                var gamut = Options.GamutCoordinates;
                return (Index_Red > 0 ? gamut.Red.Yn : 0) + (Index_Green > 0 ? gamut.Green.Yn : 0) + (Index_Blue > 0 ? gamut.Blue.Yn : 0);
            }
        }
        public double Gamut_Yn { get { return Gamut_Target_Yn_Max > 0 ? Yn / Gamut_Target_Yn_Max : 0; } }
        public double Gamut_GammaAbsolute { get { return Formulas.GammaAbsolute(Gamut_Yn, StimulusPercent); } }
        #endregion

        #region target
        /// <summary>
        /// Recomputes the target; OnParentSpaceTargetsChanged then tells the listeners, so every
        /// point of a colorspace is current before any listener reads one.
        /// </summary>
        public void ParentSpaceTargetsChanged()
        {
            target = space.GetTargetXYZ_FromStimulus(new StimulusRGB(Target_Stimulus_Red, Target_Stimulus_Green, Target_Stimulus_Blue));
        }

        public void OnParentSpaceTargetsChanged()
        {
            TargetsUpdated?.Invoke(this, EventArgs.Empty);
            XYZ_Derived_Updated?.Invoke(this, EventArgs.Empty);
        }

        XnYnZn TargetXYZ
        {
            get
            {
                if (target == null)
                {
                    ParentSpaceTargetsChanged();
                }
                return target.Value;
            }
        }

        public double Target_Xn { get { return TargetXYZ.Xn; } }
        public double Target_Yn { get { return TargetXYZ.Yn; } }
        public double Target_Zn { get { return TargetXYZ.Zn; } }
        public double Target_X { get { return Target_Xn * MaxY; } }
        public double Target_Y { get { return Target_Yn * MaxY; } }
        public double Target_Z { get { return Target_Zn * MaxY; } }
        public double Target_x { get { double cx, cy, cz; Formulas.xyz(Target_X, Target_Y, Target_Z, out cx, out cy, out cz); return cx; } }
        public double Target_y { get { double cx, cy, cz; Formulas.xyz(Target_X, Target_Y, Target_Z, out cx, out cy, out cz); return cy; } }
        public double Target_z { get { return 1.0 - Target_x - Target_y; } }
        public double Target_u { get { return UV(TargetXYZ, true); } }
        public double Target_v { get { return UV(TargetXYZ, false); } }
        public double Target_CCT { get { return Formulas.CCT(Formulas.N(Target_x, Target_y)); } }
        public double Target_JND { get { return Formulas.Y_To_JND(Target_Y); } }
        public double Target_PQ { get { return Gamma_ST2084.NitsToPQPerc(Target_Y); } }
        public double Target_fL_Y { get { return Formulas.ftL(Target_Y); } }
        public double Target_Lux_Y { get { return Target_Y * Math.PI; } }
        public double Target_fc_Y { get { return Formulas.ftC(Target_Lux_Y); } }
        public double Target_Unit_Y { get { return InUnit(Target_Y); } }

        Lab_CH TargetLab { get { return Formulas.LabCH(TargetXYZ, White); } }
        LUV_CH TargetLuv { get { return Formulas.LuvCH(TargetXYZ, White); } }
        public double Target_L { get { return TargetLab.L; } }
        public double Target_a { get { return TargetLab.a; } }
        public double Target_b { get { return TargetLab.b; } }
        public double Target_Lab_C { get { return TargetLab.C; } }
        public double Target_Lab_H { get { return TargetLab.H; } }
        public double Target_U { get { return TargetLuv.U; } }
        public double Target_V { get { return TargetLuv.V; } }
        public double Target_LUV_C { get { return TargetLuv.C; } }
        public double Target_LUV_H { get { return TargetLuv.H; } }
        public ICtCp Target_ICtCp { get { return Formulas.XYZtoICtCp_PQ(new XYZ(Target_X, Target_Y, Target_Z)); } }

        public double Target_Linear_Red { get { return space.LinearizeGamma(Target_Stimulus_Red, false); } }
        public double Target_Linear_Green { get { return space.LinearizeGamma(Target_Stimulus_Green, false); } }
        public double Target_Linear_Blue { get { return space.LinearizeGamma(Target_Stimulus_Blue, false); } }
        public double Target_GammaAbsolute { get { return Formulas.GammaAbsolute(Target_Yn, StimulusPercent); } }
        public double Target_GammaPoint { get { return Formulas.GammaAbsolute(WithoutBlack(Target_Y), StimulusPercent); } }
        public double Target_Gamut_Yn { get { return Gamut_Target_Yn_Max > 0 ? Target_Yn / Gamut_Target_Yn_Max : 0; } }
        public double Target_Gamut_GammaAbsolute { get { return Formulas.GammaAbsolute(Target_Gamut_Yn, StimulusPercent); } }
        public double Target_Gamut_GammaPoint { get { return Formulas.GammaAbsolute(WithoutBlack(Target_Gamut_Yn * MaxY), StimulusPercent); } }

        /// <summary>
        /// The target with the measured luminance: its error is the chromaticity error alone.
        /// </summary>
        XnYnZn CompensatedTarget
        {
            get
            {
                double X, Z;
                Formulas.XZ(Target_x, Target_y, Yn, out X, out Z);
                return new XnYnZn(X, Yn, Z);
            }
        }
        Lab_CH CompensatedLab { get { return Formulas.LabCH(CompensatedTarget, White); } }
        LUV_CH CompensatedLuv { get { return Formulas.LuvCH(CompensatedTarget, White); } }
        public double LuminanceCompensated_Target_a { get { return CompensatedLab.a; } }
        public double LuminanceCompensated_Target_b { get { return CompensatedLab.b; } }
        public double LuminanceCompensated_Target_Lab_C { get { return CompensatedLab.C; } }
        public double LuminanceCompensated_Target_Lab_H { get { return CompensatedLab.H; } }
        public double LuminanceCompensated_Target_U { get { return CompensatedLuv.U; } }
        public double LuminanceCompensated_Target_V { get { return CompensatedLuv.V; } }
        public double LuminanceCompensated_Target_LUV_C { get { return CompensatedLuv.C; } }
        public double LuminanceCompensated_Target_LUV_H { get { return CompensatedLuv.H; } }
        #endregion

        #region delta E
        DeltaEs Errors { get { return new DeltaEs(Measured, TargetXYZ, White, MaxY); } }
        DeltaEs CompensatedErrors { get { return new DeltaEs(Measured, CompensatedTarget, White, MaxY); } }
        double DE(DeltaEFormulas formula) { return IsSet ? Errors.GetDE(formula) : 0; }
        double CompensatedDE(DeltaEFormulas formula) { return IsSet ? CompensatedErrors.GetDE(formula) : 0; }

        public double dE2000 { get { return DE(DeltaEFormulas.dE2000); } }
        public double dE76_Lab { get { return DE(DeltaEFormulas.dE76_Lab); } }
        public double dE76_LUV { get { return DE(DeltaEFormulas.dE76_LUV); } }
        public double dE94 { get { return DE(DeltaEFormulas.dE94); } }
        public double dE94_L { get { return DE(DeltaEFormulas.dE94_L); } }
        public double dE94_C { get { return DE(DeltaEFormulas.dE94_C); } }
        public double dE94_H { get { return DE(DeltaEFormulas.dE94_H); } }
        public double Signed_dE94_L { get { return DE(DeltaEFormulas.Signed_dE94_L); } }
        public double Signed_dE94_C { get { return DE(DeltaEFormulas.Signed_dE94_C); } }
        public double Signed_dE94_H { get { return DE(DeltaEFormulas.Signed_dE94_H); } }
        public double dE_ICtCp_240 { get { return DE(DeltaEFormulas.dE_ICtCp_240); } }
        public double dE_ICtCp_720 { get { return DE(DeltaEFormulas.de_ITP); } }
        public double dE_JND { get { return DE(DeltaEFormulas.dE_JND); } }
        public double Signed_dE_JND { get { return DE(DeltaEFormulas.Signed_dE_JND); } }
        public double dEuv { get { return DE(DeltaEFormulas.dEuv); } }
        public double dEuvDiff { get { return DE(DeltaEFormulas.dEuvDiff); } }
        public double dE_uv_TG18 { get { return DE(DeltaEFormulas.dE_uv_TG18); } }
        public double dEMax { get { return DE(DeltaEFormulas.dE_Max); } }

        /// <summary>
        /// Luminance error in JND joined with the chromaticity error in dE2000.
        /// </summary>
        public double dE2000_JNDab { get { return Math.Sqrt(dE_JND * dE_JND + dE2000_LuminanceCompensated * dE2000_LuminanceCompensated); } }

        /// <summary>
        /// The larger of the errors calibration targets: dE2000 and ICtCp.
        /// </summary>
        public double dECalibrationMax { get { return Math.Max(dE2000, dE_ICtCp_240); } }

        public double dE2000_LuminanceCompensated { get { return CompensatedDE(DeltaEFormulas.dE2000); } }
        public double dE76_Lab_LuminanceCompensated { get { return CompensatedDE(DeltaEFormulas.dE76_Lab); } }
        public double dE76_LUV_LuminanceCompensated { get { return CompensatedDE(DeltaEFormulas.dE76_LUV); } }
        public double dE94_LuminanceCompensated { get { return CompensatedDE(DeltaEFormulas.dE94); } }
        public double dE94_C_LuminanceCompensated { get { return CompensatedDE(DeltaEFormulas.dE94_C); } }
        public double dE94_H_LuminanceCompensated { get { return CompensatedDE(DeltaEFormulas.dE94_H); } }
        public double Signed_dE94_C_LuminanceCompensated { get { return CompensatedDE(DeltaEFormulas.Signed_dE94_C); } }
        public double Signed_dE94_H_LuminanceCompensated { get { return CompensatedDE(DeltaEFormulas.Signed_dE94_H); } }
        public double dE_ICtCp_240_LuminanceCompensated { get { return CompensatedDE(DeltaEFormulas.dE_ICtCp_240); } }
        public double dE_ICtCp_720_LuminanceCompensated { get { return CompensatedDE(DeltaEFormulas.de_ITP); } }
        #endregion

        #region colours for display
        static Color ToColor(IXnYnZn xyz)
        {
            return Formulas.LinearRGB_to_sRGB_Color(Formulas.XYZtoRGB_(xyz, CalGamut.GetD65()));
        }

        /// <summary>
        /// The point's pattern colour on a PC screen.
        /// </summary>
        public Color PC_Color { get { return Color.FromArgb(PC_Red, PC_Green, PC_Blue); } }
        public byte PC_Red { get { return (byte)Math.Round(Target_Stimulus_Red * 255); } }
        public byte PC_Green { get { return (byte)Math.Round(Target_Stimulus_Green * 255); } }
        public byte PC_Blue { get { return (byte)Math.Round(Target_Stimulus_Blue * 255); } }

        /// <summary>
        /// Measured and target at the target's luminance, so the swatches differ in colour only.
        /// </summary>
        public Color Compare_Measured
        {
            get
            {
                double X, Z;
                Formulas.XZ(x, y, Target_Yn, out X, out Z);
                return ToColor(new XnYnZn(X, Target_Yn, Z));
            }
        }
        public Color Compare_Target { get { return ToColor(TargetXYZ); } }

        Color TargetShifted(double dL, double dC, double dH)
        {
            var lab = TargetLab;
            double C = lab.C + dC, H = (lab.H + dH) * Math.PI / 180.0;
            return ToColor(Formulas.Lab_To_XnYnZn(new Lab_CH(lab.L + dL, C * Math.Cos(H), C * Math.Sin(H)), White));
        }

        public Color Higher_L_Color { get { return TargetShifted(10, 0, 0); } }
        public Color Lower_L_Color { get { return TargetShifted(-10, 0, 0); } }
        public Color Higher_C_Color { get { return TargetShifted(0, 10, 0); } }
        public Color Lower_C_Color { get { return TargetShifted(0, -10, 0); } }
        public Color Higher_H_Color { get { return TargetShifted(0, 0, 10); } }
        public Color Lower_H_Color { get { return TargetShifted(0, 0, -10); } }
        #endregion

        #region helpers
        static double UV(IXnYnZn xyz, bool first)
        {
            double w, cu, cv;
            Formulas.Luv(xyz.Xn, xyz.Yn, xyz.Zn, out w, out cu, out cv);
            return first ? cu : cv;
        }

        double InUnit(double cdm2)
        {
            switch (Options.UI_Options.LumaUnit)
            {
                case LumaUnits.fL: return Formulas.ftL(cdm2);
                case LumaUnits.fc: return Formulas.ftC(cdm2 * Math.PI);
                case LumaUnits.Lux: return cdm2 * Math.PI;
                default: return cdm2;
            }
        }
        #endregion

        #region references
        public bool HasReference { get { return referenceCount > 0; } }

        public void AddReference()
        {
            lock (syncLock)
            {
                referenceCount++;
            }
            ReferenceCountChanged?.Invoke(this, EventArgs.Empty);
        }

        public void RemoveReference()
        {
            lock (syncLock)
            {
                if (referenceCount > 0)
                {
                    referenceCount--;
                }
            }
            ReferenceCountChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                space.CS_Options.UI_Options.PropertyChanged -= UI_Options_PropertyChanged;
            }
        }
    }
}
