/*
 * Calibrates the gray node of a cube LUT level through the grayscale-point logic of its base
 * class, using one LUT point built from the red index with all channels together. Each measurement
 * records the LUT entry's red, green and blue values as the last data for their channel controls,
 * and the first one fixes InitialDe from the adjustment error threshold. GetChange hands the three
 * values to the base routine, which updates them in place.
 */
using CalAppPlatform;
using System;
using Cal.CalIO.ColorSpace;

namespace Cal.CalIO
{
    // Generic cube node object that will minimize this value in our grayscale calibrated object
    internal class SetGrayscalePointCube : SetGrayscalePoint, ICubeNodeCommand, IComposableCalibrationSingleCommand, IComposableCalibrationCommand
    {
        private CubeLUT_Control CubeSourceControls = null;
        /// <summary>
        /// Packed red, green and blue indexes; the ramp calibration uses this key to pull the node
        /// into its level's batch.
        /// </summary>
        public int CubeDatasetIndex { get; private set; }

        public int DLC_Generation { get; set; }

        public ICubeNodeCommand DLC_Parent { get; set; }

        /// <summary>
        /// Throws ArgumentNullException without LUT controls. Splits the interlock when the
        /// control's native step differs from its step size. The generation starts at -1 with no
        /// parent.
        /// </summary>
        public SetGrayscalePointCube(MeasureDataPoint dataPoint, IAutomatiableControlDescription lutInfo, IOptionsForIO optionData, CubeLUT_Control cubeSourceControls, double deltaE_Threshold, DeltaEFormulas deltaE_Formula, AutoCalLog log) :
                        base(dataPoint, LuminanceTypes.All, new LUT_Point_XML((int)dataPoint.RedIndex, lutInfo), true, optionData, deltaE_Threshold, deltaE_Formula, log)
        {
            DLC_Generation = -1;

            if (cubeSourceControls == null)
            {
                throw new ArgumentNullException("cubeSourceControls");
            }

            this.CubeSourceControls = cubeSourceControls;

            CubeDatasetIndex = CubeCollection.PackTo32Bit(dataPoint.RedIndex, dataPoint.GreenIndex, dataPoint.BlueIndex);

            if (lutInfo.StepNative != lutInfo.StepSize)
            {
                SetInterlockedToSplit();
            }
        }

        private double _InitialDe = double.NaN;

        public double InitialDe
        {
            get
            {
                return _InitialDe;
            }
        }

        /// <summary>
        /// Unlike the gamut node, InitialDe here is set once from the first measurement and never
        /// recomputed.
        /// </summary>
        protected override void DoSetMeasuredState(CalDisplay display)
        {
            var lut = CubeSourceControls.GetBy8BitIndex(this.ColorspaceIndex);
            SetLastData(this.redControls, lut.Red);
            SetLastData(this.greenControls, lut.Green);
            SetLastData(this.blueControls, lut.Blue);

            if (double.IsNaN(_InitialDe))
            {
                double adjustmentTargetDe = 0;
                double absoluteTargetDe = 0;
                GetErrorThreshold(out adjustmentTargetDe, out absoluteTargetDe);

                _InitialDe = adjustmentTargetDe;
            }
        }

        #region INodeCommand Members

        /// <summary>
        /// The luma and luminance type the base routine returns are discarded; only the three
        /// channel values go back to the LUT.
        /// </summary>
        public void GetChange(ref double currentR, ref double currentG, ref double currentB)
        {
            double luma = 0;
            LuminanceTypes type;
            base.GetChange(ref currentR, ref currentG, ref currentB, ref luma, out type);
        }

        #endregion
    }
}
