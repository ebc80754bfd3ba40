/*
 * Calibrates one colored node of the cube LUT by steering its red, green and blue LUT values
 * toward a target color. Each measurement in DoSetMeasuredState records, per channel, a scale step
 * pairing the current LUT value with the measured and target linear values in the native gamut.
 * The first measurement also fixes the initial error. GetChange converts target and measured XYZ
 * into native-gamut linear RGB and has the base class's per-channel controls pick the next values.
 * The node also tracks a parent and generation number, writing both, and the initial error, to its
 * point log.
 */
using System;
using CalAppPlatform;
using Cal.CalIO.ColorSpace;

namespace Cal.CalIO
{
    internal class SetGamutRGB_Cube : SetGamutRGB, ICubeNodeCommand, IComposableCalibrationSingleCommand, IComposableCalibrationCommand
    {
        private CubeLUT_Control CubeSourceControls = null;

        private CalGamut NativeGamut = null;

        /// <summary>
        /// The reading captured by SetInitialDe, compared later with changed targets to recompute
        /// the initial error.
        /// </summary>
        private XnYnZn initialReading;

        /// <summary>
        /// Packed red, green and blue indexes of the data point; the ramp calibration finds this
        /// node by this key.
        /// </summary>
        public int CubeDatasetIndex { get; private set; }

        /// <summary>
        /// Builds the node as white. When the control's native step differs from its step size, it
        /// switches the interlock to split mode, which the color-specific constructor does not do.
        /// </summary>
        public SetGamutRGB_Cube(MeasureDataPoint dataPoint, IAutomatiableControlDescription controlDescription, IOptionsForIO optionInfo,
                                    CubeLUT_Control cubeSourceControls, CalGamut nativeGamut, double deltaE_Threshold, DeltaEFormulas deltaE_Formula, AutoCalLog log) :
                                        base(dataPoint, RunType.Cube, GamutColor.White, controlDescription, false, optionInfo, deltaE_Threshold, deltaE_Formula, log)
        {
            //point is the cube index
            if (cubeSourceControls == null)
            {
                throw new ArgumentNullException("cubeSourceControls");
            }

            this.CubeSourceControls = cubeSourceControls;

            CubeDatasetIndex = CubeCollection.PackTo32Bit(dataPoint.RedIndex, dataPoint.GreenIndex, dataPoint.BlueIndex);

            cubeSourceControls.GetBy8BitIndex(dataPoint.ColorspaceIndex);

            Name = GetName(CubeDatasetIndex);

            NativeGamut = nativeGamut;

            if (controlDescription.StepNative != controlDescription.StepSize)
            {
                SetInterlockedToSplit();
            }
        }

        /// <summary>
        /// Color-specific form used by the ramp calibration; throws ArgumentNullException when the
        /// LUT controls are missing.
        /// </summary>
        public SetGamutRGB_Cube(MeasureDataPoint dataPoint, GamutColor color, IAutomatiableControlDescription controlDescription, IOptionsForIO optionInfo,
                                    CubeLUT_Control cubeSourceControls, CalGamut nativeGamut, double deltaE_Threshold, DeltaEFormulas deltaE_Formula, AutoCalLog log) :
                                        base(dataPoint, RunType.Cube, color, controlDescription, false, optionInfo, deltaE_Threshold, deltaE_Formula, log)
        {
            //point is the cube index
            if (cubeSourceControls == null)
            {
                throw new ArgumentNullException("cubeSourceControls");
            }

            this.CubeSourceControls = cubeSourceControls;

            CubeDatasetIndex = CubeCollection.PackTo32Bit(dataPoint.RedIndex, dataPoint.GreenIndex, dataPoint.BlueIndex);

            Name = GetName(CubeDatasetIndex);

            NativeGamut = nativeGamut;
        }

        /// <summary>
        /// Formats the unpacked indexes as a readable "r, g, b" name, for example "128, 0, 0".
        /// </summary>
        private string GetName(int cubeDatasetIndex)
        {
            ushort x, y, z;
            CubeCollection.Unpack32Bit(cubeDatasetIndex, out x, out y, out z);

            return x.ToString() + ", " + y.ToString() + ", " + z.ToString();
        }

        /// <summary>
        /// NaN marks that no first measurement has been taken yet; the setter copies every new
        /// value into the point log.
        /// </summary>
        private double __InitialDe = double.NaN;

        public double InitialDe
        {
            get
            {
                return __InitialDe;
            }
            private set
            {
                __InitialDe = value;
                PointLog.InitialDe = value;
            }
        }

        private int _DLC_Generation = -1;

        /// <summary>
        /// With a parent, the generation is one more than the parent's, computed by walking up the
        /// chain on each read. Without a parent, the stored value is returned, which is -1 until
        /// set.
        /// </summary>
        public int DLC_Generation
        {
            get
            {
                if (DLC_Parent == null)
                {
                    return _DLC_Generation;
                }

                return DLC_Parent.DLC_Generation + 1;
            }
            set
            {
                _DLC_Generation = value;
                PointLog.DLC_Generation = value;
            }
        }

        private ICubeNodeCommand _DLC_Parent = null;

        /// <summary>
        /// The setter needs a non-null parent. It stores the parent's colorspace index and the
        /// parent's generation plus one in the point log.
        /// </summary>
        public ICubeNodeCommand DLC_Parent
        {
            get
            {
                return _DLC_Parent;
            }
            set
            {
                _DLC_Parent = value;

                PointLog.DLC_Parent = value.DataPoint.ColorspaceIndex;
                PointLog.DLC_Generation = value.DLC_Generation + 1;
            }
        }

        /// <summary>
        /// Reads the LUT entry for this node and records one step per channel from its current
        /// values; the first measurement also sets the initial error.
        /// </summary>
        protected override void DoSetMeasuredState(CalDisplay display)
        {
            var lut = CubeSourceControls.GetBy8BitIndex(this.ColorspaceIndex);

            SetCookedLastData(this.redControls, lut.Red);
            SetCookedLastData(this.greenControls, lut.Green);
            SetCookedLastData(this.blueControls, lut.Blue);

            if (double.IsNaN(InitialDe))
            {
                SetInitialDe();
            }
        }

        /// <summary>
        /// When the base class reports modified targets, the initial error is recomputed against
        /// the new target so it matches the target in use.
        /// </summary>
        protected override IXnYnZn GetTargetXYZ()
        {
            var target = base.GetTargetXYZ();
            if (modifiedTargets)
            {
                UpdateInitialDe(target);
            }
            return target;
        }

        /// <summary>
        /// Keeps the first reading and takes the adjustment target error from GetErrorThreshold as
        /// the initial error.
        /// </summary>
        private void SetInitialDe()
        {
            initialReading = DataPoint.XnYnZn;

            double adjustmentTargetDe = 0;
            double absoluteTargetDe = 0;
            GetErrorThreshold(out adjustmentTargetDe, out absoluteTargetDe);

            InitialDe = adjustmentTargetDe;
        }

        private void UpdateInitialDe(IXnYnZn targetVals)
        {
            // Skipped while any component of the stored reading is zero.
            if (initialReading.Xn != 0 && initialReading.Yn != 0 && initialReading.Zn != 0)
            {
                var deltas = new DeltaEs((IXnYnZn)initialReading, targetVals, (IXnYnZn)Options.GamutCoordinates.White, this.GetMaxY());
                InitialDe = DeltaEs.GetDE(deltas, this.DeltaE_Formula);
            }
        }

        /// <summary>
        /// firstChange is cleared first. Each channel's change is scaled by that channel's stimulus
        /// percentage. It is then turned into the next control value, starting from the current LUT
        /// value passed in, which is overwritten in place.
        /// </summary>
        public override void GetChange(ref double currentR, ref double currentG, ref double currentB)
        {
            firstChange = false;
            var target = GetTargetXYZ();
            var targetVals = Formulas.XYZtoRGB_(target, NativeGamut);
            var current = Formulas.XYZtoRGB_(DataPoint.XnYnZn, NativeGamut);

            var changeAmountR = GetBasicChange(DataPoint.Red_StimulusPercent, targetVals.LinearRed, current.LinearRed, redControls);
            currentR = FindNextValue(changeAmountR, currentR, redControls);

            var changeAmountG = GetBasicChange(DataPoint.Green_StimulusPercent, targetVals.LinearGreen, current.LinearGreen, greenControls);
            currentG = FindNextValue(changeAmountG, currentG, greenControls);

            var changeAmountB = GetBasicChange(DataPoint.Blue_StimulusPercent, targetVals.LinearBlue, current.LinearBlue, blueControls);
            currentB = FindNextValue(changeAmountB, currentB, blueControls);
        }

        /// <summary>
        /// Converts target and measured color to linear RGB in the native gamut. It then adds a
        /// ScaleStep of LUT value, measured linear and target linear to the channel matching the
        /// given control's luminance type.
        /// </summary>
        protected void SetCookedLastData(RGB_ChannelControl currentChannel, double DisplayVal)
        {
            var target = GetTargetXYZ();
            var targetVals = Formulas.XYZtoRGB_(target, NativeGamut);
            var current = Formulas.XYZtoRGB_(DataPoint.XnYnZn, NativeGamut);


            switch (currentChannel.ChannelLuminanceType)
            {
                case LuminanceTypes.Red:
                    {
                        redControls.AddStep(new ScaleStep(DisplayVal, current.LinearRed, targetVals.LinearRed));
                    }
                    break;

                case LuminanceTypes.Green:
                    {
                        greenControls.AddStep(new ScaleStep(DisplayVal, current.LinearGreen, targetVals.LinearGreen));
                    }
                    break;

                case LuminanceTypes.Blue:
                    {
                        blueControls.AddStep(new ScaleStep(DisplayVal, current.LinearBlue, targetVals.LinearBlue));
                    }
                    break;

                default:
                    {
                        //This should never happen
                    }
                    break;
            }
        }

        /// <summary>
        /// On a large miss, all three channels are switched to predicted values.
        /// </summary>
        protected override void UpdateChannelsOnLargeMiss()
        {
            redControls.SetPredicted(true);
            greenControls.SetPredicted(true);
            blueControls.SetPredicted(true);
        }

        protected override double GetBasicChange(double percentDecimal, double targetY, double currentY, ChannelControls currentChannel)
        {
            return base.GetBasicChange(percentDecimal, targetY, currentY, currentChannel);
        }
    }
}
