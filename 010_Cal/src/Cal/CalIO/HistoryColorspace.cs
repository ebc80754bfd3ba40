/*
 * Records a colour space as it stood at one measurement: black and peak tristimulus, white, peak
 * bit, native gamma, options, and a single copy of the measured point. The record is taken either
 * from a live colour space and point or from saved XML, and can be written back out. Calls that
 * would change readings do nothing. Conversions between stimulus RGB and XYZ use the copied
 * values, with the native gamma or the options' gamma controller chosen by the flags.
 * UniformityColorspace is a Colorspace subclass that also keeps a reference to a centre colour
 * space.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using static Cal.CalIO.Colorspace;

namespace Cal.CalIO
{
    // represents a color space at the time of a measurment.
    internal class HistoryColorspace : IColorspace, IDisposable
    {
        #region color space properties

        /// <summary>
        /// Never assigned in this class, so these read properties stay at zero.
        /// </summary>
        public double ReadMinX { get; private set; }
        public double ReadMinY { get; private set; }
        public double ReadMinZ { get; private set; }
        public double ReadMaxX { get; private set; }
        public double ReadMaxY { get; private set; }
        public double ReadMaxZ { get; private set; }

        public double MinX { get; private set; }
        public double MinY { get; private set; }
        public double MinZ { get; private set; }
        public double MaxX { get; private set; }
        public double MaxY { get; private set; }
        public double MaxZ { get; private set; }

        public double White_X { get; private set; }
        public double White_Y { get; private set; }
        public double White_Z { get; private set; }

        #endregion

        /// <summary>
        /// A separate OptionsMaster, loaded from the source's serialized options.
        /// </summary>
        public IOptions CS_Options { get; private set; }
        public bool InUpdate { get; private set; } = false;

        public event EventHandler TargetsChanged;
        public event NativeGammaChangedHandler MeasuredGammaUpdated;

        public bool UsesNativeGammaOption { get; private set; }

        public bool PeakSet { get { return true; } }
        public bool ReadMaxSet { get { return true; } }


        public NativeGammaManager NativeGamma { get; private set; }


        /// <summary>
        /// The only measured point this colour space holds; it is set to null on Dispose.
        /// </summary>
        private CalculationPoint CopiedCalculationPoint;

        public HistoryColorspace(IColorspace sourceColorSpace, CalculationPoint sourceDataPoint)
        {
            MinX = sourceColorSpace.MinX;
            MinY = sourceColorSpace.MinY;
            MinZ = sourceColorSpace.MinZ;

            MaxX = sourceColorSpace.MaxX;
            MaxY = sourceColorSpace.MaxY;
            MaxZ = sourceColorSpace.MaxZ;

            White_X = sourceColorSpace.White_X;
            White_Y = sourceColorSpace.White_Y;
            White_Z = sourceColorSpace.White_Z;

            PeakBit = sourceColorSpace.PeakBit;

            UsesNativeGammaOption = sourceColorSpace.UsesNativeGammaOption;
            // The native gamma is cloned with this history space as its owner.
            NativeGamma = sourceColorSpace.NativeGamma.CloneNativeGamma(this);

            CS_Options = new OptionsMaster("History Options");

            // Copies the options by serializing and restoring them.
            CS_Options.RestoreSerializedData(sourceColorSpace.CS_Options.GetSerializedData());

            // A new point owned by this space that keeps the source's index. It takes the spectrum
            // when one exists, and otherwise takes XYZ.
            CopiedCalculationPoint = new CalculationPoint(this, sourceDataPoint.Index);

            if(sourceDataPoint.SpectralData.HasData)
            {
                CopiedCalculationPoint.SetSpectrum(sourceDataPoint.SpectralData);
            }
            else
            {
                CopiedCalculationPoint.SetXYZ(sourceDataPoint.X, sourceDataPoint.Y, sourceDataPoint.Z);
            }

            CopiedCalculationPoint.IsSet = sourceDataPoint.IsSet;
        }

        /// <summary>
        /// Uses spectral data when the saved intensity array is non-empty, and otherwise falls back
        /// to XYZ. Each path restores the saved read time.
        /// </summary>
        public HistoryColorspace(XML_HistoryDataPoint pointData)
        {
            var savedColorspace = pointData.ColorspaceData;

            MinX = savedColorspace.MinX;
            MinY = savedColorspace.MinY;
            MinZ = savedColorspace.MinZ;

            MaxX = savedColorspace.MaxX;
            MaxY = savedColorspace.MaxY;
            MaxZ = savedColorspace.MaxZ;

            White_X = savedColorspace.White_X;
            White_Y = savedColorspace.White_Y;
            White_Z = savedColorspace.White_Z;

            PeakBit = savedColorspace.PeakBit;

            UsesNativeGammaOption = savedColorspace.UsesNativeGammaOption;
            NativeGamma = new NativeGammaManager(this, savedColorspace.NativeGammaStim, savedColorspace.NativeGammaMeasured);

            CS_Options = new OptionsMaster("History Options");

            CS_Options.RestoreSerializedData(savedColorspace.OptionsData);

            if (pointData.SpectralData != null && pointData.SpectralData.Intesity != null && pointData.SpectralData.Intesity.Length > 0)
            {
                var spectralData = new SpectrumReadData(pointData.SpectralData);

                CopiedCalculationPoint = new CalculationPoint(this, pointData.SpectralData.Index);

                CopiedCalculationPoint.SetSpectrum(spectralData);
                CopiedCalculationPoint.RestoreDateTime(pointData.SpectralData.ReadTime);
            }
            else
            {
                CopiedCalculationPoint = new CalculationPoint(this, pointData.Data.Index);

                CopiedCalculationPoint.SetXYZ(pointData.Data.X, pointData.Data.Y, pointData.Data.Z);
                CopiedCalculationPoint.RestoreDateTime(pointData.Data.ReadTime);
            }
        }

        /// <summary>
        /// Holds only colour-space values; the measured point is not part of this record.
        /// </summary>
        public XML_HistoryColorspase GetSerializedData()
        {
            var savedData = new XML_HistoryColorspase()
            {
                MinX = MinX,
                MinY = MinY,
                MinZ = MinZ,
                MaxX = MaxX,
                MaxY = MaxY,
                MaxZ = MaxZ,

                White_X = White_X,
                White_Y = White_Y,
                White_Z = White_Z,

                PeakBit = PeakBit,

                UsesNativeGammaOption = UsesNativeGammaOption,
            };

            // Item1 holds the native gamma stimulus values and Item2 the measured values.
            var gammaData = NativeGamma.GetSerializeGammaSpline();

            savedData.NativeGammaStim = gammaData.Item1;
            savedData.NativeGammaMeasured = gammaData.Item2;

            savedData.OptionsData = CS_Options.GetSerializedData();

            return savedData;
        }

        #region not modifyable for history color space

        public void SetReadMin(double X, double Y, double Z) { }
        public void SetReadMax(double X, double Y, double Z) { }
        public void SetReadPeakMax(double X, double Y, double Z) { }
        /// <summary>
        /// Clamps negative stimulus to 0. Native gamma is used only when both the stored flag and
        /// the option are on. Without the black offset, the result is rescaled so black maps to 0.
        /// Example: MinY 0.5, MaxY 100 gives nzMin 0.005, so 0.5 becomes (0.5 - 0.005)/0.995, about
        /// 0.4975.
        /// </summary>
        public double LinearizeGamma(double stimulusPercent, bool includesBlackOffset)
        {
            if (stimulusPercent < 0)
            {
                stimulusPercent = 0;
            }

            double linear;

            if (UsesNativeGammaOption && CS_Options.GamutUseNativeGamma)
            {
                linear = NativeGamma.LinearizeGamma(stimulusPercent);
            }
            else
            {
                linear = CS_Options.GammaController.EOTF(stimulusPercent, MinY, MaxY);
            }

            if (!includesBlackOffset)
            {
                // remove zero offset from a linear signal
                var nzMin = MinY / MaxY;
                var nzMax = 1 - nzMin;
                linear = (linear - nzMin) / nzMax;
            }

            return linear;
        }
        /// <summary>
        /// Returns the single copied point whatever the index.
        /// </summary>
        public CalculationPoint GetCalculationPoint(ulong index)
        {
            return CopiedCalculationPoint;
        }

        private void OnMeasuredGammaUpdated(double lowPercentage, double highPercentage)
        {
            MeasuredGammaUpdated?.Invoke(this, new NativeGammaChangedArg(lowPercentage, highPercentage));
        }
        private void OnTargetsChanged()
        {
            TargetsChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Only an explicit Dispose disposes the copied point; the finalizer path just drops the
        /// references.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    CopiedCalculationPoint.Dispose();
                }

                //remove data references
                CopiedCalculationPoint = null;
                CS_Options = null;

                disposedValue = true;
            }
        }


        private bool disposedValue;

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        ~HistoryColorspace()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: false);
        }
        #endregion

        /// <summary>
        /// Passing !UsesNativeGammaOption makes the choice of native gamma match the condition in
        /// LinearizeGamma.
        /// </summary>
        public double EncodeGamma(double linearLight, bool addBlackOffset)
        {
            return EncodeGamma(linearLight, addBlackOffset, !UsesNativeGammaOption);
        }
        /// <summary>
        /// Adding the black offset inverts the rescale in LinearizeGamma: 0.4975 × 0.995 + 0.005
        /// gives about 0.5 for MinY 0.5 and MaxY 100.
        /// </summary>
        public double EncodeGamma(double linearLight, bool addBlackOffset, bool neverUseNative)
        {
            double stim;

            if (addBlackOffset)
            {
                // remove zero offset from a linear signal
                var nzMin = MinY / MaxY;
                var nzMax = 1 - nzMin;
                linearLight = (linearLight * nzMax) + nzMin;
            }

            if (CS_Options.GamutUseNativeGamma && !neverUseNative)
            {
                stim = NativeGamma.EncodeGamma(linearLight);
            }
            else
            {
                stim = CS_Options.GammaController.OETF(linearLight, MinY, MaxY);
            }

            return stim;
        }

        /// <summary>
        /// Ignores eightBit and returns zero or one point.
        /// </summary>
        public ReadOnlyCollection<CalculationPoint> MeasuredPoints(bool eightBit)
        {
            var tempList = new List<CalculationPoint>();
            if (CopiedCalculationPoint != null)
                tempList.Add(CopiedCalculationPoint);
            return new ReadOnlyCollection<CalculationPoint>(tempList);
        }


        /// <summary>
        /// Linearises each channel without the black offset, converts to XYZ through the gamut and
        /// MaxY, takes chromaticity, then puts the black offset back into Y and rebuilds X and Z
        /// for that Y.
        /// </summary>
        public XnYnZn GetTargetXYZ_FromStimulus(StimulusRGB rgbInput)
        {
            var nzMin = MinY / MaxY;
            var nzMax = 1 - nzMin;

            // get tristimulus from stimulus
            var rgbLinear = GetLinearFromStimulus(rgbInput);

            double yReference;
            double XnR;
            double YnR;
            double ZnR;

            // All-black input has no chromaticity of its own, so the white point's x,y is used
            // with Y 0.
            if (rgbLinear.LinearRed <= 0 &&
                rgbLinear.LinearGreen <= 0 &&
                rgbLinear.LinearBlue <= 0)
            {
                XnR = CS_Options.GamutCoordinates.White.x;
                YnR = CS_Options.GamutCoordinates.White.y;
                yReference = 0;
            }
            else
            {
                var XYZ_InputSettings = Convert_LinearRGB_To_XYZ(rgbLinear);

                yReference = XYZ_InputSettings.Yn;

                Formulas.xyz(XYZ_InputSettings.Xn, XYZ_InputSettings.Yn, XYZ_InputSettings.Zn, out XnR, out YnR, out ZnR);
            }

            // luminance has offset added at a later point
            // so we remove it here to get reference Y
            double yn_ref = (yReference * nzMax) + nzMin;

            // minimum value
            if (yn_ref < 1E-11)
            {
                yn_ref = 1E-11;
            }

            Formulas.XZ(XnR, YnR, yn_ref, out double Xn_ref, out double Zn_ref);

            return new XnYnZn(Xn_ref, yn_ref, Zn_ref);
        }

        private XnYnZn Convert_LinearRGB_To_XYZ(LinearRGB rgb)
        {
            // MaxY is passed as the peak luminance for the conversion.
            Formulas.RGBtoXYZ_(rgb.LinearRed, rgb.LinearGreen, rgb.LinearBlue, CS_Options.GamutCoordinates, MaxY, out double x, out double y, out double z);

            return new XnYnZn(x, y, z);
        }
        private LinearRGB GetLinearFromStimulus(StimulusRGB rgbInput)
        {
            var linearRed = LinearizeGamma(rgbInput.StimulusRed, includesBlackOffset: false);
            var linearGreen = LinearizeGamma(rgbInput.StimulusGreen, includesBlackOffset: false);
            var linearBlue = LinearizeGamma(rgbInput.StimulusBlue, includesBlackOffset: false);

            return new LinearRGB(linearRed, linearGreen, linearBlue);
        }

        /// <summary>
        /// The inverse of GetTargetXYZ_FromStimulus: it removes the black offset from Y (0.005
        /// becomes 0 for MinY 0.5 and MaxY 100), rebuilds X and Z at that Y, converts to linear RGB
        /// and encodes each channel.
        /// </summary>
        public StimulusRGB GetTargetStimulus_FromXYZ(XnYnZn XYZ_Input)
        {
            var nzMin = MinY / MaxY;
            var nzMax = 1 - nzMin;

            var inputY = XYZ_Input.Yn;

            Formulas.xyz(XYZ_Input.Xn, XYZ_Input.Yn, XYZ_Input.Zn, out double xn, out double yn, out double zn);

            // luminance has offset added at a later point
            // so we remove it here to get reference Y
            var ref_yn = (inputY - nzMin) / nzMax;

            // Upscale X and Z to keep color 
            Formulas.XZ(xn, yn, ref_yn, out double ref_xn, out double ref_zn);

            // comvert to xyz where X and Z have been upscaled
            var ref_XYZ = new XnYnZn(ref_xn, ref_yn, ref_zn);

            // now we can convert to rgb
            var rgb = Formulas.XYZtoRGB_(ref_XYZ, CS_Options.GamutCoordinates);

            // convert back to stimulus
            return GetStimulusFromLinear(rgb);
        }
        /// <summary>
        /// Encodes without the black offset, because it was already removed from Y before the RGB
        /// conversion.
        /// </summary>
        private StimulusRGB GetStimulusFromLinear(LinearRGB rgbInput)
        {
            var stimulusRed = EncodeGamma(rgbInput.LinearRed, addBlackOffset: false);
            var stimulusGreen = EncodeGamma(rgbInput.LinearGreen, addBlackOffset: false);
            var stimulusBlue = EncodeGamma(rgbInput.LinearBlue, addBlackOffset: false);

            return new StimulusRGB(stimulusRed, stimulusGreen, stimulusBlue);
        }

        public bool UsesPeakAsReference { get; set; }

        public int PeakBit { get; set; }

        /// <summary>
        /// Has nothing to clear; the history data stays fixed.
        /// </summary>
        public void ClearData()
        {
        }

    }



    // defines the uniformity calculation colorspace.
    // allows all stimulus gamma options
    internal class UniformityColorspace : Colorspace
    {
        /// <summary>
        /// The centre colour space this uniformity space was created for.
        /// </summary>
        public IColorspace CenterColorspace { get; private set; }

        /// <summary>
        /// The base colour space is built with usePeakAsReference set to false.
        /// </summary>
        internal UniformityColorspace(
                                    IColorspace centerColorspace,
                                    IOptionsProvider theOptionsProvider,
                                    bool useNativeGammaOption) : base(theOptionsProvider, useNativeGammaOption, usePeakAsReference: false)
        {
            CenterColorspace = centerColorspace;
        }
    }
}
