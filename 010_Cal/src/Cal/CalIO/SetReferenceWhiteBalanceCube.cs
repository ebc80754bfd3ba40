using CalAppPlatform;
using System;

namespace Cal.CalIO
{
    /// <summary>
    /// Builds off of a a Standard SetReferenceWhiteBalance, but has some modifications to allow it to work on a Cube.
    /// Changes change what the change value is Scale step 
    /// and what the color temp the change is trying to achieve, Ach_ColorTemp works on a KnownLUT,
    /// we need to provide our own . 
    /// </summary>
    internal class SetReferenceWhiteBalanceCube : SetReferenceWhiteBalance, ICubeNodeCommand
    {

        public int DLC_Generation { get; set; }
        public ICubeNodeCommand DLC_Parent { get; set; }

        private double _InitialDe = double.NaN;

        private CubeLUT_Control CubeSourceControls;

        internal SetReferenceWhiteBalanceCube(MeasureDataPoint dataPoint, IAutomatiableControlDescription lutInfo,
            IOptionsForIO optionData, CubeLUT_Control cubeSourceControls, double deltaE_Threshold, DeltaEFormulas deltaE_Formula, AutoCalLog log)
            : base(dataPoint, new LUT_Point_XML((int)dataPoint.GreenIndex, lutInfo), Grayscale_ControlType.BlueRatio, optionData, deltaE_Threshold, deltaE_Formula, log)
        {
            this.DLC_Generation = -1;

            if (cubeSourceControls == null) { throw new ArgumentNullException("cubeSourceControls"); }
            this.CubeSourceControls = cubeSourceControls;

            // Unlike the limiter, all three indexes are packed, so the node matches the point's
            // own red, green and blue positions.
            this.CubeDatasetIndex = CubeCollection.PackTo32Bit(dataPoint.RedIndex, dataPoint.GreenIndex, dataPoint.BlueIndex);

            //if Cube polation is not being used,
            //monkey around with the commands
            if (lutInfo.StepNative != lutInfo.StepSize)
            {
                this.SetInterlockedToSplit();
            }
        }

        public double InitialDe
        {
            get
            {
                return this._InitialDe;
            }
        }

        protected override void DoSetMeasuredState(CalDisplay display)
        {
            // Previous channel values are taken from the cube source, not the display, because the
            // correction is stored in the cube.
            CubeLUT_Point currentState = this.CubeSourceControls.GetBy8BitIndex(this.ColorspaceIndex);
            this.SetLastData(LuminanceTypes.Red, currentState.Red);
            this.SetLastData(LuminanceTypes.Green, currentState.Green);
            this.SetLastData(LuminanceTypes.Blue, currentState.Blue);

            if (double.IsNaN(this._InitialDe))
            {
                double Y;
                double lum;
                this.GetErrorThreshold(out Y, out lum);

                this._InitialDe = Y;
            }
        }

        public void GetChange(ref double redLutVal, ref double greenLutVal, ref double blueLutVal)
        {
            LuminanceTypes changedLuminace;
            // The blue ratio and changed channel returned by the base are discarded; only the
            // three cube values are updated.
            double TempBlueRatio = 0;
            base.GetChange(ref redLutVal, ref greenLutVal, ref blueLutVal, ref TempBlueRatio, out changedLuminace);
        }

        public int CubeDatasetIndex
        {
            get;
            private set;
        }
    }
}
