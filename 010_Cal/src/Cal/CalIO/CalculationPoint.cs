/*
 * Models a colorspace of RGB calculation points: black (min) and white (max) target XYZ levels,
 * taken from measured readings or from option targets, plus gamma conversions between stimulus
 * percentages and linear light. Options property changes, measured readings (SetReadMin,
 * SetReadMax, SetReadPeakMax) and peak settings all funnel into OnMinChanged and OnMaxChanged.
 * These recompute the targets and keep max luminance at least five times min. When the targets
 * change, they run a two-pass update over every cached 8-bit CalculationPoint under SyncRoot.
 * Points are created lazily per packed RGB index, and gray ones are registered with the
 * NativeGammaManager, whose changes are forwarded as MeasuredGammaUpdated while native gamma is in
 * use.
 */
using CalAppPlatform;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System;

namespace Cal.CalIO;

// ReSharper disable once InconsistentNaming
public class Colorspace : IColorspace, IDisposable
{
    /// <summary>
    /// Starts with no readings: min levels at the 1e-11 floor and max levels at 100 times the gamut
    /// white point, then lets OnMinChanged and OnMaxChanged replace them from the options. The
    /// options provider must be wired before the max defaults, since White_X, White_Y and White_Z
    /// read the current options.
    /// </summary>
    internal Colorspace(IOptionsProvider theOptionsProvider, bool useNativeGammaOption, bool usePeakAsReference)
    {
			PeakSet = false;
			ReadMaxSet = false;
        // The native gamma manager is made first, since gray points created later through
        // GetCalculationPoint are handed to it.
        NativeGamma = new NativeGammaManager(this);
        NativeGamma.NativeGammaChanged += NativeGamma_NativeGammaChanged;
			UsesNativeGammaOption = useNativeGammaOption;
        CS_OptionsProvider = theOptionsProvider;
			CS_OptionsProvider.OptionsChanged += CS_OptionsProvider_OptionsChanged;
			CS_OptionsProvider.OptionsChanging += CS_OptionsProvider_OptionsChanging;
			SetupOptions();

        // + SET DEFAULT MIN MAX TARGETS LEVELS
        // MIN
			MinX = 1e-11;
			MinY = 1e-11;
			MinZ = 1e-11;
			ReadMinX = 1e-11;
			ReadMinY = 1e-11;
			ReadMinZ = 1e-11;
			ReadMinSet = false;

        // MAX
        // ReSharper disable once InconsistentNaming
        MaxX = White_X * 100;
        // ReSharper disable once InconsistentNaming
        MaxY = White_Y * 100;
        // ReSharper disable once InconsistentNaming
        MaxZ = White_Z * 100;

        // ReSharper disable once InconsistentNaming
        ReadMaxX = White_X * 100;
        // ReSharper disable once InconsistentNaming
        ReadMaxY = White_Y * 100;
        // ReSharper disable once InconsistentNaming
        ReadMaxZ = White_Z * 100;
			ReadMaxSet = false;

			// Assigned through the property, so a true value already runs OnMaxChanged; with no
			// peak set yet that path falls back to the non-peak max.
			UsesPeakAsReference = usePeakAsReference;

			// Min is derived before max so the five-to-one luminance check in GarunteeGoodYTargets
			// compares any new max against the final min.
			OnMinChanged();
			OnMaxChanged();

			// - SET DEFAULT MIN MAX TARGETS LEVELS
		}

	/// <summary>
	/// Returns min and max to the constructor's defaults and forgets the peak and read-max state.
	/// It then re-derives min and max from the options and clears every cached 8-bit point through
	/// CalUISync's DoSendSync_.
	/// </summary>
	public void ClearData()
	{
		PeakSet = false;
		ReadMaxSet = false;

		// MIN
		MinX = 1e-11;
		MinY = 1e-11;
		MinZ = 1e-11;

		// MAX
		// ReSharper disable once InconsistentNaming
		MaxX = White_X * 100;
		// ReSharper disable once InconsistentNaming
		MaxY = White_Y * 100;
		// ReSharper disable once InconsistentNaming
		MaxZ = White_Z * 100;

		// ReSharper disable once InconsistentNaming
		ReadMaxX = White_X * 100;
		// ReSharper disable once InconsistentNaming
		ReadMaxY = White_Y * 100;
		// ReSharper disable once InconsistentNaming
		ReadMaxZ = White_Z * 100;

		ReadMinX = 1e-11;
		ReadMinY = 1e-11;
		ReadMinZ = 1e-11;

		OnMinChanged();
		OnMaxChanged();

		// ReSharper disable once UnusedVariable
		var sw = new Stopwatch();
		sw.Start();
		CalUISync.Instance.DoSendSync_((a) =>
		{
			foreach (var point in EightBitPoints.Values)
			{
				point.ClearData();
			}
        });

        sw.Stop();
    }

//Sync
private readonly object SyncRoot = new object();

    /// <summary>
    /// 8-bit calculation points keyed by the packed index from EncodeRGB_Index, filled lazily by
    /// GetCalculationPoint.
    /// </summary>
    private readonly Dictionary<UInt64, CalculationPoint> EightBitPoints = new Dictionary<UInt64, CalculationPoint>();
    /// <summary>
    /// Read by MeasuredPoints(false) and disposed together with the 8-bit points.
    /// </summary>
    private readonly Dictionary<UInt64, CalculationPoint> TenBitPoints = new Dictionary<UInt64, CalculationPoint>();

    private readonly List<CalculationPoint> CreatedGrayScale = new List<CalculationPoint>();

    /// <summary>
    /// Detaches from whatever options object CS_Options returns when OptionsChanging fires.
    /// OptionsChanged then attaches to the new one through SetupOptions, so only one options object
    /// feeds property changes into this colorspace at a time.
    /// </summary>
    private void CS_OptionsProvider_OptionsChanging(object sender, EventArgs e)
    {
			if (CS_Options != null)
        {
				this.CS_Options.ColorSpacePropertyChanged -= this.CS_Options_ColorSpacePropertyChanged;
        }
    }

    private void CS_OptionsProvider_OptionsChanged(object sender, EventArgs e)
    {
			if (CS_Options != null)
        {
            SetupOptions();
        }
    }

    /// <summary>
    /// Called from the constructor and after each options swap; each call adds one subscription,
    /// which OptionsChanging or Dispose removes.
    /// </summary>
    private void SetupOptions()
    {
			this.CS_Options.ColorSpacePropertyChanged += CS_Options_ColorSpacePropertyChanged;
    }

    /// <summary>
    /// Routes each option change to the narrowest recomputation: black settings redo the min, white
    /// settings the max, and the ambient Y offset both. Gamut, gamma, surround, mastering and
    /// video-level settings trigger a full point update. Toggling native gamma only matters when
    /// this colorspace was built with the native gamma option, and any other property name is
    /// ignored.
    /// </summary>
    private void CS_Options_ColorSpacePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case "BlackLevelTarget":
            case "UseMeasuredBlack":
            {
					this.OnMinChanged();
                break;
            }
            case "UseMeasuredWhite":
            case "WhiteLevelTarget":
            {
					this.OnMaxChanged();
                break;
            }
            case "AmbientOffset_Y":
            {
					this.OnMinChanged();
					this.OnMaxChanged();
                break;
            }
            case "GamutUseNativeGamma":
            {
					if (UsesNativeGammaOption)
                {
						this.OnTargetsChanged();
                }
                break;
            }
            case "GamutCoordinates":
            case "DisplaySurround":
            case "GammaFormula":
            case "MasteringMin":
            case "MasteringMax":
            case "Gamma":
            case "IsVideoLevels":
            case "FullColorspaceTargetsUpdateKey":
            {
					this.OnTargetsChanged();
                break;
            }
        }
    }

    private IOptionsProvider CS_OptionsProvider;
    /// <summary>
    /// Always resolves through the provider, so it follows options swaps without holding its own
    /// reference.
    /// </summary>
    public IOptions CS_Options => this.CS_OptionsProvider.Options;

	//Native Gamma
    public event EventHandler TargetsChanged;

    public bool UsesNativeGammaOption { get; private set; }
		public NativeGammaManager NativeGamma { get; private set; }
    public event NativeGammaChangedHandler MeasuredGammaUpdated;

		/// <summary>
		/// Forwards native gamma changes only while native gamma is both enabled for this
		/// colorspace and switched on in the options.
		/// </summary>
		private void NativeGamma_NativeGammaChanged(object sender, NativeGammaChangedArg e)
    {
			if (UsesNativeGammaOption && CS_Options.GamutUseNativeGamma)
        {
				OnMeasuredGammaUpdated(sender, e);
        }
    }

    /// <summary>
    /// The white point is read live from the options on each access, so defaults computed from it,
    /// such as the initial max of 100 times White_Y, reflect the options at the moment of the call.
    /// </summary>
    public double White_X => CS_Options.GamutCoordinates.White.Xn;
    public double White_Y => CS_Options.GamutCoordinates.White.Yn;
    public double White_Z => CS_Options.GamutCoordinates.White.Zn;

    /// <summary>
    /// Effective black targets: the measured ReadMin values when UseMeasuredBlack is on, otherwise
    /// the white chromaticity at BlackLevelTarget luminance.
    /// </summary>
    public double MinX { get; private set; }
    public double MinY { get; private set; }
    public double MinZ { get; private set; }

    /// <summary>
    /// Effective white targets: measured, option-derived or scaled from the peak reading, and kept
    /// at no less than five times MinY whenever min or max changes.
    /// </summary>
    public double MaxX { get; private set; }
    public double MaxY { get; private set; }
    public double MaxZ { get; private set; }

    /// <summary>
    /// Last accepted measured black, floored at 1e-11 per component.
    /// </summary>
    public double ReadMinX { get; private set; }
    public double ReadMinY { get; private set; }
    public double ReadMinZ { get; private set; }

    /// <summary>
    /// Last accepted measured white; when the peak is used as reference, OnMaxChanged overwrites
    /// these with the peak-scaled values.
    /// </summary>
    public double ReadMaxX { get; private set; }
    public double ReadMaxY { get; private set; }
    public double ReadMaxZ { get; private set; }

		// + PEAK RELATED
		public bool PeakSet { get; private set; }
    /// <summary>
    /// Last accepted reading of the PeakBit gray point, used through GetScaledFromPeak when
    /// UsesPeakAsReference is on.
    /// </summary>
    public double ReadPeakMaxX { get; private set; }
    public double ReadPeakMaxY { get; private set; }
    public double ReadPeakMaxZ { get; private set; }

		// - PEAK RELATED

    public bool ReadMaxSet { get; private set; }
    public bool ReadMinSet { get; private set; }

    /// <summary>
    /// Gets the on off contrast ratio
    /// </summary>
    public double OnOffCR => this.ReadMaxSet && this.ReadMinSet ? this.MaxY / this.MinY : 0;

    private bool _UsesPeakAsReference = false;

    /// <summary>
    /// Re-derives the max only on an actual change; with no peak reading yet, turning this on
    /// leaves the max where it was.
    /// </summary>
    public bool UsesPeakAsReference
    {
        get => this._UsesPeakAsReference;
        set
        {
            if (value != this._UsesPeakAsReference)
            {
                this._UsesPeakAsReference = value;
					this.OnMaxChanged();
            }
        }
    }
		private int _PeakBit = 255;
		/// <summary>
		/// Code value used on all three channels to find the peak point, 255 by default. Changing
		/// it reloads the peak reading from that point before the max is re-derived.
		/// </summary>
		public int PeakBit
    {
        get => this._PeakBit;
        set
        {
            if (value != this._PeakBit)
            {
                this._PeakBit = value;
					this.SetupPeakData();
					this.OnMaxChanged();
            }
        }
    }

    /// <summary>
    /// Uses the native gamma curve only when both the constructor option and the
    /// GamutUseNativeGamma setting allow it, and scales against the current MinY and MaxY.
    /// </summary>
    public double LinearizeGamma(double stimulusPercent, bool includesBlackOffset)
    {
        NativeGammaManager nativeToUse = null;
		if (this.UsesNativeGammaOption && this.CS_Options.GamutUseNativeGamma)
        {
            nativeToUse = this.NativeGamma;
        }

        return LinearizeGamma(stimulusPercent, this.CS_Options.GammaController, nativeToUse, includesBlackOffset, this.MinY, this.MaxY);
    }

    /// <summary>
    /// Perfroms Gamma function on stimulus %, returns color luminance %
    /// </summary>
    /// <param name="stimulusPercent"></param>
    /// <param name="includesBlackOffset"></param>
    /// <returns></returns>
    public static double LinearizeGamma(double stimulusPercent, IGammaFormula gammaFormula, NativeGammaManager native, bool includesBlackOffset, double minY, double maxY)
    {
        // Negative stimulus is clamped to zero before either curve sees it.
        if (stimulusPercent < 0)
        {
            stimulusPercent = 0;
        }

        double linearLight;
        if (native != null)
        {
            linearLight = native.LinearizeGamma(stimulusPercent);
        }
        else
        {
            linearLight = gammaFormula.EOTF(stimulusPercent, minY, maxY);
        }


        // Without the black offset, the result is rescaled so black maps to 0. With minY 0.1 and
        // maxY 100, min is 0.001, so a linear 0.5 becomes (0.5 - 0.001) / 0.999 ≈ 0.4995. minY
        // must differ from maxY, and EncodeGamma's addBlackOffset performs the inverse.
        if (!includesBlackOffset)
        {
            var min = minY / maxY;
            var invMin = 1.0 - min;

            linearLight = (linearLight - min) / invMin;
        }

        return linearLight;
    }

    /// <summary>
    /// Without an explicit choice, native gamma is ruled out whenever this colorspace was built
    /// without the native gamma option.
    /// </summary>
    public double EncodeGamma(double linearLight, bool addBlackOffset)
    {
        return this.EncodeGamma(linearLight, addBlackOffset, !this.UsesNativeGammaOption); //If we can't read native gamma, just calculate
    }

    /// <summary>
    /// Use this to pass linear light to the appropriate gamma function to renter measured or calculated stimulus
    /// </summary>
    /// <param name="linearLight">Linear %Postive Stimulus</param>
    /// <param name="addBlackOffset">Don't use this for full culculations, it's a shitty band-aid for XYZ calcuatlions</param>
    /// <returns >2.2 Gamma Encoded ("Video") %Postive Stimulus</returns>
    public double EncodeGamma(double linearLight, bool addBlackOffset, bool neverUseNative)
    {
        // Inverse of LinearizeGamma's offset removal: linear 0 becomes MinY / MaxY, for example
        // 0.001 for 0.1 and 100, and linear 1 stays 1.
        if (addBlackOffset)
        {
            var minPercent = this.MinY / this.MaxY;
            var invMinPercent = 1.0 - minPercent;
            linearLight = (linearLight * invMinPercent) + minPercent;
        }

        double stimulus;
        // Native encoding also needs GamutUseNativeGamma on; otherwise the gamma controller's OETF
        // is used with the current min and max.
        if (this.CS_Options.GamutUseNativeGamma && !neverUseNative)
        {
            stimulus = this.NativeGamma.EncodeGamma(linearLight);
        }
        else
        {
            stimulus = this.CS_Options.GammaController.OETF(linearLight, this.MinY, this.MaxY);
        }

        return stimulus;
    }


    public XnYnZn GetTargetXYZ_FromStimulus(StimulusRGB rgbInput)
    {
        return GetTargetXYZ_FromStimulus(rgbInput, this.CS_Options.GamutCoordinates, this.CS_Options.GammaController, this.MinY, this.MaxY);
    }

    // ReSharper disable once InconsistentNaming
    public static XnYnZn GetTargetXYZ_FromStimulus(StimulusRGB rgbInput, CalGamut gamutCoordinates, IGammaFormula gammaFormula, double minY, double maxY, bool checkForInvalid = true)
    {
        var minPercent = minY / maxY;
        var invMinPercent = 1.0 - minPercent;

        // Channels are linearized with the black offset removed, so the offset is applied only
        // once, to the luminance at the end.
        var linearRGB = GetLinearFromStimulus(rgbInput, gamutCoordinates, gammaFormula, minY, maxY);

        double x;
        double z;
        double y_D;
        double y;

        // A black input has no chromaticity of its own, so it takes the gamut white point with
        // zero relative luminance; the result is then the black offset alone.
        if (linearRGB.LinearRed <= 0 && linearRGB.LinearGreen <= 0 && linearRGB.LinearBlue <= 0)
        {
            x = gamutCoordinates.White.x; // = White_X / (White_X + White_Y + White_Z);
            y = gamutCoordinates.White.y; // = White_Y / (White_X + White_Y + White_Z);

            z = 1 - x - y;

            y_D = 0;
        }
        else
        {
            IXnYnZn calcXYZ;
            // With checkForInvalid the conversion goes through Formulas.RGBtoXYZ_ with maxY;
            // otherwise the gamut's own GetXYZ is used directly.
            if (checkForInvalid)
            {
                calcXYZ = Convert_LinearRGB_To_XYZ(linearRGB, gamutCoordinates, maxY);
            }
            else
            {
                calcXYZ = gamutCoordinates.GetXYZ(linearRGB);
            }

            y_D = calcXYZ.Yn;
            Formulas.xyz(calcXYZ.Xn, calcXYZ.Yn, calcXYZ.Zn, out x, out y, out z);
        }

        // The relative luminance is lifted onto the black floor: y_D 0 gives minPercent and y_D 1
        // gives 1, and the result is then floored at 1e-11.
        double retY = (y_D * invMinPercent) + minPercent;

        if (retY < 1e-11)
        {
            retY = 1e-11;
        }

        double retX;
        double retZ;

        // X and Z are rebuilt from the kept chromaticity at the new luminance.
        Formulas.XZ(x, y, retY, out retX, out retZ);

        return new XnYnZn(retX, retY, retZ);
    }

    /// <summary>
    /// Inverse of GetTargetXYZ_FromStimulus: removes the black offset from the input luminance,
    /// keeps its chromaticity, converts that XYZ to linear RGB in the gamut and encodes each
    /// channel with EncodeGamma. With MinY 0.1 and MaxY 100, an input Yn of 0.001 maps to luminance
    /// 0.
    /// </summary>
    public StimulusRGB GetTargetStimulus_FromXYZ(XnYnZn XYZ_Input)
    {
        var minPercent = this.MinY / this.MaxY;
        var invMinPercent = 1.0 - minPercent;

        double input_Yn = XYZ_Input.Yn;

        double input_xn;
        double input_yn;
        double input_zn;

        Formulas.xyz(XYZ_Input.Xn, XYZ_Input.Yn, XYZ_Input.Zn, out input_xn, out input_yn, out input_zn);
        var y_input = (input_Yn - minPercent) / invMinPercent;

        double x_input;
        double z_input;

        Formulas.XZ(input_xn, input_yn, y_input, out x_input, out z_input);

        var intermediateXYZ = new XnYnZn(x_input, y_input, z_input);

        var linearRGB = Formulas.XYZtoRGB_(intermediateXYZ, this.CS_Options.GamutCoordinates);

        return this.GetStimulusFromLinear(linearRGB);
    }

    /// <summary>
    /// Returns the linear stimulus for given input in the input stimulus format (eg 10Bit -> 10Bit)
    /// </summary>
    /// <returns></returns>
    private LinearRGB GetLinearFromStimulus(StimulusRGB rgbInput)
    {
			return GetLinearFromStimulus(rgbInput, this.CS_Options.GamutCoordinates, this.CS_Options.GammaController, this.MinY, this.MaxY);
    }

    /// <summary>
    /// Gamma formulas implementing IRGB_ScalarGamma linearize all three channels together. Others
    /// are applied per channel through the static LinearizeGamma, never with the native curve and
    /// always without the black offset.
    /// </summary>
    public static LinearRGB GetLinearFromStimulus(StimulusRGB rgbInput, CalGamut gamutCoordinates, IGammaFormula gammaFormula, double minY, double maxY)
    {
        if (gammaFormula is IRGB_ScalarGamma compGamma)
        {
            return compGamma.ScaledCompositeEOTF(rgbInput, gamutCoordinates, minY, maxY, false);
        }
        else
        {
            var red = LinearizeGamma(rgbInput.StimulusRed, gammaFormula, null, false, minY, maxY);

            var green = LinearizeGamma(rgbInput.StimulusGreen, gammaFormula, null, false, minY, maxY);

            var blue = LinearizeGamma(rgbInput.StimulusBlue, gammaFormula, null, false, minY, maxY);

            return new LinearRGB(red, green, blue);
        }
    }

    // Meant to take in an set of linear floats, and return a normalized 2.2 gamma encoded version
    private StimulusRGB GetStimulusFromLinear(LinearRGB rgbInput)
    {
        // Each channel is encoded on its own with no offset added, because the caller removed the
        // offset from luminance before converting.
        var redStimulus = this.EncodeGamma(rgbInput.LinearRed, false);

        var greenStimulus = this.EncodeGamma(rgbInput.LinearGreen, false);

        var blueStimulus = this.EncodeGamma(rgbInput.LinearBlue, false);

        return new StimulusRGB(redStimulus, greenStimulus, blueStimulus);
    }

    private XnYnZn Convert_LinearRGB_To_XYZ(LinearRGB rgb)
    {
        return Convert_LinearRGB_To_XYZ(rgb, this.CS_Options.GamutCoordinates, this.MaxY);
    }

    // ReSharper disable once InconsistentNaming
    private static XnYnZn Convert_LinearRGB_To_XYZ(LinearRGB rgb, CalGamut gamutCoordinates, double maxY)
    {
        Formulas.RGBtoXYZ_(rgb.LinearRed, rgb.LinearGreen, rgb.LinearBlue, gamutCoordinates, maxY, out var x, out var y, out var z);

        return new XnYnZn(x, y, z);

    }

    /// <summary>
    /// Accepts a measured black only if its Y is below the current read white; otherwise the call
    /// changes nothing. Each component is floored at 1e-11, so a reading of 0 or below stores
    /// 1e-11.
    /// </summary>
    public void SetReadMin(double X, double Y, double Z)
    {
        if (Y < this.ReadMaxY)
        {
            if (X > 1e-11)
            {
                this.ReadMinX = X;
            }
            else
            {
                this.ReadMinX = 1e-11;
            }

            if (Y > 1e-11)
            {
                this.ReadMinY = Y;
            }
            else
            {
                this.ReadMinY = 1e-11;
            }

            if (Z > 1e-11)
            {
                this.ReadMinZ = Z;
            }
            else
            {
                this.ReadMinZ = 1e-11;
            }

				this.ReadMinSet = true;
				// The max is re-derived after the min, so any change to the max is checked against
				// the new minimum.
				this.OnMinChanged();
				this.OnMaxChanged();
        }
    }

    /// <summary>
    /// Mirror of SetReadMin: accepted only if Y exceeds the current read black, so with ReadMinY
    /// 0.05 a Y of 0.01 is ignored. Components are floored at 1e-11, and only the max is
    /// re-derived.
    /// </summary>
    public void SetReadMax(double X, double Y, double Z)
    {
        if (Y > this.ReadMinY)
        {
            if (X > 1e-11)
            {
                this.ReadMaxX = X;
            }
            else
            {
                this.ReadMaxX = 1e-11;
            }

            if (Y > 1e-11)
            {
                this.ReadMaxY = Y;
            }
            else
            {
                this.ReadMaxY = 1e-11;
            }

            if (Z > 1e-11)
            {
                this.ReadMaxZ = Z;
            }
            else
            {
                this.ReadMaxZ = 1e-11;
            }

				this.ReadMaxSet = true;
				this.OnMaxChanged();
        }
    }

    // + PEAK RELATED
    public void SetReadPeakMax(double X, double Y, double Z)
    {
        // ReSharper disable once CompareOfFloatsByEqualityOperator
        if (X > this.ReadMinX && Y > this.ReadMinY && Z > this.ReadMinZ)
        {

            // Reached only when every component exceeds the matching read black; the floors below
            // then apply as in SetReadMax.
            if (X > 1e-11)
            {
                this.ReadPeakMaxX = X;
            }
            else
            {
                this.ReadPeakMaxX = 1e-11;
            }

            if (Y > 1e-11)
            {
                this.ReadPeakMaxY = Y;
            }
            else
            {
                this.ReadPeakMaxY = 1e-11;
            }

            if (Z > 1e-11)
            {
                this.ReadPeakMaxZ = Z;
            }
            else
            {
                this.ReadPeakMaxZ = 1e-11;
            }

            // A stored peak changes the max only while UsesPeakAsReference is on.
            this.PeakSet = true;
            this.OnMaxChanged();
        }
    }

    /// <summary>
    /// Looks up the gray point with PeakBit on all channels (255 gives index 0x000000FF00FF00FF),
    /// creating it if missing, and passes its reading through SetReadPeakMax. A null or unset point
    /// clears PeakSet.
    /// </summary>
    private void SetupPeakData()
	{
        UInt64 peakKey = EncodeRGB_Index((ushort)this.PeakBit, (ushort)this.PeakBit, (ushort)this.PeakBit);

        var peakPoint = this.GetCalculationPoint(peakKey);

        if (peakPoint != null && peakPoint.IsSet)
		{
            this.SetReadPeakMax(peakPoint.X, peakPoint.Y, peakPoint.Z);
        }
		else
		{
            this.PeakSet = false;
        }
	}

	// - PEAK RELATED

	/// <summary>
	/// This recalculates the max target when the max changes. Setting Max targets this way
	///   ..will always set the method of target generation to measured target generation, as we can't recalcualte sublevels properly now.
	/// </summary>
	private void OnMaxChanged(bool supressUpdates = false)
    {
        // ReSharper disable InconsistentNaming
        var startX = this.MaxX; 
        var startY = this.MaxY;
        var startZ = this.MaxZ;
        
        // Measured white: the peak-scaled reading wins when a peak is set and used as reference;
        // otherwise the last read white is taken as is.
        if (this.CS_Options.UseMeasuredWhite)
        {

            if (this.UsesPeakAsReference && this.PeakSet)
            {
                double x_Ref;
                double y_Ref;
                double z_Ref;

                this.GetScaledFromPeak(this.CS_Options, this.ReadPeakMaxX, this.ReadPeakMaxY, this.ReadPeakMaxZ, out x_Ref, out y_Ref, out z_Ref);

                // I think this method should set the MaxY scaled to the measured white patch. THerefor, new XYZ Targets will not be sure, but based out of that Luminance level
                this.MaxX = x_Ref;
                this.MaxY = y_Ref;
                this.MaxZ = z_Ref;

                this.ReadMaxX = x_Ref;
                this.ReadMaxY = y_Ref;
                this.ReadMaxZ = z_Ref;

            }
            else
            {
                this.MaxX = this.ReadMaxX;
                this.MaxY = this.ReadMaxY;
                this.MaxZ = this.ReadMaxZ;
            }
        }
        else
        {
            double x;
            double z;

            // Target white: the gamut white chromaticity at WhiteLevelTarget luminance, so a
            // target of 100 gives MaxY 100 with X and Z at the white point's ratios.
            Formulas.XZ(this.CS_Options.GamutCoordinates.White.x, this.CS_Options.GamutCoordinates.White.y, this.CS_Options.WhiteLevelTarget, out x, out z);
            this.MaxX = x;
            this.MaxY = this.CS_Options.WhiteLevelTarget;
            this.MaxZ = z;

            // The peak reference overrides the option target too, and rewrites the read white in
            // both branches.
            if (this.UsesPeakAsReference && this.PeakSet)
            {
                double x_Ref;
                double y_Ref;
                double z_Ref;

                this.GetScaledFromPeak(this.CS_Options, this.ReadPeakMaxX, this.ReadPeakMaxY, this.ReadPeakMaxZ, out x_Ref, out y_Ref, out z_Ref);

                // I think this method should set the MaxY scaled to the measured white patch. THerefor, new XYZ Targets will not be sure, but based out of that Luminance level
                this.MaxX = x_Ref;
                this.MaxY = y_Ref;
                this.MaxZ = z_Ref;

                this.ReadMaxX = x_Ref;
                this.ReadMaxY = y_Ref;
                this.ReadMaxZ = z_Ref;

            }
        }

        // Only an actual change enforces the luminance ratio and, unless suppressed, updates all
        // points. GarunteeGoodYTargets(false) never calls back into this method, so there is no
        // recursion here.
        if (this.MaxX != startX || this.MaxY != startY || this.MaxZ != startZ)
        {
            this.GarunteeGoodYTargets(false);
            if (!supressUpdates)
            {
                this.OnTargetsChanged();
            }
        }
        // ReSharper restore InconsistentNaming
    }

    /// <summary>
    /// Keeps MaxY at no less than five times MinY. With MinY 0.5 and MaxY 2, 2 ≤ 2.5, so all three
    /// max values become five times the min (MaxY 2.5) and lastMaxForced is set. After a min
    /// change, a previously forced max is re-derived from its source without a second point update,
    /// since the calling OnMinChanged runs that update itself.
    /// </summary>
    private void GarunteeGoodYTargets(bool minUpdated)
    {
        if (MaxY <= MinY * 5)
        {
            MaxX = MinX * 5;
            MaxY = MinY * 5;
            MaxZ = MinZ * 5;

            lastMaxForced = true;
        }
        else
        {
            if (lastMaxForced & minUpdated)
            {
                OnMaxChanged(true);
            }
		}
	}

	/// <summary>
	/// Set once the max has been forced up, so a later min change knows to re-derive the max.
	/// </summary>
	private bool lastMaxForced = false;
    /// <summary>
    /// Black counterpart of OnMaxChanged: takes the read black when UseMeasuredBlack is on,
    /// otherwise the white chromaticity at BlackLevelTarget luminance. That target is floored at
    /// 1e-11, so a target of 0 still gives a positive MinY.
    /// </summary>
    private void OnMinChanged(bool supressUpdates = false)
    {
        // ReSharper disable InconsistentNaming
        var startX = this.MinX;
        var startY = this.MinY;
        var startZ = this.MinZ;
        
        if (this.CS_Options.UseMeasuredBlack)
        {
            this.MinX = this.ReadMinX;
            this.MinY = this.ReadMinY;
            this.MinZ = this.ReadMinZ;
        }
        else
        {
            double x;
            double z;

            var testMin = this.CS_Options.BlackLevelTarget;
            if (testMin < 1e-11)
            {
                testMin = 1e-11;
            }

            Formulas.XZ(this.CS_Options.GamutCoordinates.White.x, this.CS_Options.GamutCoordinates.White.y, testMin, out x, out z);
            this.MinX = x;
            this.MinY = testMin;
            this.MinZ = z;
        }

		// As with the max, only an actual change enforces the ratio and updates points; passing
		// true lets a previously forced max be re-derived.
		if (this.MinX != startX || this.MinY != startY || this.MinZ != startZ)
        {
            this.GarunteeGoodYTargets(true);
			if (!supressUpdates)
            {
                this.OnTargetsChanged();
            }
        }
        // ReSharper restore InconsistentNaming
    }

    /// <summary>
    /// Runs a full point update even when min and max are unchanged, as the options handler does
    /// for gamut and gamma settings.
    /// </summary>
    public void OnTargetsChanged()
    {
        UpdatePointsParrellel();
    }

    private void UpdatePoints()
    {
        foreach (var point in EightBitPoints.Values)
        {
            if (point.HasReference)
            {
                point.ParentSpaceTargetsChanged();
            }
        }
    }

    /// <summary>
    /// True only while the two update passes run under SyncRoot.
    /// </summary>
    public bool InUpdate { get; private set; }
    /// <summary>
    /// Snapshots the 8-bit points sorted by index and runs two sequential passes on the calling
    /// thread. Every point first takes the new targets, then every point gets its follow-up call,
    /// so no point is notified while another still holds old targets. TargetsChanged is raised
    /// last, still inside the lock.
    /// </summary>
    private void UpdatePointsParrellel()
    {
        lock (SyncRoot)
        {
            var pointsInIndexOrder = EightBitPoints.Values.OrderBy(point => point.Index).ToArray();

            this.InUpdate = true;

            foreach (var point in pointsInIndexOrder)
            {
                point.ParentSpaceTargetsChanged();
            }

            foreach (var point in pointsInIndexOrder)
            {
                point.OnParentSpaceTargetsChanged();
            }

            this.InUpdate = false;

            this.TargetsChanged?.Invoke(this, new EventArgs());
        }
    }

    // ReSharper disable once InconsistentNaming
    private void GetScaledFromPeak(IOptions options, double peak_X, double peak_Y, double peak_Z, out double ref_X, out double ref_Y, out double ref_Z)
    {
        double x;
        double y;
        double z;

        double peakPercent;

        // The peak's stimulus percent depends on the 8-bit flag and on video levels, both read
        // from the options argument.
        if (options.Is8Bit)
        {
            peakPercent = Utility.GetPercentActualFromBit(this.PeakBit, true, options.IsVideoLevels);
        }
        else
        {
            peakPercent = Utility.GetPercentActualFromBit(this.PeakBit, false, options.IsVideoLevels);
        }

        double newY;

        // Below full stimulus, the gamma controller derives the reference Y from the peak Y, its
        // stimulus fraction (peakPercent / 100) and MinY; at 100 the peak Y is used as is.
        if (peakPercent != 100)
        {
            newY = this.CS_Options.GammaController.GetReferenceY_FromPeakY(peakPercent / 100.0, peak_Y, this.MinY);
        }
        else
        {
            newY = peak_Y;
        }

        // X and Z are scaled by the same factor as Y, keeping the peak's chromaticity: a peak of
        // (95, 100, 108) with a reference Y of 50 gives (47.5, 50, 54).
        x = (newY * (peak_X / peak_Y));
        double outY = newY;
        z = (newY * (peak_Z / peak_Y));

        ref_X = x;
        ref_Y = outY;
        ref_Z = z;
    }

    /// <summary>
    /// Lazily creates points under SyncRoot, so lookups never overlap an addition and no duplicates
    /// are made. Gray points are also registered with the
    /// native gamma manager. Returns null unless the options are 8-bit.
    /// </summary>
    public  CalculationPoint GetCalculationPoint(UInt64 index)
    {
        if (CS_Options.Is8Bit)
        {
            lock (SyncRoot)
            {
                if (!EightBitPoints.ContainsKey(index))
                {
                    var newPoint = new CalculationPoint(this, index);
                    EightBitPoints[index] = newPoint;

                    // Registration happens only when the point is created, so each gray point is
                    // handed to the native gamma manager once.
                    if (newPoint.IsGray)
                    {
                        this.NativeGamma.AddGrayscalePoints(newPoint);
                    }
                }
                return EightBitPoints[index];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns snapshots: the values are copied into new lists, so points added later do not appear
    /// in a collection already returned.
    /// </summary>
    public ReadOnlyCollection<CalculationPoint> MeasuredPoints(bool eightBit)
    {
        if (eightBit)
        {
            return new ReadOnlyCollection<CalculationPoint>(EightBitPoints.Values.ToList());
        }

        return new ReadOnlyCollection<CalculationPoint>(TenBitPoints.Values.ToList());
    }

    public static ulong EncodeRGB_Index(ushort red, ushort green, ushort blue)
    {
        return ColorspacePublic.EncodeRGB_Index(red, green, blue);
    }

    public static void DecodeIndexRGB(ulong index, out ushort red, out ushort green, out ushort blue)
    {
        ColorspacePublic.DecodeIndexRGB(index, out red, out green, out blue);
    }

    /// <summary>
    /// Each channel occupies a 16-bit field, matching EncodeRGB_Index: red in bits 32 to 47, green
    /// in 16 to 31 and blue in 0 to 15.
    /// </summary>
    public static readonly ulong RedMask = 0x0000FFFF00000000;
    public static readonly ulong GreenMask = 0x00000000FFFF0000;
    public static readonly ulong BlueMask = 0x000000000000FFFF;

    /// <summary>
    /// Full-scale indexes: 255 in every channel field for 8-bit and 1023 (0x3FF) for 10-bit, so
    /// EncodeRGB_Index(255, 255, 255) equals FullMask8Bit.
    /// </summary>
    public static readonly UInt64 FullMask8Bit = 0x000000FF00FF00FF;
    public static readonly UInt64 FullMask10Bit = 0x000003FF03FF03FF;

    private void OnMeasuredGammaUpdated(object sender, NativeGammaChangedArg e)
    {
        MeasuredGammaUpdated?.Invoke(sender, e);
    }

    // IDisposable
    protected virtual void Dispose(bool disposing)
    {
        // disposedValue makes repeated calls skip the cleanup, so points are not disposed twice.
        if (!this.disposedValue)
        {
            // Managed cleanup runs only from Dispose(); the finalizer path skips it.
            if (disposing)
            {
				    NativeGamma.NativeGammaChanged -= NativeGamma_NativeGammaChanged;
					this.CS_Options.ColorSpacePropertyChanged -= CS_Options_ColorSpacePropertyChanged;

				foreach (var eightBitPoint in EightBitPoints.Values)
                {
                    eightBitPoint.Dispose();
                }

                EightBitPoints.Clear();

                foreach (var tenBitPoint in TenBitPoints.Values)
                {
                    tenBitPoint.Dispose();
                }

                TenBitPoints.Clear();
            }

        }
        this.disposedValue = true;
    }

    /// <summary>
    /// After the shared cleanup, also detaches from the options provider; repeating this on a
    /// second call is harmless, since removing an absent handler does nothing.
    /// </summary>
    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method.
			Dispose(disposing: true);
			GC.SuppressFinalize(this);

        if (this.CS_OptionsProvider != null)
        {
				this.CS_OptionsProvider.OptionsChanged -= this.CS_OptionsProvider_OptionsChanged;
				this.CS_OptionsProvider.OptionsChanging -= this.CS_OptionsProvider_OptionsChanging;
        }
    }

    bool disposedValue = false;

    ~Colorspace()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method.
        this.Dispose(disposing: false);
    }
}

/// <summary>
/// Packs three 16-bit channel values into one 64-bit key and unpacks them again.
/// </summary>
public static class ColorspacePublic
{
    public static ulong EncodeRGB_Index(ushort red, ushort green, ushort blue)
    {
        // Red lands in bits 32 to 47, green in 16 to 31 and blue in 0 to 15, so (1, 2, 3) gives
        // 0x0000000100020003.
        return ((((ulong)red << 16) + (ulong)green) << 16) + (ulong)blue;
    }

    /// <summary>
    /// Takes red by shifting, then subtracts the higher fields before each lower shift; casting to
    /// ushort keeps the low 16 bits, so 0x0000000100020003 returns (1, 2, 3).
    /// </summary>
    public static void DecodeIndexRGB(ulong index, out ushort red, out ushort green, out ushort blue)
    {
        red = (ushort)((index) >> 32);
        green = (ushort)((index - ((ulong)red << 32)) >> 16);
        blue = (ushort)((index - ((ulong)red << 32) - ((ulong)green << 16)));
    }
}
